/*
 * Lists the universal ASN.1 types with the tag byte that opens their DER encoding, so parsers and
 * encoders can compare or write tags as enum values.
 */
namespace AlleLio.Cryptography
{
	/// <summary>
	/// Die universellen ASN.1-Typen mit ihrem DER-Typbyte.
	/// </summary>
	public enum ASNType : byte
	{
		/// <summary>
		/// Each value is the standard universal tag number; a tag byte not listed here casts to an
		/// unnamed value.
		/// </summary>
		Boolean = 0x01,
		Integer = 0x02,
		BitString = 0x03,
		OctetString = 0x04,
		Null = 0x05,
		ObjectIdentifier = 0x06,
		ObjectDescriptor = 0x07,
		External = 0x08,
		Real = 0x09,
		Enumerated = 0x0A,
		EmbeddedPdv = 0x0B,
		UTF8String = 0x0C,
		NumericString = 0x12,
		PrintableString = 0x13,
		TeletexString = 0x14,
		VideotexString = 0x15,
		IA5String = 0x16,
		UtcTime = 0x17,
		GeneralizedTime = 0x18,
		GraphicString = 0x19,
		VisibleString = 0x1A,
		GeneralString = 0x1B,
		UniversalString = 0x1C,
		BMPString = 0x1E,
		/// <summary>SEQUENCE, konstruiert (0x10 | 0x20).</summary>
		Sequence = 0x30
	}
}
