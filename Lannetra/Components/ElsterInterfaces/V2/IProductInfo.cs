namespace Lannetra.Components.ElsterInterfaces.V2
{
    public interface IProductInfo
    {
    }
}
