using System;
using System.Collections;
using System.IO.IsolatedStorage;
using AlleLio.Cryptography;

namespace AlleLio.XiSigner
{
	/// <summary>
	/// This class provides state and Tix informationa for all the XiSigner.
	/// </summary>
	public class XiSignerStore
	{
		/// <summary>
		/// These statics are shared process-wide by all members, with no locking.
		/// </summary>
		private static AsnSignerStore	s_Store;
		private static DataProtector	s_Protector;
		private static bool				s_LoadFailed;

		/// <summary>
		/// The protector must exist before Load, because Load decrypts with it.
		/// </summary>
		static XiSignerStore () {
			s_Protector = new DataProtector( Store.UseMachineStore );

			Load();
		}

		/// <summary>
		/// Replaces the in-memory store from store.cry in this assembly's user isolated storage. A
		/// missing, unreadable or undecryptable file is swallowed and yields an empty store.
		/// </summary>
		static public void Load() {
			IsolatedStorageFile		iSto = IsolatedStorageFile.GetUserStoreForAssembly();
			IsolatedStorageFileStream iStream = null;
			byte[]					Bin = new byte[0];
			
			s_LoadFailed = false;
			try {
				// An existing file that cannot be read keeps Save from overwriting it.
				s_LoadFailed = iSto.GetFileNames( "store.cry" ).Length != 0;
				iStream = new IsolatedStorageFileStream( "store.cry", System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.None, iSto );
				Bin = new byte[iStream.Length];
				iStream.Read( Bin, 0, (int)iStream.Length );				
				s_LoadFailed = false;
				// These entropy bytes must equal the ones in Save, or decryption fails and Load
				// starts empty.
				Bin = s_Protector.Decrypt( Bin, new byte[]{ 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 } );

			}
			catch {}
			finally {
				if( iStream !=  null ) 
					iStream.Close();
				iSto.Close();
			}

			// A zero-length result counts as no saved data.
			if( Bin.Length != 0 )
				s_Store = new AsnSignerStore( Bin );
			else
				s_Store = new AsnSignerStore();
		}

		/// <summary>
		/// Create overwrites the whole file. Encrypt errors reach the caller, but errors opening or
		/// writing the file are swallowed unreported.
		/// </summary>
		static public void Save() {
			if( s_LoadFailed )
				return;
			IsolatedStorageFile		iSto = IsolatedStorageFile.GetUserStoreForAssembly();
			IsolatedStorageFileStream iStream = null;
			byte[]					Bin = s_Store.Binary;

			Bin = s_Protector.Encrypt( Bin, new byte[]{ 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 } );

			try {
				iStream = new IsolatedStorageFileStream( "store.cry", System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None, iSto );
				iStream.Write( Bin, 0, Bin.Length );
				return;
			}
			catch {}
			finally {
				if( iStream != null ) 
					iStream.Close();
				iSto.Close();
			}
		}

		/// <summary>
		/// Setting this does not persist it. Call Save or use IncreaseTix.
		/// </summary>
		static public long TixCount { 
			get { return s_Store.TixCount; } 
			set { s_Store.TixCount = value; }
		}

		/// <summary>
		/// Each increment re-encrypts and rewrites the whole store.
		/// </summary>
		static public void IncreaseTix() { 
			s_Store.TixCount++; 
			XiSignerStore.Save();
		}


		/// <summary>
		/// Determines if given certificate exists in the store.
		/// </summary>
		/// <param name="signerCert">A Certificate for this store is requsted.
		/// Use AsnNull cert for global configuration.</param>
		/// <returns>Returns true if Certificate exists.</returns>
		static public bool Contains( Certificate signerCert ) { 
			return s_Store.Contains( signerCert ); 
		}

		/// <summary>
		/// Removes given CAPICOM certificate from the store if it exists there.
		/// </summary>
		/// <param name="signerCert">Signer Certificate.</param>
		static public void RemoveCapicomCertificate( Certificate signerCert ) {
			s_Store.RemoveCapicomCertificate( signerCert );
		}

		/// <summary>
		/// Sets authoried certificate list for the given Valid signer certificate.
		/// before call this method check Certificate validation with XmtValidator. No validation is done here.
		/// </summary>
		/// <param name="signerCert">Certificate that is used to sign or its AsnNull for global.</param>
		/// <param name="authorized">ArrayList of authorized certificates of type Certificate.</param>
		static public void SetCertificates( Certificate signerCert, ArrayList authorized ) {
			s_Store.SetCertificates( signerCert, authorized );
		}

		/// <summary>
		/// Used to set global certificates. Before call this method check Certificate validation with XmtValidator.
		/// No validation is done here.
		/// </summary>
		/// <param name="authorized">ArrayList of authorized certificates of type Certificate.</param>
		static public void SetGlobalCertificates( ArrayList authorized ) {
			// The AsnNull key holds the global list.
			s_Store.SetCertificates( new AsnNull(), authorized );
		}

		static public void SetCapicomCertificates( Certificate signerCert, ArrayList authorized ) {
			s_Store.SetCapicomCertificates( signerCert, authorized );
		}

		static public ArrayList GetCapicomCertificates( Certificate signerCert ) {
			return s_Store.GetCapicomCertificates( signerCert );
		}
		

		/// <summary>
		/// Gets authorized certificates for the given Signer Certificate (or global if AsnNull)
		/// any conversion or validation is not done here.
		/// </summary>
		/// <param name="signerCert">Cert which is used to sign its AsnNull for global.</param>
		/// <returns>ArrayList of authorized Certificates. May be empty.</returns>
		static public ArrayList GetCertificates( Certificate signerCert ) {
			// Only null falls back to the CAPICOM list. An empty list is returned as is.
			ArrayList c = s_Store.GetCertificates( signerCert );
			if( c == null )
				return s_Store.GetCapicomCertificates( signerCert );
			return c;
		}

		static public ICollection GetCapicomCertificates() {
			ICollection list = s_Store.GetCapicomCertificates();
			return list;
		}

		/// <summary>
		/// There is no CAPICOM fallback here, so this can return null.
		/// </summary>
		static public ArrayList GetCardCertificates( Certificate signerCert ) {
			return s_Store.GetCertificates( signerCert );
		}

		/// <summary>
		/// Gets authorized global certificates.
		/// any conversion or validation is not done here.
		/// </summary>
		/// <returns>ArrayList of authorized Certificates. May be empty.</returns>
		static public ArrayList GetGlobalCertificates() {
			return s_Store.GetCertificates( new AsnNull() );
		}

		static public Certificate GetSignerCertificate( Certificate authorizedCert )
		{
			return s_Store.GetSignerCertificate( authorizedCert );
		}
	}
}
