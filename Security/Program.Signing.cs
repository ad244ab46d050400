/*
 * Implements local cryptography commands: certificates in the current user's My store, PKCS#12
 * installation, CMS signing with a stored key, MIME inspection, S/MIME signing and encryption, and
 * editing XiSigner's authorised certificate list and Tix count. Certificates are read from files
 * into Certificate objects and handed to CertificateStore, XiSigner, Emime or XiSignerStore. The
 * two signing commands initialise XiSigner first and close it in a finally block; the others do
 * not touch it. Handlers return 1 when a looked-up item is missing or parsing failed, and throw
 * ArgumentException for an unknown sub-command.
 */
using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using AlleLio.Cryptography;
using AlleLio.Cryptography.Mail;
using AlleLio.Mail.Smime;
using AlleLio.XiSigner;

namespace Security
{
    /// <summary>
    /// Signing with a stored key, S/MIME and the signer store.
    /// </summary>
    public static partial class Program
    {
        static partial void AddSigningCommands()
        {
            Add("store", "import|find|remove FILE  certificate in the user's store (My)", Store);
            Add("install-p12", "FILE [PASSWORD]  install a PKCS#12 key (no password: the PIN dialog asks)", InstallP12);
            Add("sign", "DATAFILE CERT OUTFILE  CMS signature with the stored key of CERT (hash: XiHashAlgorithm setting)", Sign);
            Add("mime", "FILE  read a MIME message", Mime);
            Add("smime-sign", "MIMEFILE CERT OUTFILE  S/MIME signature (multipart/signed)", SmimeSign);
            Add("smime-encrypt", "MIMEFILE CERT OUTFILE  S/MIME encryption for the holder of CERT", SmimeEncrypt);
            Add("signer-store", "list|add CERT|remove CERT|tix  authorised certificates and Tix count of XiSigner", SignerStore);
        }

        /// <summary>
        /// The certificate is read from args[1] before the switch, for all three sub-commands.
        /// </summary>
        static int Store(string[] args)
        {
            Need(args, 2, "store import|find|remove FILE");
            Certificate cert = new Certificate(args[1]);
            switch (args[0])
            {
                case "import":
                    CertificateStore.ImportInStore(StoreLocation.CurrentUser, StoreName.My, cert);
                    Console.WriteLine("imported: " + cert.SubjectName.ValueRepresentationString);
                    return 0;
                case "find":
                    X509Store store;
                    // GetX509Certificate hands back the opened store through the out parameter. It
                    // is closed here whether or not a match was found, but only when it is not
                    // null.
                    X509Certificate2 found = CertificateStore.GetX509Certificate(StoreLocation.CurrentUser, StoreName.My, cert, out store);
                    if (store != null)
                        store.Close();
                    if (found == null)
                    {
                        Console.WriteLine("not found: " + cert.SubjectName.ValueRepresentationString);
                        return 1;
                    }
                    Console.WriteLine("found: " + found.Subject + (found.HasPrivateKey ? " (with private key)" : " (without private key)"));
                    return 0;
                case "remove":
                    // Removal goes by the certificate's subject name, not by the whole
                    // certificate.
                    CertificateStore.RemoveFromStore(StoreLocation.CurrentUser, StoreName.My, cert.SubjectName);
                    Console.WriteLine("removed: " + cert.SubjectName.ValueRepresentationString);
                    return 0;
            }
            // Reached only when args[0] matched no case, since every case returns.
            throw new ArgumentException("usage: store import|find|remove FILE");
        }

        static int InstallP12(string[] args)
        {
            Need(args, 1, "install-p12 FILE [PASSWORD]");
            byte[] p12 = File.ReadAllBytes(args[0]);
            // A second argument is used as the PKCS#12 password; without one, the single-argument
            // overload is called.
            if (args.Length > 1)
                CertificateStore.InstallP12(p12, args[1]);
            else
                CertificateStore.InstallP12(p12);
            Console.WriteLine("installed: " + args[0]);
            return 0;
        }

