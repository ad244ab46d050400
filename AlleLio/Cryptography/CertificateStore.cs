using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Reflection;
using System.IO;
using System.DirectoryServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

using AlleLio.Base;
using AlleLio.Cryptography;
using AlleLio.Cryptography.X509;
using AlleLio.Tix;
using AlleLio.Tix.View;
using AlleLio.IO;


using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.X509;


namespace AlleLio.Cryptography
{
  /// <summary>
  /// Stellt einem Zertifikat-Speicher mit AlleLio- und Windows-Zertifikaten.
  /// </summary>
  public class CertificateStore
  {
    public struct CertificateAndKey
    {
      public byte[] Certificate;
      public byte[] PKCS12;
    }

    #region Fields
    private static Certificate s_MasterCertificate;
    private static SignedCertificateList s_RootCertificates;
    private static SignedCertificateList s_CaCertificates;
    private static Hashtable s_BundesnetzagenturCache;

    private static Dictionary<string, Certificate[]> s_MicrosoftRoots;
    private static Dictionary<string, Certificate[]> s_MicrosoftCas;

    private static DateTime s_LastRootUpdate;
    private static DateTime s_LastCaUpdate;
    private static DateTime s_LastMicrosoftCaUpdate;
    private static DateTime s_LastMicrosoftRootUpdate;

    private static string s_DefaultXiRootsPath;
    private static string s_DefaultXiCasPath;
    #endregion

