namespace AlleLio.Cryptography
{
	/// <summary>
	/// Die Klassenbits (7-6) des DER-Typbytes, dazu das Typbyte von SET.
	/// </summary>
	public enum ClassType : byte
	{
		Universal = 0x00,
		Application = 0x40,
		ContextSpecific = 0x80,
		Private = 0xC0,
		/// <summary>SET, konstruiert (0x11 | 0x20).</summary>
		Set = 0x31
	}
}