        /// <summary>
        /// Signs DATAFILE with the key belonging to CERT and writes the binary CMS signature to
        /// OUTFILE. It then reports the first signer's digest algorithm, its signing time in UTC,
        /// and every certificate carried in the signature.
        /// </summary>
        static int Sign(string[] args)
        {
            Need(args, 3, "sign DATAFILE CERT OUTFILE");
            XiSigner.Initialize(true);
            try
            {
                XiSigner signer = new XiSigner(new Certificate(args[1]));
                // The data file's name, without its directory, is passed along with its bytes.
                Signature signature = signer.Sign(File.ReadAllBytes(args[0]), Path.GetFileName(args[0]));
                File.WriteAllBytes(args[2], signature.Binary);
                SignerInfo info = signature.SignerInfo[0];
                Console.WriteLine("signature: " + args[2] + " (" + signature.Binary.Length + " bytes)");
                Console.WriteLine("digest: " + info.DigestAlgorithmString + ", signing time: "
                    + info.AuthenticatedAttributes.SigningTime.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss") + " UTC");
                foreach (Certificate c in signature.Certificates)
                    Console.WriteLine("certificate: " + c.SubjectName.ValueRepresentationString);
                return 0;
            }
            finally
            {
                XiSigner.Close();
            }
        }

        static int Mime(string[] args)
        {
            Need(args, 1, "mime FILE");
            MimePart mail = new MimePart(File.ReadAllBytes(args[0]));
            // A header line is printed only when its value has nonzero length, so absent fields
            // leave no line.
            foreach (string field in new string[] { "From", "To", "Cc", "Message-ID" })
                if (mail.GetHeaderFieldValue(field).Length > 0)
                    Console.WriteLine(field + ": " + mail.GetHeaderFieldValue(field));
            // Subject is tested through its raw header value but printed through mail.Subject.
            if (mail.GetHeaderFieldValue("Subject").Length > 0)
                Console.WriteLine("Subject: " + mail.Subject);
            if (mail.DateString.Length > 0)
                Console.WriteLine("Date: " + mail.DateString + " = "
                    + (mail.Date == DateTime.MinValue ? "(unreadable)" : mail.Date.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss") + " UTC"));
            PrintPart(mail, "");
            // The exit status follows only the top part's ParsingSuccessful.
            return mail.ParsingSuccessful ? 0 : 1;
        }

        /// <summary>
        /// Prints one line per MIME part: its content type, plus any charset, name, transfer
        /// encoding, disposition and parse error. Multipart parts add their part count and recurse
        /// into each child with two more spaces of indent. Leaf parts add their byte count, and
        /// text parts also print their content.
        /// </summary>
        static void PrintPart(MimePart part, string indent)
        {
            string line = indent + part.ContentType;
            if (part.CharSet.Length > 0)
                line += "; charset=" + part.CharSet;
            if (part.Name.Length > 0)
                line += "; name=" + part.Name;
            if (part.ContentTransferEncoding.Length > 0)
                line += "; " + part.ContentTransferEncoding;
            if (part.ContentDispositionSet)
                line += "; " + part.ContentDisposition + (part.FileName.Length > 0 ? " " + part.FileName : "");
            if (!part.ParsingSuccessful)
                line += "; parse error: " + part.ParseError;
            if (part.IsMultipart)
            {
                Console.WriteLine(line + "; " + part.PartCount() + " parts");
                for (int i = 0; i < part.PartCount(); i++)
                    PrintPart(part.GetPart(i), indent + "  ");
                return;
            }
            Console.WriteLine(line + "; " + part.Content.Length + " bytes");
            if (part.ContentType.StartsWith("text/", StringComparison.OrdinalIgnoreCase))
                foreach (string text in part.ContentString.Replace("\r\n", "\n").TrimEnd('\n').Split('\n'))
                    Console.WriteLine(indent + "| " + text);
        }

        static int SmimeSign(string[] args)
        {
            Need(args, 3, "smime-sign MIMEFILE CERT OUTFILE");
            XiSigner.Initialize(true);
            try
            {
                // The mail sign provider must be registered under "mail" before the signer is
                // built, because the SignParameters below name that same provider.
                XiSigner.RegisterSignProvider("mail", typeof(MailSignProvider));
                XiSigner signer = new XiSigner(new SignParameters(new Certificate(args[1]), false, null, false, null, "mail", null));
                byte[] signedMail = signer.SignUsingDefaults(File.ReadAllBytes(args[0]), Path.GetFileName(args[0]));
                File.WriteAllBytes(args[2], signedMail);
                // The output is parsed back so its content type and micalg parameter can be
                // reported.
                MimePart result = new MimePart(signedMail);
                Console.WriteLine("signed: " + args[2] + " (" + result.ContentType + "; micalg=" + result.ContentTypeAttributes["micalg"] + ")");
                return 0;
            }
            finally
            {
                XiSigner.Close();
            }
        }

        static int SmimeEncrypt(string[] args)
        {
            Need(args, 3, "smime-encrypt MIMEFILE CERT OUTFILE");
            Certificate recipient = new Certificate(args[1]);
            // Only the recipient certificate's binary form is passed to Emime.Encrypt, and the
            // result is written as text through MimePartString.
            MimePart encrypted = Emime.Encrypt(new MimePart(File.ReadAllBytes(args[0])), recipient.Binary);
            File.WriteAllText(args[2], encrypted.MimePartString);
            Console.WriteLine("encrypted for " + recipient.SubjectName.ValueRepresentationString + ": " + args[2] + " (" + encrypted.ContentType + ")");
            return 0;
        }

        static int SignerStore(string[] args)
        {
            Need(args, 1, "signer-store list|add CERT|remove CERT|tix");
            // A null list from the store is treated as empty, so add also works when nothing is
            // authorised yet.
            ArrayList authorized = XiSignerStore.GetGlobalCertificates() ?? new ArrayList();
            switch (args[0])
            {
                case "list":
                    foreach (Certificate c in authorized)
                        Console.WriteLine("authorised: " + c.SubjectName.ValueRepresentationString);
                    Console.WriteLine("tix: " + XiSignerStore.TixCount);
                    return 0;
                case "add":
                case "remove":
                    Need(args, 2, "signer-store " + args[0] + " CERT");
                    Certificate cert = new Certificate(args[1]);
                    // Remove runs for both add and remove, so add replaces an equal entry instead
                    // of appending a second one. ArrayList.Remove decides equality through
                    // Certificate's Equals.
                    authorized.Remove(cert);
                    if (args[0] == "add")
                        authorized.Add(cert);
                    XiSignerStore.SetGlobalCertificates(authorized);
                    // SetGlobalCertificates replaces the whole list and Save persists it. The
                    // count printed is the one after the change.
                    XiSignerStore.Save();
                    Console.WriteLine((args[0] == "add" ? "added: " : "removed: ") + cert.SubjectName.ValueRepresentationString + " (" + authorized.Count + " authorised)");
                    return 0;
                case "tix":
                    // The new Tix count is read back after IncreaseTix and printed.
                    XiSignerStore.IncreaseTix();
                    Console.WriteLine("tix: " + XiSignerStore.TixCount);
                    return 0;
            }
            throw new ArgumentException("usage: signer-store list|add CERT|remove CERT|tix");
        }
    }
}
