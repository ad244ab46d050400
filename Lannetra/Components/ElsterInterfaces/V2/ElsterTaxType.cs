namespace Lannetra.Components.ElsterInterfaces.V2
{
    public enum ElsterTaxType
    {
    }
}
