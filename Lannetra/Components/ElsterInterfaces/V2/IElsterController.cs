using System;

namespace Lannetra.Components.ElsterInterfaces.V2
{
    public interface IElsterController
    {
        IElsterSending CreateElsterSending(ElsterTaxType taxType, IElsterSchema schemaInstance, IClientInfo clientInfo);

        IElsterRights ElsterRights { get; set; }

        IElsterDataSupplier DataSupplier { get; set; }

        IElsterModule GetElsterModule(ElsterTaxType taxType);

        string GetSendingPdf(Guid elsterSendingId);

        bool HasRight(string companyName);

        bool IsCurrentDataSupplier();

        ElsterSendingStatus GetSendingStatus(Guid elsterSendingId);

        void SetProductInfo(IProductInfo productInfo);
    }
}
