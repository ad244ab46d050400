namespace Lannetra.Components.ElsterInterfaces.V2
{
    public enum ElsterSendingStatus
    {
    }
}
