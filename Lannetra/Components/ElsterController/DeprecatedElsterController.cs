/*
 * Meets the IElsterController contract without behaviour: every method throws
 * NotImplementedException when called, so callers get an exception instead of a result.
 * ElsterRights and DataSupplier are plain auto-properties that store and return whatever is
 * assigned, independent of the throwing methods.
 */
using System;
using Lannetra.Components.ElsterInterfaces.V2;

namespace Lannetra.Components.ElsterController
{
    public class DeprecatedElsterController : IElsterController
    {
        public IElsterSending CreateElsterSending(ElsterTaxType taxType, IElsterSchema schemaInstance,
                                                  IClientInfo clientInfo)
        {
            throw new NotImplementedException();
        }

        public IElsterRights ElsterRights { get; set; }
        public IElsterDataSupplier DataSupplier { get; set; }

        public IElsterModule GetElsterModule(ElsterTaxType taxType)
        {
            throw new NotImplementedException();
        }

        public string GetSendingPdf(Guid elsterSendingId)
        {
            throw new NotImplementedException();
        }

        public bool HasRight(string companyName)
        {
            throw new NotImplementedException();
        }

        public bool IsCurrentDataSupplier()
        {
            throw new NotImplementedException();
        }

        public ElsterSendingStatus GetSendingStatus(Guid elsterSendingId)
        {
            throw new NotImplementedException();
        }

        public void SetProductInfo(IProductInfo productInfo)
        {
            throw new NotImplementedException();
        }
    }
}
