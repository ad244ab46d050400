// Stand-in for a SECCOS signature card (S-TRUST) in a PC/SC reader. It plugs into the virtual
// reader of Debian's vsmartcard-vpcd ("Virtual PCD 00 00", served by pcscd): it connects to
// vpcd on 127.0.0.1:35963 and answers vpcd's messages (2-byte big-endian length, then an APDU
// or one control byte: 0 off, 1 on, 2 reset, 4 get ATR).
// It answers the APDUs the AlleLio PC/SC code sends (XiPcscSeccosProvider): SELECT of the
// signature application D27600006601 and its files, READ BINARY of the certificate (EF C000),
// READ RECORD of EF 0010..0016 (0016 holds {max tries, tries left}), VERIFY of the PIN with a
// counting retry counter, MSE (hash and signature algorithm) and PSO HASH / COMPUTE DIGITAL
// SIGNATURE, which signs PKCS#1 v1.5 with the RSA key from the key file.
//
// Build: mcs -out:SeccosCard.exe -r:System.Numerics.dll SeccosCard.cs
// Run:   mono SeccosCard.exe --cert CERT.pem|der --key KEY.pem|der --pin PIN [--tries N] [--port 35963] [-v]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using System.Threading;

class SeccosCard
{
    static readonly byte[] Aid = { 0xD2, 0x76, 0x00, 0x00, 0x66, 0x01 };
    const int CertificateFile = 0xC000, RetryFile = 0x0016;
    static readonly int[] RecordFiles = { 0x0010, 0x0012, 0x0013, 0x0015, RetryFile };

    byte[] certificate, modulus, privateExponent, atr;
    string pin;
    int maxTries, triesLeft;
    bool verbose;

    // Security state; a reset or power-off clears it, the retry counter stays.
    bool applicationSelected, pinVerified;
    int currentFile = -1;
    byte hashAlgorithm, signatureAlgorithm;
    byte[] hash;

