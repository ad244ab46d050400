using System;

namespace Lannetra.Components.ElsterInterfaces.V2
{
    public interface IElsterSending
    {
        void AddCase(IElsterCase pointer);

        Guid Commit(bool useExe);

        Guid Recommit(Guid sendingId);

        void StartBlock(object blockMetadata);
    }
}
