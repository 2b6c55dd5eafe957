/*
 * Signs a text with the private key of a certificate found by serial number in the current user's
 * personal store, then writes the result to a file. Main takes the output path, serial and text
 * from args, hashes the text's ASCII bytes with SHA-1 and signs with RSA PKCS#1. The file gets
 * "OK-" plus the Base64 signature, or an error message. Other failures go to the console, which
 * always prints a closing line.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
namespace ConsoleApplication1
{
class Program 
{
    static void Main(string[] args)
    {
        try
        {
            // Fewer than three arguments throw here and reach the outer handler, so no file is
            // written.
            string caminho = args[0], serie = args[1], xml = args[2];
            X509Store x509Store = new X509Store();
            x509Store.Open(OpenFlags.ReadOnly);
            string resposta = "";
            // Passing false lets expired or untrusted certificates match too.
            X509Certificate2Collection collection = x509Store.Certificates.Find(X509FindType.FindBySerialNumber, serie, false);
            X509Certificate2 x509Certificate2 = null;
            if (!(collection.Count > 0 && collection[0] != null))
                resposta = "Erro ao assinar RPS";
            else{
                try
                {
                    x509Certificate2 = collection[0];
                    ASCIIEncoding byteConverter = new ASCIIEncoding();
                    // If the key is not this provider type, this gives null and the signing steps
                    // below throw, so the exception message becomes the response.
                    RSACryptoServiceProvider rsac = x509Certificate2.PrivateKey as RSACryptoServiceProvider;
                    // Characters outside ASCII become '?', and the signature covers those bytes.
                    byte[] clearBytes = byteConverter.GetBytes(xml);
                    RSAPKCS1SignatureFormatter SignatureFormatter = new RSAPKCS1SignatureFormatter(rsac);
                    SHA1CryptoServiceProvider sha = new SHA1CryptoServiceProvider();
                    byte[] hashValue = sha.ComputeHash(clearBytes);
                    SignatureFormatter.SetHashAlgorithm("SHA1");
                    clearBytes = SignatureFormatter.CreateSignature(hashValue);
                    resposta = "OK-" + Convert.ToBase64String(clearBytes);
                }catch(Exception ex){resposta = ex.Message;}

            }
            //Grave resposta no caminho informado            
            try
            {
                // This creates the file or overwrites an existing one.
                StreamWriter sw = new StreamWriter(caminho);
                sw.WriteLine(resposta);
                sw.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        //Tratar exceções com uma msg de erro
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
        finally
        {
            Console.WriteLine("Finalizando");
        }
    }
}
}
