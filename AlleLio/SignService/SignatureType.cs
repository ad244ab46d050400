namespace AlleLio.SignService
{
	/// <summary>
	/// Kind of signature a SignRequest asks for; the names are XiSigner's signature types
	/// (SignParameters.SignatureType), parsed case-insensitively from the caller's text.
	/// </summary>
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.allelio.com/Sign")]
	public enum SignatureType {
		binary,
		pdf,
		mail,
	}
}
