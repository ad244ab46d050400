namespace AlleLio.Cryptography
{
    using AlleLio.Base;
    using AlleLio.Cryptography.X509;
}
