// Stand-in for the iikoFront host (not rebuilt): the in-memory entities the front holds and hands to plug-ins.
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;

namespace Resto.Front.Api.Host
{
    public sealed class FrontUser : IUser, ICredentials
    {
        internal FrontUser(string name, string pin)
        {
            Name = name;
            Pin = pin;
        }

        public Guid Id { get; } = Guid.NewGuid();
        public string Name { get; }
        internal string Pin { get; }
    }

    public sealed class FrontProduct : IProduct
    {
        internal FrontProduct(string name, decimal price, bool isActive)
        {
            Name = name;
            Price = price;
            IsActive = isActive;
        }

        public Guid Id { get; } = Guid.NewGuid();
        public string Name { get; }
        public decimal Price { get; }
        public bool IsActive { get; }
    }

    public sealed class FrontPaymentType : IPaymentType
    {
        internal FrontPaymentType(string name, PaymentTypeKind kind, string paymentSystemKey)
        {
            Name = name;
            Kind = kind;
            PaymentSystemKey = paymentSystemKey;
        }

        public Guid Id { get; } = Guid.NewGuid();
        public string Name { get; }
        public PaymentTypeKind Kind { get; }
        public string PaymentSystemKey { get; }
    }

    public sealed class FrontPhone : IPhone
    {
        internal FrontPhone(string value, bool isMain)
        {
            Value = value;
            IsMain = isMain;
        }

        public string Value { get; }
        public bool IsMain { get; }
    }

    public sealed class FrontClient : IClient
    {
        internal FrontClient(Guid id, string name, string cardNumber, IEnumerable<FrontPhone> phones)
        {
            Id = id;
            Name = name;
            CardNumber = cardNumber;
            Phones = phones.ToList();
        }

        public Guid Id { get; }
        public string Name { get; }
        public string CardNumber { get; }
        public IReadOnlyList<IPhone> Phones { get; }
    }

    public sealed class FrontGuest : IGuest
    {
        internal FrontGuest(string name)
        {
            Name = name;
        }

        public Guid Id { get; } = Guid.NewGuid();
        public string Name { get; }
    }

    public sealed class FrontPaymentItem : IPaymentItem
    {
        internal FrontPaymentItem(IPaymentType type, decimal sum, bool isExternal)
        {
            Type = type;
            Sum = sum;
            IsExternal = isExternal;
        }

        public Guid Id { get; } = Guid.NewGuid();
        public IPaymentType Type { get; }
        public decimal Sum { get; }
        public bool IsExternal { get; }
    }

    public sealed class FrontModifierItem : IOrderModifierItem
    {
        internal FrontModifierItem(IProduct product, decimal amount)
        {
            Product = product;
            Amount = amount;
        }

        public Guid Id { get; } = Guid.NewGuid();
        public IProduct Product { get; }
        public decimal Amount { get; }
        public decimal ResultSum => Product.Price * Amount;
    }

    public sealed class FrontProductItem : IOrderProductItem
    {
        internal FrontProductItem(Guid id, IProduct product, decimal amount, decimal price, IEnumerable<FrontModifierItem> modifiers)
        {
            Id = id;
            Product = product;
            Amount = amount;
            Price = price;
            AssignedModifiers = modifiers.ToList();
        }

        public Guid Id { get; }
        /// <summary>
        /// Deleted is fixed at false in this stub, and the service and compound items below do the
        /// same, so the Deleted filter in FrontOrder.ResultSum never drops an item here. In
        /// iikoFront, an item removed from an order can stay in the order's item list with Deleted
        /// set to true.
        /// </summary>
        public bool Deleted => false;
        public IProduct Product { get; }
        public decimal Amount { get; }
        public decimal Price { get; }
        public decimal ResultSum => Price * Amount;
        public IReadOnlyList<IOrderModifierItem> AssignedModifiers { get; }
    }

    public sealed class FrontServiceItem : IOrderServiceItem
    {
        internal FrontServiceItem(IProduct service)
        {
            Service = service;
        }

