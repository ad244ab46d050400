namespace Lannetra.Components.Elster.DataProvider
{
    /// <summary>
    /// The kind of certificate used for ELSTER: ELSTER-Basis is a software certificate (a key store
    /// file), ELSTER-Spezial a security stick (chip card).
    /// </summary>
    public enum CertificateType
    {
        None = 0,
        ElsterBasisZertifikat = 1,
        ElsterSpezialZertifikat = 2,
        SOFTWARECERTIFICATE = ElsterBasisZertifikat,
        CHIPCARD = ElsterSpezialZertifikat
    }
}
