/*
 * Adds three console commands that print certificates, raw DER structures and CMS signatures using
 * the certificate library. Cert and Cms print subject, issuer, serial and validity through
 * PrintCertificate, and algorithm names through AlgorithmName, which takes the ASN.1 node that
 * holds the algorithm. Asn1 parses a file into a TLV tree and prints its representation tree
 * recursively with PrintTree, indenting two spaces per level.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using AlleLio.Cryptography;
using AlleLio.Cryptography.X509;

namespace Security
{
    public static partial class Program
    {
        static partial void AddCryptoCommands()
        {
            Add("cert", "FILE  read a certificate (DER or PEM)", Cert);
            Add("asn1", "FILE  show a DER structure as an ASN.1 tree", Asn1);
            Add("cms", "FILE  read a CMS/PKCS#7 signature (DER)", Cms);
        }

        static int Cert(string[] args)
        {
            Need(args, 1, "cert FILE");
            Certificate certificate;
            // Any parse failure becomes a FormatException that names the file and keeps the
            // original as its inner exception; a missing file passes through unchanged so its own
            // message is shown.
            try
            {
                certificate = new Certificate(args[0]);
            }
            catch (Exception e) when (!(e is FileNotFoundException))
            {
                throw new FormatException(args[0] + " is not a certificate (DER or PEM).", e);
            }
            Console.WriteLine("certificate:   " + certificate);
            PrintCertificate(certificate, "");
            Console.WriteLine("public key:    " + AlgorithmName(certificate.SubjectPublicKeyInfo));
            Console.WriteLine("signature:     " + AlgorithmName(certificate.SignatureAlgorithmIdentifier));
            Console.WriteLine("root:          " + YesNo(certificate.IsRoot));
            Console.WriteLine("CA:            " + YesNo(certificate.IsCa));
            Console.WriteLine("qualified:     " + YesNo(certificate.QualifiedCertificateCompliance));
            Console.WriteLine("OCSP URL:      " + certificate.HttpOcspUrl);
            Extensions extensions = certificate.Extensions;
            // Both the extensions object and its list are checked for null before anything is
            // listed.
            if (extensions != null && extensions.Extension != null)
            {
                Console.WriteLine("extensions:");
                foreach (Extension extension in extensions.Extension)
                    Console.WriteLine("  " + extension.TypeDescription + (extension.Critical ? " (kritisch)" : "") + ": "
                        + extension.ValueRepresentationString);
            }
            return 0;
        }

        static int Asn1(string[] args)
        {
            Need(args, 1, "asn1 FILE");
            // The whole file is read into memory and parsed as one DER element.
            TLVNode node = TLVNode.Create(File.ReadAllBytes(args[0]));
            PrintTree(node.RepresentationTreeNode, "");
            return 0;
        }

        static int Cms(string[] args)
        {
            Need(args, 1, "cms FILE");
            Signature signature = new Signature(File.ReadAllBytes(args[0]));
            Console.WriteLine("content type:  " + signature.ContentType.OidDescription);
            ContentInfo content = signature.SignedData.ContentInfo;
            // A null Content means the signed data is not embedded, which makes the signature
            // detached; otherwise the length of the content in bytes is printed.
            Console.WriteLine("content:       " + (content.Content == null ? "none (detached)" : "embedded, " + content.Content.Value.Length + " bytes"));
            Certificate[] certificates = signature.Certificates;
            // Certificates may be absent, so null counts as zero and skips the listing.
            Console.WriteLine("certificates:  " + (certificates == null ? 0 : certificates.Length));
            if (certificates != null)
                foreach (Certificate certificate in certificates)
                    PrintCertificate(certificate, "  ");
            SignerInfo[] signers = signature.SignerInfo;
            for (int i = 0; i < signers.Length; i++)
            {
                SignerInfo signer = signers[i];
                Console.WriteLine("signer " + (i + 1) + ":");
                Console.WriteLine("  issuer:      " + signer.Issuer.ValueRepresentationString);
                Console.WriteLine("  serial:      " + signer.SerialNumber.ValueRepresentationString);
                Console.WriteLine("  digest:      " + AlgorithmName(signer.DigestAlgorithm));
                Console.WriteLine("  signature:   " + AlgorithmName(signer.DigestEncryptionAlgorithm) + ", " + signer.EncryptedDigest.Value.Length + " bytes");
                // The signer's certificate is looked up by index and may be missing from the
                // signature.
                Certificate signerCertificate = signature.GetSignerCertificate(i);
                Console.WriteLine("  certificate: " + (signerCertificate == null ? "not in the signature" : signerCertificate.ToString()));
                AuthenticatedAttributes attributes = signer.AuthenticatedAttributes;
                // Without signed attributes there is nothing more to print for this signer, so the
                // loop moves on to the next one.
                if (attributes == null)
                {
                    Console.WriteLine("  signed attributes: none");
                    continue;
                }
                Console.WriteLine("  signed attributes:");
                if (attributes.SigningTimeExists)
                    Console.WriteLine("    signing time:   " + attributes.SigningTime.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss") + " UTC");
                if (attributes.MessageDigestExists)
                    Console.WriteLine("    message digest: " + AlleLio.Base.XiBinary.ToHexString(attributes.MessageDigest));
                // The restriction is printed only when its attribute exists, and its value is
                // decoded as UTF-8 text.
                if (attributes.GetAttributeByOid("1.3.36.8.3.8") != null)
                    Console.WriteLine("    restriction:    " + Encoding.UTF8.GetString(attributes.SignRestriction));
                foreach (AsnAttribute attribute in attributes.GetAttributes())
                {
                    string oid = attribute.Oid.OidString;
                    // The three skipped OIDs are the ones printed above, namely PKCS#9 signing
                    // time, PKCS#9 message digest and the restriction attribute, so every other
                    // attribute is printed once in its generic form.
                    if (oid != "1.2.840.113549.1.9.5" && oid != "1.2.840.113549.1.9.4" && oid != "1.3.36.8.3.8")
                        Console.WriteLine("    " + attribute.RepresentationString);
                }
            }
            return 0;
        }

        static void PrintCertificate(Certificate certificate, string indent)
        {
            Console.WriteLine(indent + "subject:       " + certificate.SubjectName.ValueRepresentationString);
            Console.WriteLine(indent + "issuer:        " + certificate.IssuerName.ValueRepresentationString);
            Console.WriteLine(indent + "serial:        " + certificate.SerialNumber.ValueRepresentationString);
            // Validity bounds are converted to UTC before formatting, so the output does not
            // depend on the local time zone.
            Console.WriteLine(indent + "valid:         " + certificate.ValidNotBefore.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss")
                + " - " + certificate.ValidNotAfter.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss") + " UTC");
        }

        /// <summary>The name of an AlgorithmIdentifier (or of a SubjectPublicKeyInfo's) with its OID.</summary>
        static string AlgorithmName(TLVNode algorithm)
        {
            // For an AlgorithmIdentifier the OID is the first child; for a SubjectPublicKeyInfo
            // the first child is the AlgorithmIdentifier itself, so the OID sits one level deeper.
            // Either way the result reads as description followed by the dotted OID in
            // parentheses.
            AsnObjectIdentifier oid = algorithm.ChildNodes[0] as AsnObjectIdentifier ?? new AsnObjectIdentifier(algorithm.ChildNodes[0].ChildNodes[0]);
            return oid.OidDescription + " (" + oid.OidString + ")";
        }

        static string YesNo(bool value)
        {
            return value ? "yes" : "no";
        }

        static void PrintTree(TreeNode node, string indent)
        {
            // Prints one node per line and recurses into its children with two more spaces of
            // indent.
            Console.WriteLine(indent + node.Text);
            foreach (TreeNode child in node.Nodes)
                PrintTree(child, indent + "  ");
        }
    }
}
