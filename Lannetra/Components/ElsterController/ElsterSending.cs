/*
 * Implements IElsterSending and IDisposable with every member, Dispose included, throwing
 * NotImplementedException, so even a using block around an instance ends in an exception; the
 * Obsolete attribute flags each use of the type.
 */
using System;
using Lannetra.Components.ElsterInterfaces.V2;

namespace Lannetra.Components.ElsterController
{
    [Obsolete]
    public class ElsterSending : IElsterSending, IDisposable
    {
        public void AddCase(IElsterCase pointer)
        {
            throw new NotImplementedException();
        }

        public Guid Commit(bool useExe)
        {
            throw new NotImplementedException();
        }

        public Guid Recommit(Guid sendingId)
        {
            throw new NotImplementedException();
        }

        public void StartBlock(object blockMetadata)
        {
            throw new NotImplementedException();
        }

        public void Dispose()
        {
            throw new NotImplementedException();
        }
    }
}
