// Stand-in for the iikoFront host's plug-in API (Resto.Front.Api): edit sessions, applied by IOperationService.SubmitChanges.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Editors.Stubs;

namespace Resto.Front.Api.Editors.Stubs
{
    /// <summary> What an edit names an order by. </summary>
    public interface IOrderStub
    {
        Guid Id { get; }
    }
}

namespace Resto.Front.Api.Editors
{
    /// <summary> Changes gathered to be submitted together. </summary>
    public interface IEditSession
    {
        void AddOrderExternalData(string key, string value, bool isPublic, IOrderStub order);
        void AddOrderProductItem(decimal amount, IProduct product, IOrderStub order, IGuest guest);
        void AddOrderProductItem(Guid id, decimal amount, IProduct product, IOrderStub order, IGuest guest, IProductSize size, int course, decimal? price);
        void DeleteOrderItem(IOrderStub order, IOrderRootItem item);
        void AddExternalPaymentItem(decimal sum, bool isProcessed, ExternalPaymentItemAdditionalData additionalData, object paymentItemAdditionalData, IPaymentType paymentType, IOrderStub order);
        void DeleteExternalPaymentItem(IPaymentItem item, IOrderStub order);
        void CreateClient(Guid id, string name, List<PhoneDto> phones, string cardNumber, DateTime dateCreated);
    }

    /// <summary> What a submit changed. </summary>
    public interface ISubmittedEntities
    {
    }
}
