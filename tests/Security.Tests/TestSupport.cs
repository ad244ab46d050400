using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using AlleLio.Cryptography;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Xunit;

namespace Security.Tests
{
    /// <summary>What the test classes share: the program's commands in this process or in a process of their own, and other programs.</summary>
    public static class TestSupport
    {
        /// <summary>Security.Program.Main(args) with Console.Out and Console.Error caught (line ends "\n"); gives the exit code.</summary>
        public static int Run(out string output, out string error, params string[] args)
        {
            var outWriter = new StringWriter();
            var errorWriter = new StringWriter();
            int result = Run(outWriter, errorWriter, args);
            output = outWriter.ToString().Replace("\r", "");
            error = errorWriter.ToString().Replace("\r", "");
            return result;
        }

        /// <summary>The same with Out and Error in one text, as written.</summary>
        public static int Run(out string output, params string[] args)
        {
            var writer = new StringWriter();
            int result = Run(writer, writer, args);
            output = writer.ToString().Replace("\r", "");
            return result;
        }

        /// <summary>The same, checking the exit code; gives Out.</summary>
        public static string Run(int exitCode, params string[] args)
        {
            string output, error;
            int result = Run(out output, out error, args);
            Assert.True(result == exitCode, string.Join(" ", args) + " exited with " + result + ": " + error);
            return output;
        }

        static int Run(TextWriter outWriter, TextWriter errorWriter, string[] args)
        {
            TextWriter oldOut = Console.Out, oldError = Console.Error;
            Console.SetOut(outWriter);
            Console.SetError(errorWriter);
            try
            {
                return Program.Main(args);
            }
            finally
            {
                Console.SetOut(oldOut);
                Console.SetError(oldError);
            }
        }

        /// <summary>
        /// Runs a program in dir (null: here); with home, as a user whose home (Mono certificate store, isolated storage) is that
        /// folder. Checks the exit code (negative: any but 0) and gives stdout and stderr.
        /// </summary>
        public static string Exec(int exitCode, string dir, string file, string arguments, string home = null)
        {
            var info = new ProcessStartInfo(file, arguments)
            {
                WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            };
            if (home != null)
            {
                info.EnvironmentVariables["HOME"] = home;
                info.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(home, ".config");
                info.EnvironmentVariables["MONO_IOMAP"] = "all";
            }
            using (Process process = Process.Start(info))
            {
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd() + error.Result;
                process.WaitForExit();
                Assert.True(exitCode < 0 ? process.ExitCode != 0 : exitCode == process.ExitCode, file + " " + arguments + " exited with " + process.ExitCode + ": " + output);
                return output;
            }
        }

        /// <summary>Security.exe COMMAND ARGS... in its own process, as Exec runs it.</summary>
        public static string Spawn(int exitCode, string dir, string home, params string[] args)
        {
            // the build folder, not the test runner's shadow copy (which lacks the other assemblies)
            string exe = new Uri(typeof(Program).Assembly.CodeBase).LocalPath;
            return Exec(exitCode, dir, "mono", string.Join(" ", new[] { exe }.Concat(args).Select(a => "\"" + a + "\"")), home);
        }
    }

    /// <summary>A folder of its own for a fixture's files, removed at the end, and the programs run in it.</summary>
    public class TestFolder : IDisposable
    {
        public readonly string Dir;

        public TestFolder(string name)
        {
            Dir = Path.Combine(Path.GetTempPath(), name + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Dir);
        }

        public string this[string name]
        {
            get { return Path.Combine(Dir, name); }
        }

        /// <summary>TestSupport.Exec in this folder.</summary>
        public string Run(int exitCode, string file, string arguments, string home = null)
        {
            return TestSupport.Exec(exitCode, Dir, file, arguments, home);
        }

