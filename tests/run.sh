#!/usr/bin/env bash
# Compila o programa e o roda com Mono contra um repositório de certificados próprio (XDG_CONFIG_HOME temporário).
set -u
cd "$(dirname "$0")/.."
dotnet build -nologo -v q src/CytaFen.DF/ConsoleApplication1 || exit 1
E=$PWD/src/CytaFen.DF/ConsoleApplication1/bin/Debug/net48/ConsoleApplication1.exe
d=$(mktemp -d); trap 'rm -rf "$d"' EXIT; cd "$d"; export XDG_CONFIG_HOME=$d
cert() { openssl req -x509 -newkey rsa:2048 -nodes -keyout $1.key -out $1.pem -subj /CN=$1 -days 2 -set_serial 0x$2 2>/dev/null; }
cert com 1A2B3C; cert sem 4D5E
openssl pkcs12 -export -in com.pem -inkey com.key -out com.pfx -passout pass:x -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1
certmgr -add -c -p x My com.pfx >/dev/null; certmgr -importKey -c -p x My com.pfx >/dev/null
openssl x509 -in sem.pem -outform der -out sem.cer; certmgr -add -c My sem.cer >/dev/null # sem a chave privada
ln -s My .mono/certs/MY
xml='<Rps><Numero>1</Numero></Rps>' p=0 f=0
rps() { rm -f r; mono "$E" r "$1" "$xml" >/dev/null; }
ok() { if [ "$2" = 0 ]; then p=$((p+1)); echo "ok: $1"; else f=$((f+1)); echo "FALHOU: $1: $(cat r)"; fi; }
rps 1A2B3C; printf %s "$xml" > x; sed -n 's/^OK-//p' r | base64 -d > s; openssl x509 -in com.pem -pubkey -noout > pub
openssl dgst -sha1 -verify pub -signature s x >/dev/null; ok assinatura $?
rps 999999; [ "$(cat r)" = "Erro ao assinar RPS" ]; ok "série desconhecida" $?
rps 4D5E; [ -s r ] && ! grep -qe '^OK-' -e '^Erro ao assinar RPS$' r; ok "certificado sem chave privada" $?
echo "$p passed, $f failed"; [ $f = 0 ]
