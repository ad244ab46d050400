namespace AlleLio.Xml
{
	/// <summary>
	/// A message class that writes itself as XML (its root element, without declaration).
	/// </summary>
	public interface ISerializableAsXml
	{
		string GetOuterXml();
	}
}
