// Stand-in for the iikoFront host (not rebuilt): the operation service and edit sessions of the in-memory front.
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Search;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Devices;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.Host
{
    /// <summary>
    /// Answers plug-in calls against an InMemoryFront: most reads run under the front's Sync lock
    /// and give snapshots of orders, while products, clients and payment types come back as the
    /// front's own objects. Edits are queued in a FrontEditSession and run in order inside
    /// SubmitChanges under the same lock. InMemoryFront makes one instance for plug-ins and one for
    /// the screen, and a submit through the first that names the order on the screen throws
    /// EntityAlreadyInUseException before any queued change runs. Methods taking credentials accept
    /// only a FrontUser, which AuthenticateByPin returns. A registered cheque processor stays in
    /// the front's shared list until the returned handle is disposed.
    /// </summary>
    internal sealed class FrontOperationService : IOperationService
    {
        private const string Source = "iikoFront";

        private readonly InMemoryFront _front;
        private readonly bool _isScreen;

        /// <param name="isScreen"> Whether this is the screen's service, the only one that may edit the order on the screen </param>
        public FrontOperationService(InMemoryFront front, bool isScreen)
        {
            _front = front;
            _isScreen = isScreen;
        }

        public ICredentials AuthenticateByPin(string pin) => _front.Authenticate(pin);

        public IOrder GetOrderById(Guid orderId) => _front.Find(orderId).Snapshot();

        public IOrder TryGetOrderById(Guid orderId) => Locked(() => _front.OrderList.FirstOrDefault(order => order.Id == orderId)?.Snapshot());

        public IReadOnlyList<IOrder> GetOrders(bool includeDeleted = false, bool includeStorned = false) =>
            Locked(() => _front.OrderList
                .Where(order => includeDeleted || order.Status != OrderStatus.Deleted)
                .Where(order => includeStorned || !order.IsStorned)
                .Select(order => order.Snapshot())
                .ToList<IOrder>());

        public string TryGetOrderExternalDataByKey(IOrder order, string key) =>
            Locked(() => _front.Find(order.Id).ExternalDataValues.TryGetValue(key, out var value) ? value : null);

        public IReadOnlyList<IPaymentType> GetPaymentTypes() => Locked(() => _front.PaymentTypeList.ToList<IPaymentType>());

        public string GetPaymentSystemKey(IPaymentType paymentType) =>
            Locked(() => _front.PaymentTypeList.FirstOrDefault(item => item.Id == paymentType.Id)?.PaymentSystemKey);

        public IProduct GetProductById(Guid productId) =>
            TryGetProductById(productId) ?? throw new EntityNotFoundException($"Product {productId} not found");

        public IProduct TryGetProductById(Guid productId) => Locked(() => _front.ProductList.FirstOrDefault(product => product.Id == productId));

        public IReadOnlyList<IProduct> GetAllProducts() => Locked(() => _front.ProductList.ToList<IProduct>());

        public IClient TryGetClientById(Guid clientId) => Locked(() => _front.ClientList.FirstOrDefault(client => client.Id == clientId));

        public IReadOnlyList<IClient> SearchClients(ICredentials credentials, string text, SearchType searchType, ClientFields fields)
        {
            CheckCredentials(credentials);
            var digits = new string((text ?? string.Empty).Where(char.IsDigit).ToArray());
            return Locked(() => _front.ClientList
                .Where(client =>
                    fields.HasFlag(ClientFields.Phone) && digits.Length > 0 && client.Phones.Any(phone => new string(phone.Value.Where(char.IsDigit).ToArray()).Contains(digits)) ||
                    fields.HasFlag(ClientFields.CardNumber) && client.CardNumber == text)
                .ToList<IClient>());
        }

        public void RemoveOrderClient(ICredentials credentials, IOrder order, IClient client)
        {
            CheckCredentials(credentials);
            lock (_front.Sync)
            {
                _front.Find(order.Id).CustomerIdList.Remove(client.Id);
            }
        }

        public IEditSession CreateEditSession() => new FrontEditSession(_front);

        /// <summary> Applies the session's changes; the order on the screen takes them only through the screen's service. </summary>
        public ISubmittedEntities SubmitChanges(ICredentials credentials, IEditSession editSession)
        {
            CheckCredentials(credentials);
            var session = (FrontEditSession)editSession;
            lock (_front.Sync)
            {
                var onScreen = _front.OrderOnScreen?.Id;
                if (!_isScreen && onScreen != null && session.OrderIds.Contains(onScreen.Value))
                {
                    throw new EntityAlreadyInUseException($"Order {_front.OrderOnScreen.Number} is open on the screen");
                }

                session.Apply();
            }

            return session;
        }

        public void TryEditCurrentOrder(Action<(IOrder order, IOperationService operationService, IViewManager viewManager)> edit)
        {
            var order = _front.OrderOnScreen ?? throw new NotSupportedException("No order is open on the screen");
            edit((_front.Find(order.Id).Snapshot(), _front.ScreenOperations, _front.ViewManager));
        }

        public IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor processor)
        {
            lock (_front.Sync)
            {
                _front.Processors.Add(processor);
            }

            return new Unsubscriber(() =>
            {
                lock (_front.Sync)
                {
                    _front.Processors.Remove(processor);
                }
            });
        }

        public void AddErrorMessage(string message, string source, TimeSpan? timeout) => _front.AddMessage("Error", message);

        public void AddNotificationMessage(string message, string source, TimeSpan? timeout) => _front.AddMessage("Notification", message);

        public void AddWarningMessage(string message, string source, TimeSpan? timeout) => _front.AddMessage("Warning", message);

        private static void CheckCredentials(ICredentials credentials)
        {
            if (!(credentials is FrontUser))
            {
                throw new System.Security.Authentication.AuthenticationException("Credentials are required");
            }
        }

        private T Locked<T>(Func<T> read)
        {
            lock (_front.Sync)
            {
                return read();
            }
        }
    }

    /// <summary> Changes gathered against the front, applied together when submitted. </summary>
    internal sealed class FrontEditSession : IEditSession, ISubmittedEntities
    {
        private readonly InMemoryFront _front;
        private readonly List<Action> _changes = new List<Action>();

        public FrontEditSession(InMemoryFront front)
        {
            _front = front;
        }

        public HashSet<Guid> OrderIds { get; } = new HashSet<Guid>();

        public void AddOrderExternalData(string key, string value, bool isPublic, IOrderStub order) =>
            Change(order, target => target.ExternalDataValues[key] = value);

        public void AddOrderProductItem(decimal amount, IProduct product, IOrderStub order, IGuest guest) =>
            AddOrderProductItem(Guid.NewGuid(), amount, product, order, guest, null, OrderItemCourse.COURSE_SERVED_BY_DEFAULT, null);

        public void AddOrderProductItem(Guid id, decimal amount, IProduct product, IOrderStub order, IGuest guest, IProductSize size, int course, decimal? price)
        {
            if (product == null)
            {
                throw new ArgumentNullException(nameof(product));
            }

            if (!product.IsActive)
            {
                throw new ConstraintViolationException($"Product {product.Name} is not on sale");
            }

            Change(order, target => target.ItemList.Add(new FrontProductItem(id, product, amount, price ?? product.Price, Enumerable.Empty<FrontModifierItem>())));
        }

        public void DeleteOrderItem(IOrderStub order, IOrderRootItem item) =>
            Change(order, target =>
            {
                if (target.ItemList.RemoveAll(existing => existing.Id == item.Id) == 0)
                {
                    throw new EntityNotFoundException($"Order item {item.Id} not found");
                }
            });

        public void AddExternalPaymentItem(decimal sum, bool isProcessed, ExternalPaymentItemAdditionalData additionalData, object paymentItemAdditionalData, IPaymentType paymentType, IOrderStub order)
        {
            if (paymentType == null)
            {
                throw new ArgumentNullException(nameof(paymentType));
            }

            Change(order, target => target.PaymentList.Add(new FrontPaymentItem(paymentType, sum, true)));
        }

        public void DeleteExternalPaymentItem(IPaymentItem item, IOrderStub order) =>
            Change(order, target =>
            {
                if (target.PaymentList.RemoveAll(existing => existing.Id == item.Id && existing.IsExternal) == 0)
                {
                    throw new EntityNotFoundException($"External payment {item.Id} not found");
                }
            });

        public void CreateClient(Guid id, string name, List<PhoneDto> phones, string cardNumber, DateTime dateCreated) =>
            _changes.Add(() => _front.ClientList.Add(new FrontClient(id, name, cardNumber, phones.Select(phone => new FrontPhone(phone.PhoneValue, phone.IsMain)))));

        /// <summary> Applies every change, under the front's lock. </summary>
        public void Apply()
        {
            foreach (var change in _changes)
            {
                change();
            }
        }

        private void Change(IOrderStub order, Action<FrontOrder> change)
        {
            OrderIds.Add(order.Id);
            _changes.Add(() => change(_front.Find(order.Id)));
        }
    }
}
