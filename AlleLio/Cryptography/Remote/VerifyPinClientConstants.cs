namespace AlleLio.Cryptography.Remote
{
	/// <summary>
	/// Summary description for VerifyPinClientConstants.
	/// </summary>
	public class VerifyPinClientConstants
	{
		private VerifyPinClientConstants()
		{}

		/// <summary>
		/// Both values are negative so they cannot be mistaken for a real retry count.
		/// </summary>
		public const string SmartCardLocked = "-2";
        public const string SmartCardReaderRemoved = "-1";
	}
}