        /// <summary>
        /// NAME.key, a new RSA key, and NAME.pem, its certificate for 30 days: self-signed, or issued by ISSUER.pem with
        /// ISSUER.key; options go to the openssl command that makes the certificate. Mono's store loses an RSA key whose
        /// parts are a byte short (about one key in 15 from OpenSSL 3): such a key is made anew.
        /// </summary>
        public void MakeCertificate(string name, string subject, string options = "", string issuer = null)
        {
            do
                Run(0, "openssl", "genpkey -algorithm RSA -pkeyopt rsa_keygen_bits:2048 -out " + name + ".key");
            while (!FullLength(this[name + ".key"]));
            if (issuer == null)
                Run(0, "openssl", "req -x509 -key " + name + ".key -out " + name + ".pem -days 30 -subj " + subject + " " + options);
            else
            {
                Run(0, "openssl", "req -new -key " + name + ".key -out " + name + ".csr -subj " + subject);
                Run(0, "openssl", "x509 -req -in " + name + ".csr -CA " + issuer + ".pem -CAkey " + issuer + ".key -days 30 " + options + " -out " + name + ".pem");
            }
        }

        static bool FullLength(string keyFile)
        {
            object key;
            using (var reader = new StreamReader(keyFile))
                key = new Org.BouncyCastle.OpenSsl.PemReader(reader).ReadObject();
            var rsa = (RsaPrivateCrtKeyParameters)(key is AsymmetricCipherKeyPair ? ((AsymmetricCipherKeyPair)key).Private : key);
            return rsa.Exponent.BitLength > 2040 && new[] { rsa.P, rsa.Q, rsa.DP, rsa.DQ, rsa.QInv }.All(n => n.BitLength > 1016);
        }

        /// <summary>NAME.p12 of NAME.pem and NAME.key, password "geheim", in 3DES as Mono needs.</summary>
        public void Pkcs12(string name)
        {
            Run(0, "openssl", "pkcs12 -export -in " + name + ".pem -inkey " + name + ".key -out " + name + ".p12 -passout pass:geheim -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1");
        }

        public virtual void Dispose()
        {
            Directory.Delete(Dir, true);
        }
    }

    /// <summary>
    /// The trust lists of the store's data path, kept as they were and put back on Dispose. prefix: the store folder with the
    /// separator the reading process takes (the code's \, or / as a process with MONO_IOMAP maps it).
    /// </summary>
    public sealed class StoreLists : IDisposable
    {
        static readonly string[] Names = { "xiroots.xic", "xicas.xic", "xiroots.xic.bak", "xicas.xic.bak" };
        readonly string prefix;
        readonly byte[][] kept;

        public StoreLists(string prefix)
        {
            this.prefix = prefix;
            kept = Names.Select(name => File.Exists(prefix + name) ? File.ReadAllBytes(prefix + name) : null).ToArray();
        }

        /// <summary>A signed certificate list (gaps §8) of the folder's certificates, signed with the test master key, as CertificateStore reads it.</summary>
        public void Write(TestFolder folder, string name, params string[] certificates)
        {
            var list = new SignedCertificateList();
            list.UnsignedCertificateList = new AsnSequence(new AsnInteger(1), new AsnSet(certificates.Select(c => (TLVNode)new Certificate(folder[c])).ToArray()));
            list.AlgorithmIdentifier = new AsnSequence(new AsnObjectIdentifier("1.2.840.113549.1.1.11"), new AsnNull());
            File.WriteAllBytes(folder[name + ".tbs"], list.ToBeSigned.Binary);
            folder.Run(0, "openssl", "dgst -sha256 -sign \"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Verify", "master.key")
                + "\" -out " + name + ".sig " + name + ".tbs");
            list.EncryptedHash = new AsnBitString(new byte[] { 0 }.Concat(File.ReadAllBytes(folder[name + ".sig"])).ToArray());
            File.WriteAllBytes(prefix + name, list.Binary);
        }

        public void Dispose()
        {
            for (int i = 0; i < Names.Length; i++)
            {
                if (kept[i] != null)
                    File.WriteAllBytes(prefix + Names[i], kept[i]);
                else
                    File.Delete(prefix + Names[i]);
            }
        }
    }
}
