namespace Lannetra.Components.Elster.DataProvider
{
    /// <summary>
    /// A configured software certificate; Value is the path of its key store.
    /// </summary>
    public class SoftwareCertificateEntry
    {
        public SoftwareCertificateEntry(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }
}