    static int Main(string[] args)
    {
        string certFile = null, keyFile = null, pin = null, host = "127.0.0.1";
        int port = 35963, tries = 3;
        bool verbose = false;
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--cert": certFile = args[++i]; break;
                case "--key": keyFile = args[++i]; break;
                case "--pin": pin = args[++i]; break;
                case "--tries": tries = int.Parse(args[++i]); break;
                case "--port": port = int.Parse(args[++i]); break;
                case "-v": verbose = true; break;
                default: Console.Error.WriteLine("unknown argument: " + args[i]); return 2;
            }
        }
        if (certFile == null || keyFile == null || pin == null)
        {
            Console.Error.WriteLine("usage: SeccosCard.exe --cert CERT --key KEY --pin PIN [--tries N] [--port 35963] [-v]");
            return 2;
        }
        SeccosCard card = new SeccosCard(ReadPem(certFile, "CERTIFICATE"), ReadPem(keyFile, "PRIVATE KEY"), pin, tries);
        card.verbose = verbose;
        return card.Run(host, port);
    }

    SeccosCard(byte[] certificate, byte[] key, string pin, int tries)
    {
        this.certificate = certificate;
        this.pin = pin;
        // The retry counter lives only in this process, so every start of the program begins again
        // with --tries tries left (3 by default). A real card keeps its counter in its own memory
        // across removal and power cycles. Within one run, the counter survives vpcd resets and
        // power-offs, because ResetState leaves it untouched.
        maxTries = triesLeft = tries;

        // RSAPrivateKey ::= SEQUENCE { version, n, e, d, ... }, possibly inside PKCS#8.
        List<byte[]> fields = Children(Content(key, 0));
        if (fields[1][0] == 0x30)
            fields = Children(Content(Content(fields[2], 0), 0));
        modulus = Unsigned(Content(fields[1], 0));
        privateExponent = Unsigned(Content(fields[3], 0));

        // S-TRUST ATR (T=1, 15 historical bytes); 4 of them are the end of the serial number.
        List<byte[]> tbs = Children(Content(Children(Content(certificate, 0))[0], 0));
        byte[] serial = Content(tbs[tbs[0][0] == 0xA0 ? 1 : 0], 0);
        byte[] atrBytes = Hex("3BFF1800FF8131FE45656311064002500010000000000500" + "00");
        for (int i = 0; i < 4 && i < serial.Length; i++)
            atrBytes[21 - i] = serial[serial.Length - 1 - i];
        byte tck = 0;
        for (int i = 1; i < atrBytes.Length - 1; i++)
            tck ^= atrBytes[i];
        atrBytes[atrBytes.Length - 1] = tck;
        atr = atrBytes;
    }

    int Run(string host, int port)
    {
        TcpClient client = null;
        for (int attempt = 0; client == null; attempt++)
        {
            try
            {
                client = new TcpClient(host, port);
            }
            catch (SocketException)
            {
                if (attempt >= 100)
                {
                    Console.Error.WriteLine("SeccosCard: no virtual reader (vpcd) on " + host + ":" + port);
                    return 1;
                }
                Thread.Sleep(100);
            }
        }
        Console.WriteLine("SeccosCard: inserted into the reader on " + host + ":" + port + ", ATR " + ToHex(atr));
        NetworkStream stream = client.GetStream();
        while (true)
        {
            byte[] length = ReadExactly(stream, 2);
            if (length == null)
                break;
            byte[] message = ReadExactly(stream, (length[0] << 8) | length[1]);
            if (message == null)
                break;
            byte[] answer = null;
            if (message.Length == 1)
            {
                switch (message[0])
                {
                    case 0: case 2: ResetState(); break;
                    case 1: break;
                    case 4: answer = atr; break;
                }
            }
            else
            {
                answer = Process(message);
                if (verbose)
                    Console.WriteLine("> " + ToHex(message) + "\n< " + ToHex(answer));
            }
            if (answer != null)
            {
                byte[] frame = new byte[answer.Length + 2];
                frame[0] = (byte)(answer.Length >> 8);
                frame[1] = (byte)answer.Length;
                Array.Copy(answer, 0, frame, 2, answer.Length);
                stream.Write(frame, 0, frame.Length);
            }
        }
        Console.WriteLine("SeccosCard: removed (the reader closed the connection)");
        return 0;
    }

    void ResetState()
    {
        applicationSelected = pinVerified = false;
        currentFile = -1;
        hashAlgorithm = signatureAlgorithm = 0;
        hash = null;
    }

    byte[] Process(byte[] apdu)
    {
        if (apdu.Length < 4)
            return Sw(0x6700);
        // Case 1 (header only), 2 (Le), 3 (Lc data), 4 (Lc data Le).
        byte[] data = new byte[0];
        int le = -1;
        if (apdu.Length == 5)
            le = apdu[4] == 0 ? 256 : apdu[4];
        else if (apdu.Length > 5)
        {
            int lc = apdu[4];
            if (apdu.Length != 5 + lc && apdu.Length != 6 + lc)
                return Sw(0x6700);
            data = Sub(apdu, 5, lc);
            if (apdu.Length == 6 + lc)
                le = apdu[5 + lc] == 0 ? 256 : apdu[5 + lc];
        }
        if (apdu[0] != 0x00)
            return Sw(0x6E00);
        int p1 = apdu[2], p2 = apdu[3];
        switch (apdu[1])
        {
            case 0xA4: return Select(p1, p2, data);
            case 0xB0: return ReadBinary(p1, p2, le);
            case 0xB2: return ReadRecord(p1, p2);
            case 0x20: return Verify(p1, p2, data);
            case 0x22: return ManageSecurityEnvironment(p1, p2, data);
            case 0x2A: return PerformSecurityOperation(p1, p2, data);
            // Every other instruction gets 6D00 here, including CHANGE REFERENCE DATA (24) for a
            // PIN change. A real signature card supports changing its PIN.
            default: return Sw(0x6D00);
        }
    }

    byte[] Select(int p1, int p2, byte[] data)
    {
        bool noAnswer = (p2 & 0x0C) == 0x0C;
        if (p1 == 0x04)
        {
            if (!Equal(data, Aid))
                return Sw(0x6A82);
            applicationSelected = true;
            currentFile = -1;
            // FCI: 6F { 84 AID }
            return noAnswer ? Sw(0x9000) : Concat(new byte[] { 0x6F, (byte)(Aid.Length + 2), 0x84, (byte)Aid.Length }, Aid, Sw(0x9000));
        }
        if (p1 == 0x02)
        {
            if (!applicationSelected || data.Length != 2)
                return Sw(0x6A82);
            int fid = (data[0] << 8) | data[1];
            if (fid != CertificateFile && Array.IndexOf(RecordFiles, fid) < 0)
                return Sw(0x6A82);
            currentFile = fid;
            // FCP: 62 { 83 FID }
            return noAnswer ? Sw(0x9000) : Concat(new byte[] { 0x62, 0x04, 0x83, 0x02 }, data, Sw(0x9000));
        }
        return Sw(0x6A86);
    }

    byte[] ReadBinary(int p1, int p2, int le)
    {
        if (currentFile < 0)
            return Sw(0x6986);
        if (currentFile != CertificateFile)
            return Sw(0x6981);
        if ((p1 & 0x80) != 0)
            return Sw(0x6A86);
        int offset = (p1 << 8) | p2;
        if (offset > certificate.Length)
            return Sw(0x6B00);
        if (le < 0)
            le = 256;
        int count = Math.Min(le, certificate.Length - offset);
        // Fewer bytes than asked for: end of file reached (62 82).
        return Concat(Sub(certificate, offset, count), Sw(count < le ? 0x6282 : 0x9000));
    }

    byte[] ReadRecord(int p1, int p2)
    {
        if (currentFile < 0)
            return Sw(0x6986);
        if (currentFile == CertificateFile)
            return Sw(0x6981);
        if (p2 != 0x04)
            return Sw(0x6A86);
        if (currentFile != RetryFile || p1 != 1)
            return Sw(0x6A83);
        return Concat(new byte[] { (byte)maxTries, (byte)triesLeft }, Sw(0x9000));
    }

    byte[] Verify(int p1, int p2, byte[] data)
    {
        if (p1 != 0x00 || p2 != 0x81)
            return Sw(0x6A88);
        if (!applicationSelected)
            return Sw(0x6A88);
        if (triesLeft == 0)
            return Sw(0x6983);
        // Format-2 PIN block: 2L, then L digits, padded with F.
        if (data.Length != 8 || (data[0] >> 4) != 2 || (data[0] & 0x0F) < 4 || (data[0] & 0x0F) > 12)
            return Sw(0x6A80);
        string hex = ToHex(data);
        string entered = hex.Substring(2, data[0] & 0x0F);
        if (entered == pin)
        {
            triesLeft = maxTries;
            pinVerified = true;
            return Sw(0x9000);
        }
        triesLeft--;
        pinVerified = false;
        return Sw(0x63C0 | triesLeft);
    }

    byte[] ManageSecurityEnvironment(int p1, int p2, byte[] data)
    {
        if (p1 != 0x41 || data.Length != 3 || data[0] != 0x80 || data[1] != 0x01)
            return Sw(0x6A86);
        if (p2 == 0xAA && (data[2] == 0x10 || data[2] == 0x20 || data[2] == 0x40))
        {
            hashAlgorithm = data[2];
            hash = null;
            return Sw(0x9000);
        }
        if (p2 == 0xB6 && (data[2] == 0x12 || data[2] == 0x21 || data[2] == 0x42))
        {
            signatureAlgorithm = data[2];
            return Sw(0x9000);
        }
        return Sw(0x6A80);
    }

    byte[] PerformSecurityOperation(int p1, int p2, byte[] data)
    {
        if (p1 == 0x90 && p2 == 0xA0)
        {
            if (hashAlgorithm == 0)
                return Sw(0x6985);
            int length = hashAlgorithm == 0x40 ? 32 : 20;
            if (data.Length != length + 2 || data[0] != 0x90 || data[1] != length)
                return Sw(0x6A80);
            hash = Sub(data, 2, length);
            return Sw(0x9000);
        }
        if (p1 == 0x9E && p2 == 0x9A)
        {
            if (!pinVerified)
                return Sw(0x6982);
            if (hash == null || signatureAlgorithm == 0)
                return Sw(0x6985);
            byte[] digestInfo;
            switch (signatureAlgorithm)
            {
                case 0x12: digestInfo = Hex("3021300906052B0E03021A05000414"); break;
                case 0x21: digestInfo = Hex("3021300906052B2403020105000414"); break;
                default: digestInfo = Hex("3031300D060960864801650304020105000420"); break;
            }
            if (hash.Length != digestInfo[digestInfo.Length - 1])
                return Sw(0x6985);
            byte[] signature = SignPkcs1(Concat(digestInfo, hash));
            hash = null;
            // One signature per PIN entry.
            pinVerified = false;
            return Concat(signature, Sw(0x9000));
        }
        return Sw(0x6A86);
    }

    // EMSA-PKCS1-v1_5: 00 01 FF..FF 00 DigestInfo, then m^d mod n.
    byte[] SignPkcs1(byte[] digestInfo)
    {
        int k = modulus.Length;
        byte[] em = new byte[k];
        em[1] = 0x01;
        for (int i = 2; i < k - digestInfo.Length - 1; i++)
            em[i] = 0xFF;
        Array.Copy(digestInfo, 0, em, k - digestInfo.Length, digestInfo.Length);
        BigInteger s = BigInteger.ModPow(ToBig(em), ToBig(privateExponent), ToBig(modulus));
        byte[] little = s.ToByteArray();
        byte[] result = new byte[k];
        for (int i = 0; i < k && i < little.Length; i++)
            result[k - 1 - i] = little[i];
        return result;
    }

    static BigInteger ToBig(byte[] bigEndian)
    {
        byte[] little = new byte[bigEndian.Length + 1];
        for (int i = 0; i < bigEndian.Length; i++)
            little[i] = bigEndian[bigEndian.Length - 1 - i];
        return new BigInteger(little);
    }

    // DER: the content of the element at offset, and the elements of a constructed content.
    static byte[] Content(byte[] der, int offset)
    {
        int length;
        int start = Header(der, offset, out length);
        return Sub(der, start, length);
    }

    static int Header(byte[] der, int offset, out int length)
    {
        int i = offset + 1;
        length = der[i++];
        if (length > 0x80)
        {
            int n = length & 0x7F;
            length = 0;
            while (n-- > 0)
                length = (length << 8) | der[i++];
        }
        return i;
    }

    static List<byte[]> Children(byte[] content)
    {
        List<byte[]> children = new List<byte[]>();
        for (int i = 0; i < content.Length; )
        {
            int length;
            int start = Header(content, i, out length);
            children.Add(Sub(content, i, start - i + length));
            i = start + length;
        }
        return children;
    }

    static byte[] Unsigned(byte[] integer)
    {
        int skip = 0;
        while (skip < integer.Length - 1 && integer[skip] == 0)
            skip++;
        return Sub(integer, skip, integer.Length - skip);
    }

    // PEM (any "-----BEGIN ...LABEL-----" block) or DER.
    static byte[] ReadPem(string file, string label)
    {
        byte[] bytes = File.ReadAllBytes(file);
        string text = Encoding.ASCII.GetString(bytes);
        int begin = text.IndexOf("-----BEGIN ");
        if (begin < 0)
            return bytes;
        int start = text.IndexOf('\n', begin) + 1;
        int end = text.IndexOf("-----END", start);
        if (text.Substring(begin, start - begin).IndexOf(label) < 0)
            throw new InvalidDataException(file + ": no " + label);
        return Convert.FromBase64String(text.Substring(start, end - start).Replace("\r", "").Replace("\n", ""));
    }

    static byte[] ReadExactly(Stream stream, int count)
    {
        byte[] buffer = new byte[count];
        for (int read = 0; read < count; )
        {
            int n = stream.Read(buffer, read, count - read);
            if (n <= 0)
                return null;
            read += n;
        }
        return buffer;
    }

    static byte[] Sw(int sw)
    {
        return new byte[] { (byte)(sw >> 8), (byte)sw };
    }

    static byte[] Sub(byte[] bytes, int offset, int count)
    {
        byte[] result = new byte[count];
        Array.Copy(bytes, offset, result, 0, count);
        return result;
    }

    static byte[] Concat(params byte[][] parts)
    {
        MemoryStream result = new MemoryStream();
        foreach (byte[] part in parts)
            result.Write(part, 0, part.Length);
        return result.ToArray();
    }

    static bool Equal(byte[] a, byte[] b)
    {
        if (a.Length != b.Length)
            return false;
        for (int i = 0; i < a.Length; i++)
            if (a[i] != b[i])
                return false;
        return true;
    }

    static byte[] Hex(string hex)
    {
        byte[] result = new byte[hex.Length / 2];
        for (int i = 0; i < result.Length; i++)
            result[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
        return result;
    }

    static string ToHex(byte[] bytes)
    {
        return BitConverter.ToString(bytes).Replace("-", "");
    }
}