        public Guid Id { get; } = Guid.NewGuid();
        public bool Deleted => false;
        public IProduct Service { get; }
        public decimal ResultSum => Service.Price;
    }

    /// <summary> One half of a compound item (e.g. a pizza of two halves): each half costs its share of its product's price. </summary>
    public sealed class FrontCompoundComponent : IOrderCompoundItemComponent
    {
        internal FrontCompoundComponent(IProduct product, decimal sum, IEnumerable<FrontModifierItem> modifiers)
        {
            Product = product;
            ResultSum = sum;
            Modifiers = modifiers.ToList();
        }

        public Guid Id { get; } = Guid.NewGuid();
        public IProduct Product { get; }
        public decimal ResultSum { get; }
        public IReadOnlyList<IOrderModifierItem> Modifiers { get; }
    }

    public sealed class FrontCompoundItem : IOrderCompoundItem
    {
        internal FrontCompoundItem(decimal amount, FrontCompoundComponent primary, FrontCompoundComponent secondary, IEnumerable<FrontModifierItem> commonModifiers)
        {
            Amount = amount;
            PrimaryComponent = primary;
            SecondaryComponent = secondary;
            CommonModifiers = commonModifiers.ToList();
        }

        public Guid Id { get; } = Guid.NewGuid();
        public bool Deleted => false;
        public decimal Amount { get; }
        public IOrderCompoundItemComponent PrimaryComponent { get; }
        public IOrderCompoundItemComponent SecondaryComponent { get; }
        public IReadOnlyList<IOrderModifierItem> CommonModifiers { get; }
    }

    public sealed class FrontOrderType : IOrderType
    {
        internal FrontOrderType(OrderServiceType orderServiceType)
        {
            OrderServiceType = orderServiceType;
        }

        public OrderServiceType OrderServiceType { get; }
    }

    /// <summary> A hall order the front holds; the lists answer copies, changed only by the front. </summary>
    public class FrontOrder : IOrder
    {
        internal readonly object Sync;
        internal List<IOrderRootItem> ItemList = new List<IOrderRootItem>();
        internal List<IPaymentItem> PaymentList = new List<IPaymentItem>();
        internal List<IGuest> GuestList = new List<IGuest>();
        internal List<Guid?> CustomerIdList = new List<Guid?>();
        internal Dictionary<string, string> ExternalDataValues = new Dictionary<string, string>();

        internal FrontOrder(object sync, int number, IUser cashier, IUser waiter, string originName)
        {
            Sync = sync;
            Number = number;
            Cashier = cashier;
            Waiter = waiter;
            OriginName = originName;
            GuestList.Add(new FrontGuest("Guest 1"));
        }

        public Guid Id { get; } = Guid.NewGuid();
        public int Number { get; }
        public string OriginName { get; }
        public OrderStatus Status { get; internal set; } = OrderStatus.New;
        public bool IsStorned { get; internal set; }
        public DateTime OpenTime { get; } = DateTime.Now;
        public DateTime? CloseTime { get; internal set; }
        public IUser Cashier { get; }
        public IUser Waiter { get; }

        public decimal ResultSum
        {
            get
            {
                lock (Sync)
                {
                    return ItemList.Where(item => !item.Deleted).Sum(ItemSum);
                }
            }
        }

        public IReadOnlyList<IGuest> Guests => Copy(GuestList);
        public IReadOnlyList<IOrderRootItem> Items => Copy(ItemList);
        public IReadOnlyList<IPaymentItem> Payments => Copy(PaymentList);
        public IReadOnlyList<Guid?> CustomerIds => Copy(CustomerIdList);

        /// <summary> The order's external data as the plug-ins stored it (key, JSON). </summary>
        public IReadOnlyDictionary<string, string> ExternalData
        {
            get
            {
                lock (Sync)
                {
                    return new Dictionary<string, string>(ExternalDataValues);
                }
            }
        }

        /// <summary> Takes a product item with its modifiers (the host's cashier adding a dish). </summary>
        public IOrderProductItem AddProduct(IProduct product, decimal amount, params IProduct[] modifiers)
        {
            return AddProduct(product, amount, product.Price, modifiers);
        }

