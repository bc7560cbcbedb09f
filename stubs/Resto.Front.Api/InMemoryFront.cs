// Stand-in for the iikoFront host (not rebuilt): an in-memory front that lets a plug-in run and plays the host for
// tests and the example. It holds users, payment types, products, clients and orders, applies edit sessions when they
// are submitted, records the messages and popups it is asked to show, and performs the host's actions on orders.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Authentication;
using System.Xml.Linq;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Devices;
using Resto.Front.Api.OperationContexts;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.Host
{
    public sealed class InMemoryFront : INotificationService, IPluginIntegrationService, IServiceProvider, ILog, IDisposable
    {
        private const int ChequeWidth = 40;

        internal readonly object Sync = new object();
        internal readonly List<FrontUser> UserList = new List<FrontUser>();
        internal readonly List<FrontPaymentType> PaymentTypeList = new List<FrontPaymentType>();
        internal readonly List<FrontProduct> ProductList = new List<FrontProduct>();
        internal readonly List<FrontClient> ClientList = new List<FrontClient>();
        internal readonly List<FrontOrder> OrderList = new List<FrontOrder>();
        internal readonly List<IChequeTaskProcessor> Processors = new List<IChequeTaskProcessor>();

        private readonly string _configsDirectory;
        private readonly HostEvent<EntityChangedEventArgs<IOrder>> _orderChanged = new HostEvent<EntityChangedEventArgs<IOrder>>();
        private readonly HostEvent<EntityChangedEventArgs<IDeliveryOrder>> _deliveryOrderChanged = new HostEvent<EntityChangedEventArgs<IDeliveryOrder>>();
        private readonly HostEvent<(IOrder, IUser, IViewManager)> _beforeDeleteOrder = new HostEvent<(IOrder, IUser, IViewManager)>();
        private readonly HostEvent<(IOrder, Guid, IUser)> _orderStorned = new HostEvent<(IOrder, Guid, IUser)>();
        private readonly HostEvent<(IOrder, IPointOfSale, IOperationService, IViewManager, INavigatingToPaymentScreenOperationContext)> _navigatingToPaymentScreen =
            new HostEvent<(IOrder, IPointOfSale, IOperationService, IViewManager, INavigatingToPaymentScreenOperationContext)>();

        /// <summary> Makes the front and sets Resto.Front.Api.PluginContext, as the host does before it creates a plug-in. </summary>
        public InMemoryFront(string configsDirectory)
        {
            _configsDirectory = configsDirectory;
            Operations = new FrontOperationService(this, false);
            ScreenOperations = new FrontOperationService(this, true);
            ViewManager = new FrontViewManager(this);

            PluginContext.Log = this;
            PluginContext.Operations = Operations;
            PluginContext.Services = this;
            PluginContext.Notifications = this;
            PluginContext.Integration = this;
        }

        /// <summary> The operation service the host hands to any plug-in. </summary>
        public IOperationService Operations { get; }

        /// <summary> The operation service of the screen: the only one that may edit the order on the screen. </summary>
        public IOperationService ScreenOperations { get; }

        public IViewManager ViewManager { get; }

        /// <summary> The order the host has on the screen, if any. </summary>
        public IOrder OrderOnScreen { get; set; }

        /// <summary> The messages the host was asked to show, as "Error: text", "Notification: text", "Warning: text". </summary>
        public List<string> Messages { get; } = new List<string>();

        /// <summary> The popups the host showed. </summary>
        public List<string> Popups { get; } = new List<string>();

        /// <summary> The cashier's answer to yes/no popups. </summary>
        public bool YesNoAnswer { get; set; }

        /// <summary> What the cashier types on the next keyboard dialogs; none left means cancel. </summary>
        public Queue<string> KeyboardInput { get; } = new Queue<string>();

        public IObservable<EntityChangedEventArgs<IOrder>> OrderChanged => _orderChanged;
        public IObservable<EntityChangedEventArgs<IDeliveryOrder>> DeliveryOrderChanged => _deliveryOrderChanged;
        public IObservable<(IOrder order, IUser user, IViewManager viewManager)> BeforeDeleteOrder => _beforeDeleteOrder;
        public IObservable<(IOrder order, Guid orderId, IUser user)> OrderStorned => _orderStorned;
        public IObservable<(IOrder order, IPointOfSale pos, IOperationService operationService, IViewManager viewManager, INavigatingToPaymentScreenOperationContext context)> NavigatingToPaymentScreen => _navigatingToPaymentScreen;

        public string GetConfigsDirectoryPath() => _configsDirectory;

        public object GetService(Type serviceType) => serviceType.IsInstanceOfType(Operations) ? Operations : serviceType.IsInstanceOfType(this) ? this : null;

        public IUser AddUser(string name, string pin) => Add(UserList, new FrontUser(name, pin));

        public IPaymentType AddPaymentType(string name, PaymentTypeKind kind, string paymentSystemKey = null) => Add(PaymentTypeList, new FrontPaymentType(name, kind, paymentSystemKey));

        public IProduct AddProduct(string name, decimal price, bool isActive = true) => Add(ProductList, new FrontProduct(name, price, isActive));

        /// <summary> Adds a client; the first phone is the main one. </summary>
        public IClient AddClient(string name, string cardNumber, params string[] phones) =>
            Add(ClientList, new FrontClient(Guid.NewGuid(), name, cardNumber, phones.Select((phone, index) => new FrontPhone(phone, index == 0))));

        public FrontOrder AddOrder(int number, IUser cashier, IUser waiter = null) => Add(OrderList, new FrontOrder(Sync, number, cashier, waiter, null));

        public FrontDeliveryOrder AddDeliveryOrder(int number, IUser cashier, string originName, IClient client, OrderServiceType orderServiceType = OrderServiceType.DeliveryByCourier) =>
            Add(OrderList, new FrontDeliveryOrder(Sync, number, cashier, originName, client, orderServiceType));

        /// <summary> Closes the order: status Closed, then OrderChanged (DeliveryOrderChanged for a delivery). </summary>
        public void CloseOrder(IOrder order)
        {
            lock (Sync)
            {
                var frontOrder = Find(order.Id);
                frontOrder.Status = OrderStatus.Closed;
                frontOrder.CloseTime = DateTime.Now;
            }

            RaiseChanged(order.Id);
        }

        /// <summary> Raises the change of an order that the host made (OrderChanged, or DeliveryOrderChanged for a delivery). </summary>
        public void RaiseChanged(Guid orderId)
        {
            var order = Find(orderId).Snapshot();
            if (order is FrontDeliveryOrder delivery)
            {
                _deliveryOrderChanged.Raise(new EntityChangedEventArgs<IDeliveryOrder>(delivery, EntityEventType.Updated));
            }
            else
            {
                _orderChanged.Raise(new EntityChangedEventArgs<IOrder>(order, EntityEventType.Updated));
            }
        }

        /// <summary> Stornos a closed order. </summary>
        public void StornoOrder(IOrder order, IUser user)
        {
            var storned = Find(order.Id);
            lock (Sync)
            {
                storned.IsStorned = true;
            }

            _orderStorned.Raise((storned.Snapshot(), order.Id, user));
        }

        /// <summary> Deletes an order unless a BeforeDeleteOrder subscriber cancels it with OperationCanceledException. </summary>
        /// <returns> Whether the order was deleted </returns>
        public bool DeleteOrder(IOrder order, IUser user)
        {
            try
            {
                _beforeDeleteOrder.Raise((Find(order.Id).Snapshot(), user, ViewManager));
            }
            catch (OperationCanceledException)
            {
                return false;
            }

            lock (Sync)
            {
                Find(order.Id).Status = OrderStatus.Deleted;
            }

            return true;
        }

        /// <summary> Puts the order on the screen and opens its payment screen. </summary>
        public void OpenPaymentScreen(IOrder order)
        {
            OrderOnScreen = order;
            _navigatingToPaymentScreen.Raise((Find(order.Id).Snapshot(), new PointOfSale(), ScreenOperations, ViewManager, new PaymentScreenContext()));
        }

        /// <summary> Prints the order's cheque: asks every registered cheque processor and gives back what they add after it, as text lines. </summary>
        public List<string> PrintCheque(IOrder order)
        {
            List<IChequeTaskProcessor> processors;
            lock (Sync)
            {
                processors = Processors.ToList();
            }

            var lines = new List<string>();
            foreach (var processor in processors)
            {
                var result = processor.BeforeDoCheckAction(new ChequeTask { OrderId = order.Id }, new CashRegister(), new CashRegisterChequeExtensions(), ViewManager);
                foreach (var document in result?.AfterCheque ?? Enumerable.Empty<Data.Print.Document>())
                {
                    Render(document.Markup, lines);
                }
            }

            return lines;
        }

        public void Dispose()
        {
            PluginContext.Log = null;
            PluginContext.Operations = null;
            PluginContext.Services = null;
            PluginContext.Notifications = null;
            PluginContext.Integration = null;
        }

        /// <summary> The order itself, as the front changes it (plug-ins get snapshots). </summary>
        internal FrontOrder Find(Guid orderId)
        {
            lock (Sync)
            {
                return OrderList.FirstOrDefault(order => order.Id == orderId)
                    ?? throw new Exceptions.EntityNotFoundException($"Order {orderId} not found");
            }
        }

        internal ICredentials Authenticate(string pin)
        {
            lock (Sync)
            {
                return UserList.FirstOrDefault(user => user.Pin == pin) ?? throw new AuthenticationException("No user has this PIN");
            }
        }

        internal void AddMessage(string kind, string message)
        {
            lock (Sync)
            {
                Messages.Add($"{kind}: {message}");
            }
        }

        internal void AddPopup(string text)
        {
            lock (Sync)
            {
                Popups.Add(text);
            }
        }

        private T Add<T, TList>(List<TList> list, T value) where T : TList
        {
            lock (Sync)
            {
                list.Add(value);
            }

            return value;
        }

        private static void Render(XElement element, List<string> lines)
        {
            switch (element.Name.LocalName)
            {
                case "line":
                    lines.Add(new string('-', ChequeWidth));
                    break;
                case "np":
                    lines.Add(string.Empty);
                    break;
                case "pair":
                    var left = (string)element.Attribute("left") ?? string.Empty;
                    var right = (string)element.Attribute("right") ?? string.Empty;
                    lines.Add(left + new string(' ', Math.Max(1, ChequeWidth - left.Length - right.Length)) + right);
                    break;
                default:
                    if (element.HasElements)
                    {
                        foreach (var child in element.Elements())
                        {
                            Render(child, lines);
                        }
                    }
                    else
                    {
                        lines.Add(element.Value);
                    }

                    break;
            }
        }

        private sealed class PointOfSale : IPointOfSale
        {
        }

        private sealed class PaymentScreenContext : INavigatingToPaymentScreenOperationContext
        {
        }

        private sealed class CashRegister : ICashRegisterInfo
        {
        }
    }

    /// <summary> An event of the host: every subscriber is called in turn on the raising thread, and what one throws reaches the host. </summary>
    internal sealed class HostEvent<T> : IObservable<T>
    {
        private readonly List<IObserver<T>> _observers = new List<IObserver<T>>();

        public IDisposable Subscribe(IObserver<T> observer)
        {
            lock (_observers)
            {
                _observers.Add(observer);
            }

            return new Unsubscriber(() =>
            {
                lock (_observers)
                {
                    _observers.Remove(observer);
                }
            });
        }

        public void Raise(T value)
        {
            IObserver<T>[] observers;
            lock (_observers)
            {
                observers = _observers.ToArray();
            }

            foreach (var observer in observers)
            {
                observer.OnNext(value);
            }
        }
    }

    internal sealed class Unsubscriber : IDisposable
    {
        private Action _dispose;

        public Unsubscriber(Action dispose)
        {
            _dispose = dispose;
        }

        public void Dispose()
        {
            _dispose?.Invoke();
            _dispose = null;
        }
    }

    internal sealed class FrontViewManager : IViewManager
    {
        private readonly InMemoryFront _front;

        public FrontViewManager(InMemoryFront front)
        {
            _front = front;
        }

        public void ShowErrorPopup(string message) => _front.AddPopup(message);

        public bool ShowYesNoPopup(string title, string message)
        {
            _front.AddPopup($"{title}: {message}");
            return _front.YesNoAnswer;
        }

        public string ShowKeyboard(string title, string initialText, int maxTextLength)
        {
            lock (_front.Sync)
            {
                if (_front.KeyboardInput.Count == 0)
                {
                    return null;
                }

                var text = _front.KeyboardInput.Dequeue();
                return text.Length > maxTextLength ? text.Substring(0, maxTextLength) : text;
            }
        }
    }
}
