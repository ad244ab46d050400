#!/bin/sh
# Test data for the verification jobs (VerifyTests): make-pki.sh OUTDIR PORT
# A root CA and a sub CA (which also signs the OCSP answers on 127.0.0.1:PORT), end-entity certificates,
# detached CMS signatures of data.txt, the OCSP index, a v1 attribute certificate, and the variants the
# rule tests need. Dated 2014 with faketime: SiggSigv's algorithm catalogue ends in 2016. The clock stands still
# (-f): a running fake clock starts at the real clock's fraction of a second, so an issuer could get a later
# second than the certificates it issues and fail as "noch nicht gültig" at their start.
set -e
cd "$1"
port=$2
old() { faketime -f '2014-06-01 12:00:00' "$@"; }
signed() { faketime -f '2014-06-02 12:00:00' "$@"; }
cat > ext.cnf <<EOF
[ca]
basicConstraints=critical,CA:TRUE
keyUsage=critical,keyCertSign,cRLSign
[rootpl]
basicConstraints=critical,CA:TRUE,pathlen:0
keyUsage=critical,keyCertSign,cRLSign
[badca]
basicConstraints=critical,CA:FALSE
keyUsage=critical,digitalSignature
[ee]
basicConstraints=critical,CA:FALSE
keyUsage=critical,nonRepudiation
authorityInfoAccess=OCSP;URI:http://127.0.0.1:$port/
1.3.6.1.5.5.7.1.3=DER:30:0a:30:08:06:06:04:00:8e:46:01:01
[foreign]
keyUsage=critical,nonRepudiation
authorityInfoAccess=OCSP;URI:http://127.0.0.1:$((port + 1))/
[plain]
keyUsage=critical,nonRepudiation
[eeca]
basicConstraints=critical,CA:TRUE
keyUsage=critical,nonRepudiation
[eeku]
keyUsage=critical,digitalSignature,keyEncipherment
[noca]
subjectKeyIdentifier=hash
EOF
for k in root sub ee other; do openssl genpkey -algorithm RSA -pkeyopt rsa_keygen_bits:2048 -out $k.key 2>/dev/null; done
openssl genpkey -genparam -algorithm DSA -pkeyopt dsa_paramgen_bits:2048 -out dsa.param 2>/dev/null
openssl genpkey -paramfile dsa.param -out dsa.key

# NAME KEY SUBJECT SECTION ISSUER ISSUERKEY SERIAL [DAYS]: one certificate, NAME.pem
cert() {
  openssl req -new -key $2 -subj "$3" -out $1.csr
  if [ "$5" = self ]; then
    old openssl x509 -req -in $1.csr -signkey $2 -extfile ext.cnf -extensions $4 -set_serial $7 -days ${8:-8000} -out $1.pem 2>/dev/null
  else
    old openssl x509 -req -in $1.csr -CA $5.pem -CAkey $6 -extfile ext.cnf -extensions $4 -set_serial $7 -days ${8:-8000} -out $1.pem 2>/dev/null
  fi
}
cert root root.key "/C=DE/O=Verify/CN=Verify Root CA" ca self - 1
cert sub sub.key "/C=DE/O=Verify/CN=Verify Sub CA" ca root root.key 2
cert ee ee.key "/C=DE/O=Verify/CN=Erika Muster" ee sub sub.key 0x1001
cert revoked ee.key "/C=DE/O=Verify/CN=Max Gesperrt" ee sub sub.key 0x1002
cert unknown ee.key "/C=DE/O=Verify/CN=Otto Unbekannt" ee sub sub.key 0x1003
cert expired ee.key "/C=DE/O=Verify/CN=Anna Abgelaufen" plain sub sub.key 0x1004 20
cert dsa dsa.key "/C=DE/O=Verify/CN=Dora DSA" plain sub sub.key 0x1005
cert eeca ee.key "/C=DE/O=Verify/CN=Egon CA-Flag" eeca sub sub.key 0x1006
cert eeku ee.key "/C=DE/O=Verify/CN=Karl Schluessel" eeku sub sub.key 0x1007
cert foreign ee.key "/C=DE/O=Verify/CN=Frieda Fremd" foreign sub sub.key 0x1008
cert responder other.key "/C=DE/O=Fremd/CN=Fremder OCSP-Dienst" ca self - 9
cert badca sub.key "/C=DE/O=Verify/CN=Verify Bad CA" badca root root.key 3
cert eebad ee.key "/C=DE/O=Verify/CN=Berta Bad" plain badca sub.key 0x1009
cert noca sub.key "/C=DE/O=Verify/CN=Verify Ohne CA" noca root root.key 7
cert eenoca ee.key "/C=DE/O=Verify/CN=Nora Ohne" plain noca sub.key 0x100C
cert rootpl root.key "/C=DE/O=Verify/CN=Verify Root PL0" rootpl self - 4
cert subpl sub.key "/C=DE/O=Verify/CN=Verify Sub PL" ca rootpl root.key 5
cert eepl ee.key "/C=DE/O=Verify/CN=Paul Pfad" plain subpl sub.key 0x100A
cert otherroot other.key "/C=DE/O=Fremd/CN=Fremde Root" ca self - 6
cert otheree ee.key "/C=DE/O=Fremd/CN=Fritz Fremd" plain otherroot other.key 0x100B