        /// <summary> Takes a product item at a price of its own. </summary>
        public IOrderProductItem AddProduct(IProduct product, decimal amount, decimal price, params IProduct[] modifiers)
        {
            var item = new FrontProductItem(Guid.NewGuid(), product, amount, price, modifiers.Select(modifier => new FrontModifierItem(modifier, amount)));
            Add(ItemList, item);
            return item;
        }

        /// <summary> Takes a service item. </summary>
        public IOrderServiceItem AddService(IProduct service)
        {
            var item = new FrontServiceItem(service);
            Add(ItemList, item);
            return item;
        }

        /// <summary> Takes a compound item of one or two halves, each with its modifiers, and modifiers common to both. </summary>
        public IOrderCompoundItem AddCompound(decimal amount, IProduct primary, IProduct secondary, IProduct[] primaryModifiers, IProduct[] commonModifiers)
        {
            var parts = secondary == null ? 1 : 2;
            FrontCompoundComponent Component(IProduct product, IProduct[] modifiers) =>
                new FrontCompoundComponent(product, product.Price * amount / parts, (modifiers ?? new IProduct[0]).Select(modifier => new FrontModifierItem(modifier, amount)));

            var item = new FrontCompoundItem(
                amount,
                Component(primary, primaryModifiers),
                secondary == null ? null : Component(secondary, null),
                (commonModifiers ?? new IProduct[0]).Select(modifier => new FrontModifierItem(modifier, amount)));
            Add(ItemList, item);
            return item;
        }

        /// <summary> Takes a payment (the cashier's, not external). </summary>
        public IPaymentItem AddPayment(IPaymentType type, decimal sum)
        {
            var payment = new FrontPaymentItem(type, sum, false);
            Add(PaymentList, payment);
            return payment;
        }

        /// <summary> Binds a client to the order. </summary>
        public void AddCustomer(IClient client)
        {
            Add(CustomerIdList, client.Id);
        }

        /// <summary> A copy of the order as it is now: what the host hands to plug-ins. </summary>
        internal FrontOrder Snapshot()
        {
            lock (Sync)
            {
                var copy = (FrontOrder)MemberwiseClone();
                copy.ItemList = ItemList.ToList();
                copy.PaymentList = PaymentList.ToList();
                copy.GuestList = GuestList.ToList();
                copy.CustomerIdList = CustomerIdList.ToList();
                copy.ExternalDataValues = new Dictionary<string, string>(ExternalDataValues);
                return copy;
            }
        }

        internal static decimal ItemSum(IOrderRootItem item)
        {
            switch (item)
            {
                case IOrderProductItem product:
                    return product.ResultSum + product.AssignedModifiers.Sum(modifier => modifier.ResultSum);
                case IOrderServiceItem service:
                    return service.ResultSum;
                case IOrderCompoundItem compound:
                    return new[] { compound.PrimaryComponent, compound.SecondaryComponent }
                        .Where(component => component != null)
                        .Sum(component => component.ResultSum + component.Modifiers.Sum(modifier => modifier.ResultSum))
                        + compound.CommonModifiers.Sum(modifier => modifier.ResultSum);
                default:
                    return 0;
            }
        }

        private void Add<T>(List<T> list, T value)
        {
            lock (Sync)
            {
                list.Add(value);
            }
        }

        private IReadOnlyList<T> Copy<T>(List<T> list)
        {
            lock (Sync)
            {
                return list.ToList();
            }
        }
    }

    /// <summary> A delivery order: the delivery is known by the order's id. </summary>
    public sealed class FrontDeliveryOrder : FrontOrder, IDeliveryOrder
    {
        internal FrontDeliveryOrder(object sync, int number, IUser cashier, string originName, IClient client, OrderServiceType orderServiceType)
            : base(sync, number, cashier, null, originName)
        {
            Client = client;
            OrderType = new FrontOrderType(orderServiceType);
        }

        public Guid DeliveryId => Id;
        public IOrderType OrderType { get; }
        public IClient Client { get; }
    }
}
