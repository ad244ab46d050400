namespace Lannetra.Components.ElsterFalconDataServer
{
    public static class FalconDataServerProvider
    {
        public static IFalconDataServer GetInitializedDataServer(string dataPath)
        {
            return new FalconDataServer(dataPath);
        }
    }
}
