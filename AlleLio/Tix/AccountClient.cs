/*
 * Creates, tests and stores client signing certificates, and wraps network packages so that
 * requests are signed and server responses are verified when they are built.
 * GenerateTixCertificate makes an RSA key pair and builds a self-signed certificate from AlleLio
 * ASN.1 nodes. It signs the certificate, checks that signature, and passes the certificate and key
 * to GeneratePKCS12; SavePKCS12 can then write the resulting store to disk. TestCertificate and
 * the signed-request package share one recovery path: when signing fails and a PKCS#12 blob is
 * supplied, they install it with InstallP12 and sign once more. SessionState holds per-session
 * flags and a balance that records the time of each change.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;

using AlleLio;

using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.X509;

using AlleLio.Debug;
using AlleLio.Serialize;
using AlleLio.Base;
using AlleLio.Net;
using AlleLio.Cryptography;
using AlleLio.Cryptography.X509;
using AlleLio.Tix;
using AlleLio.Tix.XiTixService;

namespace AlleLio.Tix
{
	// The namespace AlleLio.XiSigner would hide the class XiSigner here.
	using XiSigner = AlleLio.Cryptography.XiSigner;

	public class AccountClient
	{
		#region Account Handling

        private static ConfigStore i_MainStore;
        /// <summary>
        /// TestCertificate reads this when it installs a PKCS#12 blob; false makes InstallP12 use
        /// the overload without a store location.
        /// </summary>
        public static bool InstallInMachineStore = false;

        public AccountClient()
		{
		}

        /// <summary>
        /// A GUID string without hyphens has 32 hex digits, so lengths 1 to 32 are accepted; for
        /// example, length 8 returns the first 8 hex digits. Any other length throws
        /// ArgumentException.
        /// </summary>
        public static string GetRandomPasswordUsingGUID(int length)
        {
            // Get the GUID
            string guidResult = Guid.NewGuid().ToString();

            // Remove the hyphens
            guidResult = guidResult.Replace("-", string.Empty);

            if ((length <= 0) || (length > guidResult.Length))
            {
                throw new ArgumentException("Length must be between 1 and " + guidResult.Length.ToString());
            }

            // Return the first length characters
            return guidResult.Substring(0, length);
        }
  /// <summary>
  /// Proves the certificate can sign by signing a two-byte zero buffer. If that throws and a
  /// PKCS#12 blob is given, the blob is installed and the signing is repeated, and an error from
  /// that retry propagates as it is. Without a blob, the first error becomes the inner exception of
  /// a new Exception.
  /// </summary>
  public static void TestCertificate( Cryptography.Certificate l_cer, byte[] pkcs12 )
  {
    if ( l_cer == null)
      {
	throw new Exception( "Zertifikat hat ungültiges Format" ) ;
      }
    try
      {
	XiSigner signer = new XiSigner( l_cer );
	signer.SignBinary( new Byte[ 2 ], "nix drin" ) ;
      }
    catch ( Exception e )
      {
	// do not give up yet
	if ( pkcs12 != null )
	  {
	    InstallP12( pkcs12, InstallInMachineStore ) ;
	    XiSigner signer = new XiSigner( l_cer );
	    signer.SignBinary( new Byte[ 2 ], "nix drin" ) ;
	  }
	else
	  {
	    throw new Exception( "Mit dem angegebnen Zertifikat kann nicht signiert werden: ", e ) ;
	  }
      }
  }
  public static void InstallP12( byte[] p12, bool installInMachinStore )
  {
    // A true flag sends the blob to the LocalMachine location and returns early; otherwise the
    // two-argument overload is used.
    if ( installInMachinStore )
      {
	CertificateStore.InstallP12( p12, 3, StoreLocation.LocalMachine, true ) ;
	return ;
      }
    CertificateStore.InstallP12( p12, 3 ) ;

  }
	/// <summary>
	/// Any parse error is rethrown keeping only its message. The loaded certificate then goes
	/// through TestCertificate with no PKCS#12 fallback, so a certificate that cannot sign throws
	/// instead of being returned.
	/// </summary>
	public static Cryptography.Certificate
	  TestedCertificate( string filename )
	  {
	    Cryptography.Certificate cert = null; 
	    try
	      {
		cert = new Cryptography.Certificate( filename ) ;
	      }
	    catch ( Exception e )
	      {
		throw new Exception( "Zertifikat hat ungültiges Format: " + e.Message );
	      }
	    TestCertificate( cert, null ) ;
	    return cert ;
	  }
		/// <summary>
		/// Generates a self-signed certificate with a new RSA key pair
		/// </summary>
		/// <param name="l_Account">Name of the Account</param>
		/// <param name="l_EmailAd">Email address put into the certificate subject</param>
		/// <param name="certificate">The generated certificate</param>
		/// <returns>A Pkcs12Store holding the certificate and its private key</returns>
    public Pkcs12Store GenerateTixCertificate( string l_Account, string l_EmailAd, out Cryptography.Certificate certificate)
		{
			// Generate RSA Key
			RsaKeyPairGenerator RsaKeyPairGen = new RsaKeyPairGenerator();
			RsaKeyPairGen.Init(new KeyGenerationParameters(new SecureRandom(), 2048));

			AsymmetricCipherKeyPair RsaKeyPair = RsaKeyPairGen.GenerateKeyPair();
			RsaKeyParameters rsaPublicKey = RsaKeyPair.Public as RsaKeyParameters;
			RsaKeyParameters rsaPrivateKey = RsaKeyPair.Private as RsaKeyParameters;

			// Generate Certificate
            // Generate Self-signed Cert
			Cryptography.Certificate subjectCert = new Cryptography.Certificate();
            subjectCert.ValidNotBefore = DateTime.Now;
            // The validity period runs 5000 days from the current local time, added as ticks.
            subjectCert.ValidNotAfter = new DateTime(DateTime.Now.Ticks + TimeSpan.FromDays(5000).Ticks);
			// Every certificate generated here gets serial number 1.
			subjectCert.SerialNumber = new AsnInteger(1);

			X509Name X509Subject = new X509Name();
            X509Subject.AddAttribute("2.5.4.3"); // CN
            X509Subject.AddAttribute("2.5.4.10"); // ON
            X509Subject.AddAttribute("2.5.4.6"); // C
            // The email attribute is added only for a non-empty address, and the matching test
            // below makes sure X509Subject.Email is read only in that case.
            if (l_EmailAd.Length > 0) {
              X509Subject.AddAttribute("1.2.840.113549.1.9.1");  // Email
            }
            AttributeTypeAndDistinguishedValue attrCN = X509Subject.CommonName;
            AttributeTypeAndDistinguishedValue attrORG = X509Subject.OrganizationName;
            AttributeTypeAndDistinguishedValue attrC = X509Subject.CountryName;
            if (l_EmailAd.Length > 0) {
              X509Subject.Email.DistinguishedValue = new AsnIA5String(l_EmailAd);
            }
            attrCN.DistinguishedValue = new AsnUtf8String(l_Account);
            attrORG.DistinguishedValue = new AsnUtf8String("AlleLio GmbH - Private Zertifikate (www.allelio.example)");
            attrC.DistinguishedValue = new AsnGeneralString("DE");			
            // The same name is used as subject and issuer, so the certificate is self-issued.
            subjectCert.SubjectName = X509Subject;
            subjectCert.IssuerName = X509Subject;
			
			// Set Public Key
			AsnInteger modulus  = new AsnInteger(0);
			AsnInteger exponent = new AsnInteger(0);
			((VirtualTLVNode)modulus).Value = rsaPublicKey.Modulus.ToByteArray();
			((VirtualTLVNode)exponent).Value = rsaPublicKey.Exponent.ToByteArray();

			// The public key is a DER SEQUENCE of modulus and exponent. The leading zero byte is
			// the BIT STRING unused-bits count, so the field holds whole bytes.
			AsnSequence seq = new AsnSequence(new TLVNode[] {modulus, exponent});
			byte[] pub = new byte[seq.Binary.Length+1];
			pub[0] = 0;
			seq.Binary.CopyTo(pub, 1);
			((TLVNode)subjectCert.SubjectPublicKeyInfo.ChildNodes[1]).Value = pub;

			// Extensions
			SubjectKeyIdentifierExtension skie = new SubjectKeyIdentifierExtension();
			// The key identifier is derived from the same prefixed bytes stored in the public key
			// field.
			skie.SetPublicKey(pub);
			BasicConstraintsExtension bce = new BasicConstraintsExtension(false);
			Extensions exts = new Extensions(new TLVNode[] {bce, skie});
			subjectCert.Extensions = exts;

			// Sign the certificate
			RsaEngine CipherEngx = new RsaEngine();
			CipherEngx.Init(true, rsaPrivateKey);

			// seq3 is a PKCS#1 DigestInfo: an algorithm identifier plus an octet string that
			// starts empty and receives the hash below.
			AsnSequence seq2 = new AsnSequence(new TLVNode[] {new AsnObjectIdentifier("1.3.14.3.2.26"), new AsnNull()});
			AsnSequence seq3 = new AsnSequence(new TLVNode[] {seq2, new AsnOctetString(new byte[0])});

			// compute hash and sign
			byte[] hashValue = XiVerifier.ComputeHash(subjectCert.UnsignedCertificate.Binary, seq3);

			// set hash child node and recompute binary
			((VirtualTLVNode)((TLVNode)seq3.ChildNodes[1])).Value = hashValue;				

			// add padding
			int inBlockSize = CipherEngx.GetInputBlockSize();

			// The DigestInfo is padded to the RSA input block size and encrypted with the private
			// key in a single block; the output is the raw signature.
			Pkcs1Padding pad = new Pkcs1Padding(seq3.Binary, inBlockSize);
			pad.Value = seq3.Binary;
			byte[] paddedHashValue = CipherEngx.ProcessBlock(pad.PaddedValue, 0, inBlockSize);

			// add signature
			byte[] paddedHashValuePrefixed = new byte[paddedHashValue.Length+1];
			// The zero prefix again marks no unused bits, this time in the signature BIT STRING.
			paddedHashValuePrefixed[0] = 0; 
			paddedHashValue.CopyTo(paddedHashValuePrefixed, 1);
			subjectCert.CertificateSignature = new AsnBitString(paddedHashValuePrefixed);

			// to verify that the certificate was properly signed we
			// decrypt hash and compare it to our own
			byte[] decryptedVerifyValue = RsaProvider.Decrypt(subjectCert.CertificateSignature.Value, subjectCert.SubjectPublicKeyInfo);
			TLVNode decryptedOldValue = TLVNode.Create(decryptedVerifyValue);
						
			byte[] verifyHash;
			XiVerifier.VerifyHash(subjectCert.UnsignedCertificate.Binary, decryptedOldValue, out verifyHash);

			certificate = subjectCert;

			// The out parameter is set before the store is built, and GeneratePKCS12 checks the
			// signature again.
			return GeneratePKCS12(subjectCert, RsaKeyPair);
		}

		/// <summary>
		/// Creates a Pkcs12Store from a certificate and a RSA KeyPair
		/// such that the certificate is ready to be used e.g. with the Tix DLL.
		/// </summary>
		/// <param name="l_TemplateCertificate">The certificate for which to create the Pkcs12Store</param>
		/// <param name="keyPair">The KeyPair for that certificate</param>
		/// <returns>A Pkcs12Store</returns>
		public Pkcs12Store
		  GeneratePKCS12( Cryptography.Certificate l_TemplateCertificate, AsymmetricCipherKeyPair keyPair)
		{
			// BouncyCastle re-parses the DER bytes. Verify throws if the signature does not match
			// the certificate's own public key, so no store is built for a badly signed
			// certificate.
			X509CertificateParser cryptoCertParser = new X509CertificateParser();
			Org.BouncyCastle.X509.X509Certificate cryptoCert = cryptoCertParser.ReadCertificate(( (VirtualTLVNode) l_TemplateCertificate).Binary);

			// verify that cert was properly signed
			AsymmetricKeyParameter publicKeyP = cryptoCert.GetPublicKey();
			cryptoCert.Verify(publicKeyP);

			X509CertificateEntry entry = new X509CertificateEntry(cryptoCert);				
			AsymmetricKeyEntry paramEntry = new AsymmetricKeyEntry(keyPair.Private);
			Pkcs12Store runStore = new Pkcs12StoreBuilder().Build();
			// The private key is stored under an empty alias with a chain of one certificate.
			runStore.SetKeyEntry("", paramEntry, new X509CertificateEntry[]{ entry});
			return runStore;
		}

		public void SavePKCS12(string l_Filename, string l_Password, Pkcs12Store l_Store)
		{
			// FileMode.Create replaces any existing file, and the store is written protected by
			// the given password.
			FileStream sO = new FileStream(l_Filename, FileMode.Create, FileAccess.Write);
			l_Store.Save(sO, l_Password.ToCharArray(), new SecureRandom());
			sO.Close();
		}

		#endregion

	}

  /// <summary>
  /// The request is signed with the account certificate during construction. In C#, an exception
  /// thrown inside the first catch is not caught by the second one, so a rethrow or a failed retry
  /// propagates unchanged. Any other error from the first Sign becomes a SignatureException that
  /// keeps only its message.
  /// </summary>
  public class SignedRequestNetworkDataPackageAsnXml : NetworkDataPackageAsnXml
  {
    public SignedRequestNetworkDataPackageAsnXml( object l_userdata, LoginData l_login, byte[] pkcs12, bool useMachineStore ) : base(l_userdata, l_login.AccountID)
    {
      try
	{
            this.SignedData.Sign( l_login.AccountCertificate, "1.3.14.3.2.26" );
	}
      catch ( CertificateNotInStoreException e )
	{
	  // do not give up yet
	  if ( pkcs12 != null )
	    {
	      AccountClient.InstallP12( pkcs12, useMachineStore );
	      this.SignedData.Sign( l_login.AccountCertificate, "1.3.14.3.2.26" );
	    }
	  else
	    {
	      throw e ;
	    }
	}
      catch ( Exception e)
	{
	  throw new AlleLio.Tix.Exceptions.SignatureException(e.Message);
	}
    }
  }

  public class ValidatedResponseNetworkDataPackageAsnXml : NetworkDataPackageAsnXml
  {
	
    /// <summary>
    /// The response is parsed and then checked against Global.TixServerCertificate. A failing check
    /// throws, so no unverified instance reaches the caller.
    /// </summary>
    public ValidatedResponseNetworkDataPackageAsnXml(byte[] networkdata, Type userDataType) : base(NetworkDataType.RESPONSE, networkdata, userDataType)
    {
      if ( ! SignedData.Verify( Global.TixServerCertificate ) )
	{
	  throw new AlleLio.Tix.Exceptions.SignatureException("Signatur konnte nicht geprüft werden.");
	}
    }

  }

  public class ValidatedResponseNetworkDataPackage : NetworkDataPackage
  {
	
    /// <summary>
    /// This is the same verification as the XML variant, for packages parsed without a user data
    /// type.
    /// </summary>
    public ValidatedResponseNetworkDataPackage(byte[] networkdata) : base(NetworkDataType.RESPONSE, networkdata)
    {
      if ( ! SignedData.Verify( Global.TixServerCertificate ) )
	{
	  throw new AlleLio.Tix.Exceptions.SignatureException("Signatur konnte nicht geprüft werden.");
	}
    }
  }

  /// <summary>
  /// Holds the state of one session; the class is marked serializable, so its fields, including the
  /// private ones, make up its serialized form.
  /// </summary>
  [Serializable]
  public class SessionState
  {
    public Guid SessionID;
    public double i_LocalTixBalance = 0 ;
    /// <summary>
    /// Holds the local-time ticks of the last LocalTixBalance assignment, or 0 if none has
    /// happened. Writing i_LocalTixBalance directly leaves this value unchanged.
    /// </summary>
    private long i_LocalTixBalanceUpdateTime = 0 ;
    private double EncryptedOfflineTix = 0 ;
    public bool SessionOpen = false ;
    public bool Postpaid = false ;
    public bool ForceOnlineValidation = true ;
    
    public long LocalTixBalanceUpdateTime
      {
	get
	  {
	    return i_LocalTixBalanceUpdateTime;
	  }
      }
    public double LocalTixBalance
      {
	get
	  {
	    return i_LocalTixBalance;
	  }
	set
	  {
	    i_LocalTixBalance = value ;
	    // The timestamp is taken on every set, even when the value stays the same.
	    i_LocalTixBalanceUpdateTime = DateTime.Now.Ticks ;
	  }
      }
    /// <summary>
    /// The value is stored and returned unchanged.
    /// </summary>
    public double OfflineTix
    {
      get
      {
	return EncryptedOfflineTix ;
      }
      set
      {
	EncryptedOfflineTix = value ;
      }
    }
  }


}
