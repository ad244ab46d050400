using System.Security.Cryptography.X509Certificates;
using AlleLio.Cryptography;
using AlleLio.Cryptography.SmartCard.PcSc;

namespace AlleLio.Cryptography.Remote
{
	/// <summary>
	/// Carries the data of one PIN request from RequestPin to the DocumentVerifier dialog.
	/// Everything is fixed at construction except ProcessId, which is set afterwards.
	/// </summary>
	internal class PinSession
	{
		#region private fields
		private Certificate i_Certificate;
		private TLVNode i_PublicKey;
		private string i_ReaderName;
		/// <summary>
		/// A negative value marks the count as unknown; see PossibleFaultsCount.
		/// </summary>
		private int i_PossibleFaultsCount;
		private string i_ProcessId; 
		#endregion

		#region constructors
		public PinSession(Certificate certificate, string readerName, int possibleFaultsCount, TLVNode publicKey)
		{
			i_Certificate = certificate;
			i_PublicKey = publicKey;
			i_ReaderName = readerName;
			i_PossibleFaultsCount = possibleFaultsCount;
		}
		#endregion

		#region public properties
		public string ProcessId
		{
			get { return i_ProcessId; }
			set { i_ProcessId = value; }
		}
		public Certificate Certificate
		{
			get { return i_Certificate; }
		}

		public TLVNode PublicKey
		{
			get { return i_PublicKey; }
		}

		public string ReaderName
		{
			get { return i_ReaderName; }
		}

		/// <summary>
		/// Returned as display text: a count of 3 gives "3", while any negative count gives the
		/// German placeholder "unbekannt".
		/// </summary>
		public string PossibleFaultsCount
		{
			get
			{
				if (i_PossibleFaultsCount >= 0)
				{
					return i_PossibleFaultsCount.ToString();
				}
				return "unbekannt";
			}
		}
        #endregion
    }
}