printf 'V\t340101000000Z\t\t1001\tunknown\t/CN=Erika Muster\n' > index.txt
printf 'R\t340101000000Z\t140601130000Z,keyCompromise\t1002\tunknown\t/CN=Max Gesperrt\n' >> index.txt
printf 'V\t340101000000Z\t\t1008\tunknown\t/CN=Frieda Fremd\n' >> index.txt
printf 'V\t340101000000Z\t\t2001\tunknown\t/CN=Attributzertifikat\n' >> index.txt
: > index.txt.attr

printf 'Rechnung 4711 über 119,00 EUR\n' > data.txt
# NAME SIGNER KEY DIGEST CHAIN [now]: detached CMS signature NAME.p7s, signed on 2014-06-02 (or now)
sign() {
  if [ "$6" = now ]; then t=; else t=signed; fi
  $t openssl cms -sign -binary -md $4 -outform DER -in data.txt -signer $2.pem -inkey $3.key -certfile $5.pem -out $1.p7s
}
sign good ee ee sha256 sub
sign sha1 ee ee sha1 sub
sign now ee ee sha256 sub now
sign dsa dsa dsa sha1 sub
sign revoked revoked ee sha256 sub
sign other otheree ee sha256 otherroot

# v1 attribute certificate (ISIS-MTT): holder = issuer and serial of ee.pem, issued and signed by the sub CA
cat > ac.cnf <<EOF
asn1=SEQUENCE:ac
[ac]
info=SEQUENCE:info
alg=SEQUENCE:alg
sig=FORMAT:HEX,BITSTRING:SIG
[info]
holder=EXPLICIT:0,SEQUENCE:issuerserial
issuer=SEQUENCE:subnames
alg=SEQUENCE:alg
serial=INTEGER:0x2001
validity=SEQUENCE:validity
attributes=SEQUENCE:attributes
extensions=SEQUENCE:extensions
[issuerserial]
issuer=SEQUENCE:subnames
serial=INTEGER:0x1001
[subnames]
dn=EXPLICIT:4,SEQUENCE:subname
[subname]
c=SET:c
o=SET:o
cn=SET:cn
[c]
atv=SEQUENCE:catv
[catv]
type=OID:countryName
value=PRINTABLESTRING:DE
[o]
atv=SEQUENCE:oatv
[oatv]
type=OID:organizationName
value=UTF8:Verify
[cn]
atv=SEQUENCE:cnatv
[cnatv]
type=OID:commonName
value=UTF8:Verify Sub CA
[alg]
oid=OID:sha256WithRSAEncryption
null=NULL
[validity]
from=GENERALIZEDTIME:20140601120000Z
to=GENERALIZEDTIME:20340101000000Z
[attributes]
restriction=SEQUENCE:restriction
[restriction]
oid=OID:1.3.36.8.3.8
values=SET:restrictionvalues
[restrictionvalues]
text=FORMAT:UTF8,UTF8:Nur für Rechnungen bis 1000 EUR
[extensions]
aia=SEQUENCE:aia
[aia]
oid=OID:authorityInfoAccess
value=OCTWRAP,SEQUENCE:aiavalue
[aiavalue]
ad=SEQUENCE:ad
[ad]
method=OID:OCSP
location=IMPLICIT:6,IA5STRING:http://127.0.0.1:$port/
EOF
sed 's/^asn1=SEQUENCE:ac$/asn1=SEQUENCE:info/' ac.cnf > tbs.cnf
openssl asn1parse -genconf tbs.cnf -out ac-tbs.der -noout
openssl dgst -sha256 -sign sub.key -out ac.sig ac-tbs.der
sed "s/SIG\$/$(od -An -v -tx1 ac.sig | tr -d ' \n')/" ac.cnf > ac2.cnf
openssl asn1parse -genconf ac2.cnf -out ac.der -noout