    #region Constructors
    /// <summary>
    /// Initializes a new static instance of the <see cref="CertificateStore"/> class.
    /// </summary>
    static CertificateStore()
    {
      s_MasterCertificate = null;
      s_RootCertificates = null;
      s_CaCertificates = null;
      s_BundesnetzagenturCache = Hashtable.Synchronized(new Hashtable());

      s_MicrosoftRoots = new Dictionary<string, Certificate[]>();
      s_MicrosoftCas = new Dictionary<string, Certificate[]>();

      s_LastRootUpdate = DateTime.MinValue;
      s_LastCaUpdate = DateTime.MinValue;
      s_LastMicrosoftCaUpdate = DateTime.MinValue;
      s_LastMicrosoftRootUpdate = DateTime.MinValue;

      s_DefaultXiRootsPath = "http://www.allelio.example/certificates/xiroots.xic";
      s_DefaultXiCasPath = "http://www.allelio.example/certificates/xicas.xic";

      // The master certificate is the anchor for checking the signed root and CA lists; without it
      // the store cannot work, so a missing resource is reported as a damaged installation.
      try
      {
        byte[] content = null;
        Assembly assembly = Assembly.GetExecutingAssembly();
        using (Stream strm = assembly.GetManifestResourceStream("AlleLio.Certificates.allelio.cer"))
        {
          // A manifest resource stream has a known length, so the whole certificate is read into
          // one buffer of that size.
          content = new byte[strm.Length];
          strm.Read(content, 0, content.Length);
        }

        s_MasterCertificate = new Certificate(content);
      }
      catch(Exception e)
      {
        throw new Exception("Die Programmdateien der AlleLio Software wurde beschädigt. Installieren Sie das Produkt neu!", e);
      }
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Gets the X509Certificate2 object from the specified 
    /// X509 store.
    /// </summary>
    /// <param name="location">
    /// A <see cref="StoreLocation"/> value which describes the 
    /// locations in the registry that contain the certificate 
    /// store. 
    /// </param>
    /// <param name="storeName">
    /// A <see cref="StoreName"/> value which identifies one of 
    /// the available certificate stores. 
    /// </param>
    /// <param name="certificate">The certificate to search for in the 
    /// store location.</param>
    /// <param name="store">[OUTPUT]<br/>
    /// An <see cref="X509Store"/> instance which points on <paramref name="storeName"/> 
    /// in the <paramref name="location"/>.
    /// </param>
    /// <returns>
    /// An <see cref="X509Certificate2"/> instance which is the .NET representation of the 
    /// <paramref name="certificate"/> found in the specefied certificate store. If the 
    /// certificate is not found the returned value is <c>null</c>.
    /// </returns>
    public static X509Certificate2 GetX509Certificate(StoreLocation location, StoreName storeName, Certificate certificate, out X509Store store)
    {
      if(certificate == null)
      {
        throw new ArgumentNullException("certificate");
      }

      store = null;

      byte[] certBinary = certificate.Binary;
      
      // Base64 conversion of a byte array never yields null, so the store is opened whenever
      // Binary can be read.
      if(Convert.ToBase64String(certificate.Binary) != null)
        { 
        // Eigenen Store öffnen
        store = new X509Store(storeName, location);
        // The store is returned open through the out parameter, also when no match is found, so
        // the caller can add to it.
        // ReadWrite as well: Mono opens a store with MaxAllowed alone read-only.
        store.Open(OpenFlags.MaxAllowed | OpenFlags.ReadWrite);

        // Zertifikate im Store vergleichen
        foreach(System.Security.Cryptography.X509Certificates.X509Certificate cert in store.Certificates)
        {
          X509Certificate2 cert2 = (X509Certificate2)cert;
          try
          {
            // Certificates are matched by their exact DER encoding, not by name or serial.
            if(XiBinary.IsEqual(certBinary, cert2.GetRawCertData()))
            {
              return cert2;
            }
          }
          catch(Exception e)
          {
            string str = e.Message;
          }
        }
        }

      return null;
    }

    /// <summary>
    /// Determines whether the specified <paramref name="certificate"/> is a trusted root.
    /// </summary>
    /// <param name="certificate"><see cref="Certificate"/> instance which is to check for 
    /// a trusted root.</param>
    /// <param name="onlyAllelioStore">[INPUT]<br/>
    /// <c>false</c> if both trusted roots from the AlleLio store and the Microsoft store 
    /// should be checked; <c>true</c> if only trusted roots in the AlleLio store should 
    /// be queried.</param>
    /// <returns>
    /// <c>true</c> if the specified certificate is a trusted root; otherwise, <c>false</c>.
    /// </returns>
    /// <remarks>
    /// At the current stage all root certificates in the AlleLio store are also part 
    /// of the Microsoft certificate store.
    /// </remarks>
    public static bool IsTrustedRoot(Certificate certificate, bool onlyAllelioStore)
    {
      // Loads the root list, as GetTrustedRoot does, when this is the first store call.
      UpdateRootsOnline();
      if(onlyAllelioStore)
      {
        return s_RootCertificates.Contains(certificate);
      }

      if(s_RootCertificates.Contains(certificate))
      {
        return true;
      }

      return IsMicrosoftTrustedRoot(certificate);
    }

    /// <summary>
    /// Determines whether the specified <paramref name="certificate"/> is a trusted root in 
    /// the Mircrosoft certificate.
    /// </summary>
    /// <param name="certificate"><see cref="Certificate"/> instance which is to check for 
    /// a trusted root in Microsoft certificate store.</param>
    /// <returns>
    /// <c>true</c> if the specified certificate is a trusted root; otherwise, <c>false</c>.
    /// </returns>
    /// <remarks>
    /// At the current stage all root certificates in the AlleLio store are also part 
    /// of the Microsoft certificate store.
    /// </remarks>
    public static bool IsMicrosoftTrustedRoot(Certificate certificate)
    {
      if(certificate == null)
      {
        return false;
      }

      string dirName = certificate.DirectoryName;
      if(!s_MicrosoftRoots.ContainsKey(dirName))
      {
        return false;
      }

      foreach(Certificate item in s_MicrosoftRoots[dirName])
      {
        if(item.Equals(certificate))
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Gets the trusted root <see cref="Certificate"/> which matches <paramref name="issuerName"/> and 
    /// <paramref name="serial"/>. 
    /// </summary>
    /// <param name="issuerName">a <see cref="TLVNode"/> which identifies the issuer of the certificate.</param>
    /// <param name="serial">A <see cref="AsnInteger"/> which identifies the message version.</param>
    /// <returns>
    /// The <see cref="Certificate"/> instance identified by <paramref name="issuerName"/> 
    /// and <paramref name="serial"/> - if such a trusted root certificate exists. 
    /// Otherwise <c>null</c>.
    /// </returns>
    public static Certificate GetTrustedRoot(TLVNode issuerName, TLVNode serial)
    {
      if(s_RootCertificates != null)
      {
        return s_RootCertificates.Get(issuerName, serial);
      }

      return null;
    }

    public static Certificate GetTrustedCa(X509Name name)
    {
      UpdateCasOnline();
      return s_CaCertificates.Get(name);
    }

    public static Certificate GetTrustedRoot(X509Name name)
    {
      UpdateRootsOnline();
      return s_RootCertificates.Get(name);
    }

    public static void ImportInStore(StoreLocation location, StoreName storeName, Certificate certificate)
    {
      X509Store store = null;
      X509Certificate2 netCert = GetX509Certificate(location, storeName, certificate, out store);
      if(netCert == null)
      {
        netCert = new X509Certificate2(certificate.Binary);
        store.Add(netCert);
      }

      // Resetting the timestamp forces the next Microsoft CA refresh to reread the store.
      s_LastMicrosoftCaUpdate = DateTime.MinValue;
    }

    public static void ImportInStore(StoreLocation location, StoreName storeName, string fileName, string password, X509KeyStorageFlags storage)
    {
      X509Store cstore = null;
      X509Store pstore = null;
      X509Certificate2 importCert = null;
      // The certificate always goes to CurrentUser\My, whatever location and store name the caller
      // passes.
      StoreName defaultStore = StoreName.My;
      StoreLocation defaultStoreLocation = StoreLocation.CurrentUser;

      try
      {
        // Zertifikat temporär importieren
        pstore = new X509Store();
        X509Certificate2Collection collection = pstore.Certificates;
        // The PKCS#12 file is loaded into a collection that is not saved; only certificates with a
        // private key are then added to the target store.
        collection.Import(fileName, password, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);

        // Ziel-Store öffnen
        X509Certificate2Enumerator e = collection.GetEnumerator();
        while(e.MoveNext())
        {
          // Privaten Schlüssel im Zielstore importieren
          importCert = e.Current;
          if(importCert.HasPrivateKey)
          {
            cstore = new X509Store(defaultStore, defaultStoreLocation);
            cstore.Open(OpenFlags.MaxAllowed | OpenFlags.ReadWrite);
            cstore.Add(importCert);
          }
        }

        // bei LocalMachine die Zugriffsrechte auf den privaten Schlüssel setzen
        if(defaultStoreLocation == StoreLocation.LocalMachine)
        {
          try
          {
            int index = cstore.Certificates.IndexOf(importCert);
            importCert = cstore.Certificates[index];
            AddAccessToCertificate(importCert);
          }
          catch(Exception ex)
          {
            EventLogger.WriteWarning("Fehler beim Setzen der Rechte für den privaten Schlüssel.", ex);
          }
        }
      }
      finally
      {
        if(pstore != null)
        {
          pstore.Close();
        }
        if(cstore != null)
        {
          cstore.Close();
        }
      }

      s_LastMicrosoftCaUpdate = DateTime.MinValue;
    }
    private static void AddAccessToCertificate(X509Certificate2 cert)
    {
      AddAccessToCertificate(cert, Environment.UserDomainName + @"\" + Environment.UserName);
    }

    private static void AddAccessToCertificate(X509Certificate2 cert, string user)
    {
      RSACryptoServiceProvider rsa = cert.PrivateKey as RSACryptoServiceProvider;
      if(rsa != null)
      {
        // Locates the key container file among machine keys, then the user's RSA folders, and
        // grants the user full control on it.
        FileInfo keyFile = new FileInfo(FindKeyLocation(rsa.CspKeyContainerInfo.UniqueKeyContainerName) + @"\" + rsa.CspKeyContainerInfo.UniqueKeyContainerName);
        System.Security.AccessControl.FileSecurity fs = keyFile.GetAccessControl();
        System.Security.Principal.NTAccount acct = new System.Security.Principal.NTAccount(user);
        fs.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(acct, System.Security.AccessControl.FileSystemRights.FullControl, System.Security.AccessControl.AccessControlType.Allow));
        keyFile.SetAccessControl(fs);
      }
    }

    private static string FindKeyLocation(string keyFileName)
    {
      string commonAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Microsoft\Crypto\RSA\MachineKeys";
      string[] keyPath = Directory.GetFiles(commonAppDataPath, keyFileName);
      if(keyPath.Length > 0)
      {
        return commonAppDataPath;
      }

      string[] dirsInUserProfile = Directory.GetDirectories(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Microsoft\Crypto\RSA\");
      if(dirsInUserProfile.Length > 0)
      {
        foreach(string path in dirsInUserProfile)
        {
          keyPath = Directory.GetFiles(path, keyFileName);
          if(keyPath.Length > 0)
          {
            return path;
          }
        }
      }

      // Returned when no key file is found; the caller then builds a path that does not exist.
      return "Private key exists but is not accessible";
    }

    /// <summary>
    /// Removes the specified certificate from the store.
    /// </summary>
    /// <param name="location">The location.</param>
    /// <param name="storeName">Name of the store.</param>
    /// <param name="name">The name.</param>
    public static void RemoveFromStore(StoreLocation location, StoreName storeName, X509Name name)
    {
      if(name != null && name.Valid)
        {
      X509Store store = new X509Store(storeName, location);
          store.Open(OpenFlags.MaxAllowed | OpenFlags.ReadWrite);
          // A copy: on Mono store.Certificates is the live list that Remove changes.
          X509Certificate2Enumerator e = new X509Certificate2Collection(store.Certificates).GetEnumerator();
          while(e.MoveNext())
          {
            X509Certificate2 certificate = e.Current;
            try
            {
              Certificate cert = new Certificate(certificate.Export(X509ContentType.Cert));
              // All certificates whose subject equals the name are removed, whichever issuer or
              // serial they have.
              if(cert.SubjectName.Equals(name))
              {
                store.Remove(certificate);
              }
            }
            catch(Exception ex)
            {
              string str = ex.Message;
            }
          }
        }
    }

    /// <summary>
    /// Installation of the known root certificates; currently no action is performed.
    /// </summary>
    /// <returns>
    /// Always <c>true</c>.
    /// </returns>
    public static bool InstallRootCertificates()
    {
      return true;
    }

    /// <summary>
    /// Installss the certificate in Windows certificate store.
    /// </summary>
    /// <param name="certificate">The certificate.</param>
    /// <param name="storeName">Name of the store.</param>
    /// <returns>
    /// <c>true</c> if installation success; otherwise <c>false</c>
    /// </returns>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="certificate"/> was <c>null</c>
    /// </exception>
    /// <remarks>
    /// This call maybe not allowed under Windows NT, Windows 2000, Windows XP, Windows 2003
    /// due to a restrictive UAC (User Account Control) policy which denies writes in the 
    /// local machine store.
    /// </remarks>
    private static bool InstallCertificate(Certificate certificate, StoreName storeName)
    {
      if(certificate == null)
      {
        throw new ArgumentNullException("certificate");
      }

      try
      {
        Certificate installedCertificate;

        // Prüfen, ob das Zertifikat installiert ist
        if(storeName == StoreName.Root)
        {
          // Looks up an installed certificate with the same subject to decide whether it must be
          // replaced.
          installedCertificate = CertificateStore.GetRootCertificate(certificate.SubjectName);
        }
        else
        {
          installedCertificate = CertificateStore.GetCertificate(certificate.SubjectName);
        }

        // Falls exitierendes Zertifikat von gleichem Herausgeber aber andere Nr
        if(installedCertificate != null && certificate.Equals(installedCertificate) == false)
        {
          // Remove it
          CertificateStore.RemoveFromStore(StoreLocation.CurrentUser, storeName, certificate.SubjectName);
          CertificateStore.RemoveFromStore(StoreLocation.LocalMachine, storeName, certificate.SubjectName);
          installedCertificate = null;
        }

        // In Root-Verzeichnis speichern
        if(installedCertificate == null)
        {
          try
          {
            // LocalMachine is tried first; a failure here is only logged, since it needs
            // administrator rights.
            ImportInStore(StoreLocation.LocalMachine, storeName, certificate);
          }
          catch
          {
            EventLogger.WriteWarning("Installation des Zertifikates '" + certificate.ToString() + "' in den Zertifikatsspeicher LOCAL_MACHINE_STORE ist fehlgeschlagen. Möglicherweise fehlen die Administratorrechte.");
          }

          // Prüfen, ob installiert
          installedCertificate = null;
          if(storeName == StoreName.Root)
          {
            installedCertificate = CertificateStore.GetRootCertificate(certificate.SubjectName);
          }
          else
          {
            installedCertificate = CertificateStore.GetCertificate(certificate.SubjectName);

          }
          // If the certificate still cannot be found after the machine attempt, it goes into the
          // CurrentUser store.
          if(installedCertificate == null)
          {
            // Eintragen in CURRENT_USER
            ImportInStore(StoreLocation.CurrentUser, storeName, certificate);
          }
        }
      }
      catch(Exception e)
      {
        EventLogger.WriteError("Bei der Installation des vertrauenswürdigen Zertifikates '" + certificate.ToString() + "' ist ein Fehler aufgetreten", e);
        return false;
      }

      return true;
    }

    /// <summary>
    /// Gets the certificate with the specified issuer name and serial number.
    /// </summary>
    /// <param name="issuerName">A <see cref="TLVNode"/> which identifies the certificate issuer.</param>
    /// <param name="serialNumber">A <see cref="AsnInteger"/> which identifies the message version.</param>
    /// <returns>An <see cref="Certificate"/> object which represents the certificate with specified issuer name and serial number.</returns>
    public static Certificate GetCertificate(TLVNode issuerName, TLVNode serialNumber)
    {
      if(issuerName == null || serialNumber == null)
      {
        return null;
      }

      // Lookup order: trusted root list, then the Microsoft roots, then the Microsoft CAs; the
      // first match wins.
      AsnInteger serial = new AsnInteger(serialNumber.Value);

      Certificate cert = CertificateStore.GetTrustedRoot(issuerName, serialNumber);
      if(cert != null)
      {
        return cert;
      }

      UpdateMicrosoftRoots();
      foreach(Certificate[] certList in s_MicrosoftRoots.Values)
      {
        cert = GetCertificate(certList, issuerName, serial);
        if(cert != null)
        {
          return cert;
        }
      }

      UpdateMicrosoftCas();
      foreach(Certificate[] certList in s_MicrosoftCas.Values)
      {
        cert = GetCertificate(certList, issuerName, serial);
        if(cert != null)
        {
          return cert;
        }
      }
      return null;
    }

    /// <summary>
    /// Gets the certificate with the specified name.
    /// </summary>
    /// <param name="name">A <see cref="X509Name"/> which identifies the certificate.</param>
    /// <returns>An <see cref="Certificate"/> object which represents the certificate with specified name.</returns>
    public static Certificate GetCertificate(X509Name name)
    {
      if(name == null)
      {
        return null;
      }

      // Same order for names, with the trusted CA list checked after the roots. Both calls may
      // trigger a daily online update.
      Certificate cert = CertificateStore.GetTrustedRoot(name);
      if(cert != null)
      {
        return cert;
      }

      cert = CertificateStore.GetTrustedCa(name);
      if(cert != null)
      {
        return cert;
      }

      string dirName = name.DirectoryName;
      UpdateMicrosoftRoots();
      if(s_MicrosoftRoots.ContainsKey(dirName))
      {
        cert = GetCertificate(s_MicrosoftRoots[dirName], name);
      }
      if(cert != null)
      {
        return cert;
      }

      UpdateMicrosoftCas();
      if(s_MicrosoftCas.ContainsKey(dirName))
      {
        cert = GetCertificate(s_MicrosoftCas[dirName], name);
      }
      return cert;
    }

    /// <summary>
    /// Gets all known certificates with the specified name.
    /// </summary>
    /// <param name="name">A <see cref="X509Name"/> which identifies the certificates.</param>
    /// <param name="onlyAlleLio">[INPUT]<br/><c>true</c> if the the result should contain certificates from AlleLio certificate store only. 
    /// <c>false</c> if both AlleLio and Microsoft certificate stores should be searched.</param>
    /// <returns>A collection of <see cref="Certificate"/> objects which represent the certificates with specified name.</returns>
    public static Certificate[] GetCertificates(X509Name name, bool onlyAlleLio)
    {
      ArrayList allCerts = new ArrayList();

      Certificate trustedRoot = CertificateStore.GetTrustedRoot(name);
      if(trustedRoot != null)
      {
        allCerts.Add(trustedRoot);
      }

      Certificate trustedCA = CertificateStore.GetTrustedCa(name);
      if(trustedCA != null)
      {
        allCerts.Add(trustedCA);
      }

      if(onlyAlleLio == false)
      {
        UpdateMicrosoftCas();
        UpdateMicrosoftRoots();
        string dirName = name.DirectoryName;
        if(s_MicrosoftCas.ContainsKey(dirName))
        {
          allCerts.AddRange(s_MicrosoftCas[dirName]);
        }

        if(s_MicrosoftRoots.ContainsKey(dirName))
        {
          allCerts.AddRange(s_MicrosoftRoots[dirName]);
        }
      }

      // Keeps only certificates whose subject equals the name and drops duplicates by hash-table
      // key equality, preserving the first-seen order.
      allCerts = RemoveDuplicates(allCerts, name);

      return allCerts.ToArray(typeof(Certificate)) as Certificate[];
    }

    /// <summary>
    /// Gets all known certificates with the specified name.
    /// </summary>
    /// <param name="name">A <see cref="X509Name"/> which identifies the certificates.</param>
    /// <returns>A collection of <see cref="Certificate"/> objects which represent the certificates with specified name.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="name"/> was <see langword="null"/>.</exception>
    public static Certificate[] GetCertificates(X509Name name)
    {
      return GetCertificates(name, false);
    }

    private static ArrayList RemoveDuplicates(ArrayList certs, X509Name name)
    {
      ArrayList retVal = new ArrayList();
      Hashtable found = new Hashtable();

      foreach(Certificate cert in certs)
      {
        if(name == null || cert.SubjectName.Equals(name))
        {
          if(found.ContainsKey(cert) == false)
          {
            found.Add(cert, null);
            retVal.Add(cert);
          }
        }
      }

      return retVal;
    }


    /// <summary>
    /// Gets the root certificate with the specified name.
    /// </summary>
    /// <param name="name">A <see cref="X509Name"/> which identifies the root certificate.</param>
    /// <returns>A <see cref="Certificate"/> object which represents the certificate with specified name.</returns>
    public static Certificate GetRootCertificate(X509Name name)
    {
      Certificate cert = null;

      // A Microsoft root of the same name, if present, replaces the trusted-list result; when the
      // name has no Microsoft entry the trusted-list result stands.
      cert = CertificateStore.GetTrustedRoot(name);

      string dirName = name.DirectoryName;
      UpdateMicrosoftRoots();
      if(s_MicrosoftRoots.ContainsKey(dirName))
      {
        cert = GetCertificate(s_MicrosoftRoots[dirName], name);
      }

      return cert;
    }

    /// <summary>
    /// Gets a certificate by its subject name.
    /// </summary>
    /// <param name="certificates">a <see cref="Certificate"/> collection.</param>
    /// <param name="name">A <see cref="TLVNode"/> which identifies the issuer of the certificate.</param>
    /// <returns>An <see cref="Certificate"/> object which represents the certificate with specified issuer name.</returns>
    public static Certificate GetCertificate(Certificate[] certificates, TLVNode name)
    {
      if(certificates != null)
      {
        foreach(Certificate cert in certificates)
        {
          if(cert.SubjectName.Equals(name))
          {
            return cert;
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Gets a certificate by its serial number.
    /// </summary>
    /// <param name="certificates">a <see cref="Certificate"/> collection.</param>
    /// <param name="issuer">A <see cref="TLVNode"/> which identifies the issuer of the certificate.</param>
    /// <param name="serial">A <see cref="AsnInteger"/> which identifies the message version.</param>
    /// <returns>An <see cref="Certificate"/> object which represents the certificate with specified issuer name and serial number.</returns>
    public static Certificate GetCertificate(Certificate[] certificates, TLVNode issuer, AsnInteger serial)
    {
      if(certificates != null)
      {
        foreach(Certificate cert in certificates)
        {
          if(cert.SerialNumber.Equals(serial) && cert.IssuerName.Equals(issuer))
          {
            return cert;
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Gets the certificate by issuer and serial number
    /// </summary>
    /// <param name="issuerAndSerial">The <see cref="TLVNode"/> containing issuer and serial number.</param>
    /// <param name="certificates">The certificates where to search the certificate.</param>
    /// <returns>
    /// The <see cref="Certificate"/> found - if existent - <c>null</c> otherwise.
    /// </returns>
    public static Certificate GetCertificateByIssuer(TLVNode issuerAndSerial, Certificate[] certificates)
    {
      TLVNode issuer = null;
      AsnInteger serial = null;

      if(issuerAndSerial is AsnContext)
      {
        AsnContext ctx = issuerAndSerial as AsnContext;

        // Expects [0] { SEQUENCE { issuer, serial } }; a name wrapped in two single-child levels
        // is unwrapped to the inner node.
        if(ctx.ContextNumber == 0 && ctx.ChildCount == 1 && ctx.ChildNodes[0].ChildCount == 2)
        {
          issuer = ctx.ChildNodes[0].ChildNodes[0];
          if(issuer.ChildCount == 1 && issuer.ChildNodes[0].ChildCount == 1)
          {
            issuer = issuer.ChildNodes[0].ChildNodes[0];
          }
          serial = ctx.ChildNodes[0].ChildNodes[1] as AsnInteger;
        }
      }

      if(issuer != null && serial != null)
      {
        Certificate cert = GetCertificate(certificates, issuer, serial);
        if(cert == null)
        {
          cert = CertificateStore.GetCertificate(issuer, serial);
        }
        return cert;
      }
      return null;
    }

    /// <summary>
    /// Gets the certificate with the specified name.
    /// </summary>
    /// <param name="name">
    /// A <see cref="TLVNode"/> which identifies the certificate issuer or a <see cref="TLVNode"/> that contains 
    /// components to construct a <see cref="X509Name"/>.</param>
    /// <param name="certificates">The certificates where to search the certificate.</param>
    /// <returns>
    /// An <see cref="Certificate"/> object which represents the certificate with specified name - 
    /// if existent - otherwise <c>null</c>.
    /// </returns>
    public static Certificate GetCertificateByName(TLVNode name, Certificate[] certificates)
    {
      X509Name x5name = null;
      try
      {
        x5name = new X509Name(name);
      }
      catch
      {
      }
      // If the node is not a name itself, the name is taken from its first grandchild.
      if(x5name == null)
      {
        x5name = new X509Name(name.ChildNodes[0].ChildNodes[0]);
      }

      Certificate cert = GetCertificate(certificates, x5name);
      if(cert == null)
      {
        cert = GetCertificate(x5name);
      }
      return cert;
    }

    /// <summary>
    /// Gets the issuer of the specified certificate.
    /// </summary>
    /// <param name="certificate"><see cref="Certificate"/> to get the issuer for.</param>
    /// <returns><see cref="Certificate"/> instances which represents the certificate issuers.</returns>
    public static Certificate[] GetIssuers(Certificate certificate)
    {
      return GetIssuers(certificate, false);
    }

    /// <summary>
    /// Gets the issuer of the specified certificate.
    /// </summary>
    /// <param name="certificate"><see cref="Certificate"/> to get the issuer for.</param>
    /// <param name="disableOnlineCheck">[INPUT]<br/>
    /// <c>true</c> if method does no check for new remote 
    /// root certificates and CA certificates. if <c>false</c> 
    /// an update is performed.
    /// </param>
    /// <returns><see cref="Certificate"/> instances which represents the certificate issuers.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="certificate"/> was <c>null</c>.</exception>
    public static Certificate[] GetIssuers(Certificate certificate, bool disableOnlineCheck)
    {
      if(certificate == null)
      {
        throw new ArgumentNullException("certificate");
      }

      // Offline mode searches only the known certificates and never asks the Bundesnetzagentur
      // directory.
      if(disableOnlineCheck)
      {
        return CertificateStore.GetCertificates(certificate.IssuerName);
      }

      return CertificateStore.GetIssuersOnline(certificate);
    }

    /// <summary>
    /// Gets the issuer of the specified certificate and updates local root cert list and ca list.
    /// </summary>
    /// <param name="certificate"><see cref="Certificate"/> to get the issuer for.</param>
    /// <returns><see cref="Certificate"/> instance which represents the certificate issuer certificate.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="certificate"/> was <c>null</c>.</exception>
    public static Certificate[] GetIssuersOnline(Certificate certificate)
    {
      if(certificate == null)
      {
        throw new ArgumentNullException("certificate");
      }

      UpdateRootsOnline();
      UpdateCasOnline();

      Certificate[] certs = GetIssuers(certificate, true);
      if(certs.Length > 0)
      {
        return certs;
      }

      // The directory is queried only when the updated local lists hold no issuer.
      return GetIssuerFromBundesnetzagentur(certificate);
    }

    private static void UpdateMicrosoftCas()
    {
      // The store is reread once a day, or on the next call after ImportInStore reset the timestamp.
      if((DateTime.Now - s_LastMicrosoftCaUpdate).TotalDays > 1)
      {
        X509Store store = new X509Store(StoreName.CertificateAuthority);
        store.Open(OpenFlags.ReadOnly);
        s_MicrosoftCas.Clear();
        foreach(X509Certificate2 cert in store.Certificates)
        {
          AddToMicrosoftCaList(new Certificate(cert.RawData));
        }
        store.Close();
        s_LastMicrosoftCaUpdate = DateTime.Now;
      }
    }
    private static void UpdateMicrosoftRoots()
    {
      // Same schedule as the CA store.
      if((DateTime.Now - s_LastMicrosoftRootUpdate).TotalDays > 1)
      {
        X509Store store = new X509Store(StoreName.Root);
        store.Open(OpenFlags.ReadOnly);
        s_MicrosoftRoots.Clear();
        foreach(X509Certificate2 cert in store.Certificates)
        {
          AddToMicrosoftRootList(new Certificate(cert.RawData));
        }
        store.Close();
        s_LastMicrosoftRootUpdate = DateTime.Now;
      }
    }

    /// <summary>
    /// Adds to the per-name bucket, replacing the array with a deduplicated copy; a new name gets a
    /// one-element array.
    /// </summary>
    private static void AddToMicrosoftCaList(Certificate certificate)
    {
      if(certificate == null)
      {
        return;
      }

      string dirName = certificate.DirectoryName;
      if(s_MicrosoftCas.ContainsKey(dirName))
      {
        ArrayList allCerts = new ArrayList(s_MicrosoftCas[dirName]);
        allCerts.Add(certificate);
        allCerts = RemoveDuplicates(allCerts, null);
        s_MicrosoftCas[dirName] = allCerts.ToArray(typeof(Certificate)) as Certificate[];
        return;
      }

      s_MicrosoftCas.Add(dirName, new Certificate[] { certificate });
    }

    private static void AddToMicrosoftRootList(Certificate certificate)
    {
      if(certificate == null)
      {
        return;
      }

      string dirName = certificate.DirectoryName;
      if(s_MicrosoftRoots.ContainsKey(dirName))
      {
        ArrayList allCerts = new ArrayList(s_MicrosoftRoots[dirName]);
        allCerts.Add(certificate);
        allCerts = RemoveDuplicates(allCerts, null);
        s_MicrosoftRoots[dirName] = allCerts.ToArray(typeof(Certificate)) as Certificate[];
        return;
      }

      s_MicrosoftRoots.Add(dirName, new Certificate[] { certificate });
    }

    private static void UpdateCasOnline()
    {
      // The list is fetched online at most once a day. A failed download still goes on to load the
      // local file, which may be an older copy.
      if((DateTime.Now - s_LastCaUpdate).TotalDays > 1)
      {
        try
        {
          byte[] content = AlleLio.IO.File.GetContent(s_DefaultXiCasPath, 5000);
          AlleLio.IO.File.WriteContent(CaCertificatesPath, content);
          EventLogger.WriteInfo("Ausstellerzertifikate wurden erfolgreich heruntergeladen. Dateilänge in Bytes: " + content.Length.ToString());
        }
        catch(Exception ex)
        {
          EventLogger.WriteWarning("Online CA certificate update failed.", ex);
        }

        // The backup is written only after the list has passed the signature check, so the .bak
        // file always holds a list that loaded successfully.
        if(LoadCasFile())
        {
          try
          {
            CreateCasBackup();
            s_LastCaUpdate = DateTime.Now;
          }
          catch(Exception ex)
          {
            EventLogger.WriteWarning("Could not backup ca cretificates list", ex);
          }
        }
        else
        {
          RestoreCasBackup();
          // After a failed load the timestamp is set 23 hours back, so the next online attempt
          // happens after about one hour instead of one day.
          s_LastCaUpdate = DateTime.Now - new TimeSpan(23, 0, 0);
        }
      }
    }

    private static void UpdateRootsOnline()
    {
      // Same daily schedule and fallback as the CA list.
      if((DateTime.Now - s_LastRootUpdate).TotalDays > 1)
      {
        try
        {
          byte[] content = AlleLio.IO.File.GetContent(s_DefaultXiRootsPath, 5000);
          AlleLio.IO.File.WriteContent(RootCertificatesPath, content);
          EventLogger.WriteInfo("Vertrauenswürdige Wurzelzertifikate wurden erfolgreich heruntergeladen. Dateilänge in Bytes: " + content.Length.ToString());
        }
        catch(Exception ex)
        {
          EventLogger.WriteWarning("Online Root certificate update failed.", ex);
        }

        if(LoadRootsFile())
        {
          try
          {
            CreateRootBackup();
            s_LastRootUpdate = DateTime.Now;
          }
          catch(Exception ex)
          {
            EventLogger.WriteWarning("Could not backup root cretificates list", ex);
          }
        }
        else
        {
          RestoreRootBackup();
          // Retry after about one hour, as for the CA list.
          s_LastRootUpdate = DateTime.Now - new TimeSpan(23, 0, 0);
        }
      }
    }

    private static bool LoadRootsFile()
    {
      try
      {
        string path = RootCertificatesPath;
        if(System.IO.File.Exists(path))
        {
          s_RootCertificates = new SignedCertificateList(path);

          // Vertrauenswürdigkeit prüfen
          if(XiVerifier.VerifySigned(s_RootCertificates, s_MasterCertificate).Trustable == false)
          {
            EventLogger.WriteError("Die Liste der vertrauenswürdigen Rootzertifikate kann nicht verwendet werden. Die Datei ist manipuliert worden. Installieren Sie das Produkt neu.");
            UseEmbeddedRoots();
            return false;
          }

          try
          {
            // The file time becomes the last update time, so a file already written today delays
            // the next download.
            s_LastRootUpdate = new FileInfo(path).LastWriteTime;
          }
          catch
          {
            s_LastRootUpdate = DateTime.MinValue;
          }
        }
        else
        {
          UseEmbeddedRoots();
          return false;
        }
      }
      catch(Exception ex)
      {
        EventLogger.WriteWarning("Error loading a root certificate list.", ex);
        UseEmbeddedRoots();
        return false;
      }
      return true;
    }

    private static bool LoadCasFile()
    {
      try
      {
        string path = CaCertificatesPath;
        if(System.IO.File.Exists(path))
        {
          s_CaCertificates = new SignedCertificateList(path);

          // Vertrauenswürdigkeit prüfen
          if(XiVerifier.VerifySigned(s_CaCertificates, s_MasterCertificate).Trustable == false)
          {
            EventLogger.WriteError("Die Liste der vertrauenswürdigen Rootzertifikate kann nicht verwendet werden. Die Datei ist manipuliert worden. Installieren Sie das Produkt neu.");
            UseEmbeddedCas();
            return false;
          }

          try
          {
            s_LastCaUpdate = new FileInfo(path).LastWriteTime;
          }
          catch
          {
            s_LastCaUpdate = DateTime.MinValue;
          }
        }
        else
        {
          UseEmbeddedCas();
          return false;
        }
      }
      catch(Exception ex)
      {
        EventLogger.WriteWarning("Error loading a ca certificate list.", ex);
        UseEmbeddedCas();
        return false;
      }
      return true;
    }

    private static void CreateRootBackup()
    {
      if(System.IO.File.Exists(RootCertificatesPath))
      {
        System.IO.File.Copy(RootCertificatesPath, RootCertificatesPath + ".bak", true);
      }
    }

    private static void RestoreRootBackup()
    {
      if(System.IO.File.Exists(RootCertificatesPath + ".bak"))
      {
        try
        {
          // The backup is restored over the current file and loaded again; if that load fails too,
          // LoadRootsFile falls back to the embedded list.
          System.IO.File.Copy(RootCertificatesPath + ".bak", RootCertificatesPath, true);
          LoadRootsFile();
        }
        catch(Exception ex)
        {
          EventLogger.WriteWarning("Could not restore root certificate list backup", ex);
          UseEmbeddedRoots();
        }
      }
      else
      {
        UseEmbeddedRoots();
      }
    }

    private static void CreateCasBackup()
    {
      if(System.IO.File.Exists(CaCertificatesPath))
      {
        System.IO.File.Copy(CaCertificatesPath, CaCertificatesPath + ".bak", true);
      }
    }

    private static void RestoreCasBackup()
    {
      if(System.IO.File.Exists(CaCertificatesPath + ".bak"))
      {
        try
        {
          System.IO.File.Copy(CaCertificatesPath + ".bak", CaCertificatesPath, true);
          LoadCasFile();
        }
        catch(Exception ex)
        {
          EventLogger.WriteWarning("Could not restore ca certificate list backup", ex);
          UseEmbeddedCas();
        }
      }
      else
      {
        UseEmbeddedCas();
      }
    }

    private static void UseEmbeddedRoots()
    {
      try
      {
        byte[] content = null;
        Assembly assembly = Assembly.GetExecutingAssembly();
        using(Stream strm = assembly.GetManifestResourceStream("AlleLio.Certificates.xiroots.xic"))
        {
          content = new byte[strm.Length];
          strm.Read(content, 0, content.Length);
        }

        s_RootCertificates = new SignedCertificateList(content);
      }
      catch(Exception e)
      {
        // An empty list is kept before rethrowing, so callers that catch the exception do not meet
        // a null list.
        s_RootCertificates = new SignedCertificateList();
        throw new Exception("Die Programmdateien der AlleLio Software wurde beschädigt. Installieren Sie das Produkt neu!", e);
      }
    }

    private static void UseEmbeddedCas()
    {
      try
      {
        byte[] content = null;
        Assembly assembly = Assembly.GetExecutingAssembly();
        using(Stream strm = assembly.GetManifestResourceStream("AlleLio.Certificates.xicas.xic"))
        {
          content = new byte[strm.Length];
          strm.Read(content, 0, content.Length);
        }

        s_CaCertificates = new SignedCertificateList(content);
      }
      catch(Exception e)
      {
        // An empty list is kept before rethrowing, as for the roots.
        s_CaCertificates = new SignedCertificateList();
        throw new Exception("Die Programmdateien der AlleLio Software wurde beschädigt. Installieren Sie das Produkt neu!", e);
      }
    }

    /// <summary>
    /// Gets the certificates from Bundesnetzagentur.
    /// </summary>
    /// <param name="certificate">The certificate.</param>
    /// <returns><see cref="Certificate"/> instance which represents the certificate issuer certificate.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="certificate"/> was <c>null</c>.</exception>
    public static Certificate[] GetIssuerFromBundesnetzagentur(Certificate certificate)
    {
      if(certificate == null)
      {
        throw new ArgumentNullException("certificate");
      }

      try
      {
        ArrayList certList = new ArrayList();

        string issuerDir = certificate.IssuerName.DirectoryName;
        // Without an issuer name there is no directory base to search.
        if(issuerDir == string.Empty)
        {
          return new Certificate[0];
        }

        // The lock makes lookup, query and insert one step, so two threads never query the same
        // issuer at once nor add the same key twice.
        lock(s_BundesnetzagenturCache.SyncRoot)
        {
          if(s_BundesnetzagenturCache.ContainsKey(issuerDir))
          {
            return s_BundesnetzagenturCache[issuerDir] as Certificate[];
          }

          // Queries the public Bundesnetzagentur LDAP directory below the issuer's distinguished
          // name and collects every entry that carries an X.509 user certificate.
          DirectorySearcher searcher = new DirectorySearcher(new DirectoryEntry(@"LDAP://ldap.nrca-ds.de:389/" + issuerDir + @",dc=ldap,dc=nrca-ds,dc=de"));
          searcher.Filter = "(objectClass=*)";

          SearchResultCollection result = null;
          try
          {
            result = searcher.FindAll();
            if(result.Count > 0)
            {
              foreach(SearchResult item in result)
              {
                try
                {
                  if(item.Properties.Count > 0 && item.Properties.Contains("x509userCert;binary") == true)
                  {
                    byte[] binary = item.Properties["x509userCert;binary"][0] as byte[];
                    certList.Add(new Certificate(binary));
                  }
                }
                catch
                {
                }
              }
            }
          }
          catch(Exception e)
          {
            throw new ApplicationException("Das Zertifikat konnte nicht abgerufen werden.", e);
          }
          finally
          {
            searcher.Dispose();
          }

          // Only non-empty results are cached; an issuer without entries is queried again on every
          // call.
          if(certList.Count > 0)
          {
            Certificate[] certArr = certList.ToArray(typeof(Certificate)) as Certificate[];
            s_BundesnetzagenturCache.Add(issuerDir, certArr);
            return certArr;
          }
          return new Certificate[0];
        }
      }
      catch(Exception e)
      {
        e.ToString();
        return new Certificate[0];
      }

    }

    /// <summary>
    /// Installs the p12 certificate in Microsoft store.
    /// </summary>
    /// <param name="p12">The p12 certificate as byte-array.</param>
    /// <exception cref="ArgumentNullException"><paramref name="p12"/> was <c>null</c>.</exception>
    public static void InstallP12(byte[] p12)
    {
      InstallP12(p12, 3);
    }

    /// <summary>
    /// Installs the p12 certificate in Microsoft store.
    /// </summary>
    /// <param name="p12">The p12 certificate as byte-array.</param>
    /// <param name="retryCount">[INPUT]<br/>
    /// Anzahl der Wiederholungen falls das Passwort falsch war.
    /// </param>
    /// <exception cref="ArgumentNullException"><paramref name="p12"/> was <c>null</c>.</exception>
    public static void InstallP12(byte[] p12, int retryCount)
    {
      InstallP12(p12, retryCount, StoreLocation.CurrentUser, true);
    }

    /// <summary>
    /// Installs the p12 certificate in Microsoft store.
    /// </summary>
    /// <param name="p12">The p12 certificate as byte-array.</param>
    /// <param name="retryCount">Anzahl der Wiederholungen falls das Passwort falsch war.</param>
    /// <param name="store">The store location passed on to the import.</param>
    /// <param name="tryEmptyPasswordFirst"><c>true</c> if an empty password is tried before the user is asked.</param>
    /// <exception cref="ArgumentNullException"><paramref name="p12"/> was <c>null</c>.</exception>
    public static void InstallP12(byte[] p12, int retryCount, StoreLocation store, bool tryEmptyPasswordFirst)
    {
      if(p12 == null)
      {
        throw new ArgumentNullException();
      }

      // Number of import attempts: at least one, plus one more when an empty password is tried
      // first without showing the dialog. Example: retryCount 3 with tryEmptyPasswordFirst gives 4
      // attempts.
      int retry = retryCount;
      if(retry < 1)
      {
        retry = 1;
      }
      if(tryEmptyPasswordFirst)
      {
        ++retry;
      }

      // The PKCS#12 bytes are written to a uniquely named temporary file because the import reads
      // from a file; the finally block deletes it on success and on failure.
      string fileName = Environment.GetFolderPath(Environment.SpecialFolder.InternetCache) + @"\" + Guid.NewGuid().ToString() + ".p12";
      try
      {
        AlleLio.IO.File.WriteContent(fileName, p12);

        do
        {
          InstallP12Form pinDialog = new InstallP12Form();
          // The first pass skips the dialog when the empty password is to be tried, using the
          // dialog's PIN without the user entering one.
          if(!tryEmptyPasswordFirst)
          {
            DialogResult res = pinDialog.ShowDialog();
            // Abort from the PIN dialog ends the installation at once; the temporary file is still
            // deleted.
            if(res == DialogResult.Abort)
            {
              throw new Exception("Die Installation des Privaten Schlüssels wurde abgebrochen.");
            }
          }
          else
          {
            tryEmptyPasswordFirst = false;
          }

          string password = pinDialog.P12Pin;

          try
          {
            CertificateStore.ImportInStore(store, StoreName.My, fileName, password, X509KeyStorageFlags.DefaultKeySet);
            // Success ends the loop: retry-- > 0 is false when retry is 0.
            retry = 0;
          }
          catch(Exception ex)
          {
            // Failures with an empty password are expected on the first try and are not logged as
            // errors.
            if(password != string.Empty && password != null)
            {
              EventLogger.WriteError("Es wurde versucht einen Privaten Schlüssel zu installieren.", ex);
            }
            // Once the attempts are used up the last import error is passed to the caller.
            if(retry <= 0)
            {
              throw ex;
            }
          }
        }
        while(retry-- > 0);
      }
      finally
      {
        System.IO.File.Delete(fileName);
      }
    }

    /// <summary>
    /// Installs the p12 certificate in Microsoft store.
    /// </summary>
    /// <param name="p12">The p12 certificate as byte-array.</param>
    /// <param name="password">The password for the p12 data as <see cref="string"/> value.</param>
    /// <exception cref="ArgumentNullException"><paramref name="p12"/> was <c>null</c>.</exception>
    public static void InstallP12(byte[] p12, string password)
    {
      if(p12 == null)
      {
        throw new ArgumentNullException();
      }

      string fileName = Environment.GetFolderPath(Environment.SpecialFolder.InternetCache) + @"\" + Guid.NewGuid().ToString() + ".p12";
      try
      {
        AlleLio.IO.File.WriteContent(fileName, p12);

        try
        {
          CertificateStore.ImportInStore(StoreLocation.CurrentUser, StoreName.My, fileName, password, X509KeyStorageFlags.DefaultKeySet);
        }
        catch(Exception e)
        {
          throw new ApplicationException("Der private Schlüssel des Zertifikats konnte nicht installiert werden.", e);
        }
      }
      finally
      {
        System.IO.File.Delete(fileName);
      }
    }

    #endregion

    /// <summary>
    /// Gets the root certificates path.
    /// </summary>
    private static string RootCertificatesPath
    {
      get
      {
        return AppManager.GetCustomAllUsersApplicationDataPath("AlleLio", "Certificates") + @"\xiroots.xic";
      }
    }

    /// <summary>
    /// Gets the CA certificates path.
    /// </summary>
    private static string CaCertificatesPath
    {
      get
      {
        return AppManager.GetCustomAllUsersApplicationDataPath("AlleLio", "Certificates") + @"\xicas.xic";
      }
    }
    /// <summary>
    /// Creates a new 2048-bit RSA key and a self-signed certificate for a customer and returns the
    /// DER certificate and the password-protected PKCS#12 containing both.
    /// </summary>
    public static CertificateAndKey CreateCertificate(string Name, string FirstName, string Password)
    {
      CertificateAndKey certificate;

      Certificate certi;
      Pkcs12Store pk12store = GenerateTixCertificate(Name, FirstName, out certi);
      certificate.Certificate = certi.Binary;

      MemoryStream outStream = new  MemoryStream();
      // The password protects the PKCS#12 file; a null Password throws before the file is written.
      pk12store.Save(outStream, Password.ToCharArray(), new SecureRandom());
      certificate.PKCS12 = new byte[outStream.Length];
      outStream.Position = 0;
      outStream.Read(certificate.PKCS12, 0, (int) outStream.Length);

      return certificate;
    }
    private static Pkcs12Store GenerateTixCertificate(string Name, string FirstName, out Certificate certificate)
    {
      RsaKeyPairGenerator rsaKeyGen = new RsaKeyPairGenerator();
      rsaKeyGen.Init(new KeyGenerationParameters(new SecureRandom(), 2048));

      AsymmetricCipherKeyPair keyPair = rsaKeyGen.GenerateKeyPair();

      RsaKeyParameters roPubInfo = (RsaKeyParameters) keyPair.Public;
      RsaKeyParameters roPrivInfo = (RsaKeyParameters) keyPair.Private;


      Certificate templateCertificate = new Certificate();
      templateCertificate.ValidNotBefore = DateTime.Now;
      // Validity of 20 * 365 days from now, about 20 years, ignoring leap days.
      templateCertificate.ValidNotAfter = new DateTime(DateTime.Now.Ticks + TimeSpan.FromDays(20 * 365).Ticks);
      // Every generated certificate gets serial number 1 and is self-issued (issuer equals
      // subject), so issuer and serial alone do not tell two such certificates apart.
      templateCertificate.SerialNumber = new AsnInteger(1);
      X509Name name = new X509Name();
      name.AddAttribute("2.5.4.3");//CN
      name.AddAttribute("2.5.4.10");//O
      name.AddAttribute("2.5.4.6");//C
      AttributeTypeAndDistinguishedValue cn = name.CommonName;
      AttributeTypeAndDistinguishedValue o = name.OrganizationName;
      AttributeTypeAndDistinguishedValue c = name.CountryName;

      cn.DistinguishedValue = new AsnUtf8String(Name + " " + FirstName);
      o.DistinguishedValue = new AsnUtf8String("ERP-Kunde");
      c.DistinguishedValue = new AsnGeneralString("DE");

      templateCertificate.SubjectName = name;
      templateCertificate.IssuerName = name;

      AsnInteger modulus = new AsnInteger(0);
      AsnInteger exponent = new AsnInteger(0);
      // BouncyCastle's BigInteger.ToByteArray yields two's-complement big-endian bytes, which
      // includes a leading zero when the high bit is set, so the ASN.1 INTEGER stays positive.
      modulus.Value = roPubInfo.Modulus.ToByteArray();
      exponent.Value = roPubInfo.Exponent.ToByteArray();
      AsnSequence publicKeySequence = new AsnSequence(new TLVNode[] { modulus, exponent });

      // Same BIT STRING rule as for the signature: one extra leading zero byte for the unused-bits
      // count, so a 270-byte key sequence becomes a 271-byte container.
      byte[] publicKeyContainer = new byte[publicKeySequence.Binary.Length + 1];
      publicKeyContainer[0] = 0;
      publicKeySequence.Binary.CopyTo(publicKeyContainer, 1);

      templateCertificate.SubjectPublicKeyInfo.ChildNodes[1].Value = publicKeyContainer;

      SubjectKeyIdentifierExtension subjectId = new SubjectKeyIdentifierExtension();
      subjectId.SetPublicKey(publicKeyContainer);

      // Marks the certificate as an end-entity certificate, not a CA.
      BasicConstraintsExtension constr = new BasicConstraintsExtension(false);

      Extensions extensions = new Extensions(new TLVNode[] { constr, subjectId });
      templateCertificate.Extensions = extensions;

      Org.BouncyCastle.Crypto.Engines.RsaEngine rsa = new Org.BouncyCastle.Crypto.Engines.RsaEngine();

      rsa.Init(true, roPrivInfo);
      AsnSequence sha1OidSequence = new AsnSequence(new TLVNode[] { new AsnObjectIdentifier("1.3.14.3.2.26"), new AsnNull() }); // sha1
      // DigestInfo structure (algorithm plus hash); the octet string starts empty and is filled
      // after the hash is computed, because the hash routine takes the algorithm from this
      // sequence.
      AsnSequence digestSequence = new AsnSequence(new TLVNode[] { sha1OidSequence, new AsnOctetString(new byte[0]) }); // digestSequence

      byte[] hash = XiVerifier.ComputeHash(templateCertificate.UnsignedCertificate.Binary, digestSequence);
      digestSequence.ChildNodes[1].Value = hash; // populate hash

      int blockSize = rsa.GetInputBlockSize();
      // PKCS#1 padding is applied by hand because RsaEngine is the raw RSA primitive; the padded
      // block must be exactly the input block size of the key.
      Pkcs1Padding paddedValue = new Pkcs1Padding(digestSequence.Binary, blockSize);
      paddedValue.Value = digestSequence.Binary;
      byte[] toBeSigned = paddedValue.PaddedValue;

      // Raw RSA with the private key over the padded DigestInfo; this is the signature value.
      byte[] encryptedData = rsa.ProcessBlock(toBeSigned, 0, blockSize);

      // A BIT STRING carries an unused-bits count as its first byte; the leading zero says all
      // bits of the signature are used.
      byte[] certificateSignature = new byte[encryptedData.Length + 1];
      certificateSignature[0] = 0;
      encryptedData.CopyTo(certificateSignature, 1);

      templateCertificate.CertificateSignature = new AsnBitString(certificateSignature);

      byte[] decryptedData;
      // Self-check of the fresh signature: the signature is decrypted with the certificate's own
      // public key and compared with the hash of the unsigned part, so a wrong key or a wrong
      // padding shows up here before the PKCS#12 is built.
      TLVNode decrypted = TLVNode.Create(RsaProvider.Decrypt(templateCertificate.CertificateSignature.Value, templateCertificate.SubjectPublicKeyInfo));
      XiVerifier.VerifyHash(templateCertificate.UnsignedCertificate.Binary, decrypted, out decryptedData);

      // Return the certificate
      certificate = templateCertificate;

      return GeneratePKCS12(certificate, keyPair);
    }
    private static Pkcs12Store GeneratePKCS12(Certificate l_TemplateCertificate, AsymmetricCipherKeyPair keyPair)
    {
      // Convert the certificate
      X509CertificateParser certParser = new X509CertificateParser();
      Org.BouncyCastle.X509.X509Certificate netCert = certParser.ReadCertificate(l_TemplateCertificate.Binary);
      AsymmetricKeyParameter pubKey = netCert.GetPublicKey();

      // Parses the certificate with BouncyCastle and checks its self-signature with its own key; a
      // malformed encoding or bad signature throws here, so no PKCS#12 is produced.
      netCert.Verify(pubKey);

      X509CertificateEntry x509Entry = new X509CertificateEntry(netCert);
      AsymmetricKeyEntry asymEntry = new AsymmetricKeyEntry(keyPair.Private);

      // Create the PKCS12 store
      Pkcs12StoreBuilder builder = new Pkcs12StoreBuilder();
      Pkcs12Store store = builder.Build();
      // The key is stored under an empty alias with the certificate as its one-element chain.
      store.SetKeyEntry("", asymEntry, new X509CertificateEntry[] { x509Entry });
      return store;
    }

    /// <summary>
    /// Builds the chain upward from the certificate, excluding the certificate itself. A root gives
    /// an empty array; otherwise the chain holds the issuers in order, ending with the root only
    /// when rootInclusive is true.
    /// </summary>
    public static Certificate[] FindCertificateChain(Certificate certificate, bool rootInclusive)
    {
      if(certificate == null)
      {
        return null;
      }

      if(certificate.IsRoot)
      {
        return new Certificate[] { };
      }

      List<Certificate> selfRoot = new List<Certificate>();

      foreach(Certificate itemCert in CertificateStore.GetIssuers(certificate))
      {
        // Only issuers whose key actually verifies the certificate's signature are followed.
        if(certificate.Verify(itemCert))
        {
          if(itemCert.IsRoot)
          {
            if(rootInclusive)
            {
              return new Certificate[] { itemCert };
            }
            else
            {
              return new Certificate[] { };
            }
          }

          try
          {
            Certificate[] recursiveRoot = FindCertificateChain(itemCert, rootInclusive);
            selfRoot.Add(itemCert);
            selfRoot.AddRange(recursiveRoot);
            return selfRoot.ToArray();
          }
          catch
          {
            continue;
          }
        }
      }

      // No candidate issuer led to a root.
      throw new ApplicationException("Die Zertifikatskette von '" + certificate.DirectoryName + "' wurde nicht gefunden. Installieren Sie die nötigen Zertifikate im Microsoft Zertifikatsspeicher!");
    }
  }
}
