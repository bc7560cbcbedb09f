// Stand-in for the SailPlay client library (Awesome.Iiko.SailPlayClients): configuration and data models.
using System;
using System.Collections.Generic;
using Awesome.Iiko.SailPlayClients.Enums;
using Awesome.Iiko.SailPlayClients.ResponceContent;

namespace Awesome.Iiko.SailPlayClients.Models
{
    /// <summary>Connection settings of the SailPlay clients; Server is the path of the service's JSON state file.</summary>
    public class SailPlayConfig
    {
        public string PinCode { get; set; }

        public string Server { get; set; }

        public string StoreDepartmentId { get; set; }

        public string StoreDepartmentKey { get; set; }
    }

    /// <summary>A guest's profile as the service answers it.</summary>
    public class UserData : StatusResponceContent
    {
        public string Phone { get; set; }

        /// <summary>The guest's loyalty card number.</summary>
        public string OriginUserId { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string MiddleName { get; set; }

        public DateTime? BirthDate { get; set; }

        public Gender Sex { get; set; }

        public UserPoints Points { get; set; }

        public List<HistoryRow> History { get; set; }
    }

    /// <summary>A guest's point balance.</summary>
    public class UserPoints
    {
        public int Confirmed { get; set; }
    }

    /// <summary>One entry of a guest's history.</summary>
    public class HistoryRow
    {
        public string Name { get; set; }

        public string Action { get; set; }

        public DateTimeOffset ActionDate { get; set; }

        public string OrderNum { get; set; }

        public int PointsDelta { get; set; }

        public int DebitedPointsDelta { get; set; }

        public decimal Price { get; set; }
    }

    /// <summary>A cart line sent to the service.</summary>
    public class Product
    {
        public int Id { get; set; }

        public string Sku { get; set; }

        public decimal Quantity { get; set; }

        public decimal Price { get; set; }

        public bool IsModifer { get; set; }

        public int? ParentPositionNum { get; set; }
    }

    /// <summary>A calculated cart line: the price before and after the discounts.</summary>
    public class CartPosition
    {
        public decimal Price { get; set; }

        public decimal NewPrice { get; set; }

        public Product Product { get; set; }
    }

    /// <summary>A calculated cart.</summary>
    public class Cart
    {
        public List<CartPosition> Positions { get; set; }

        public Dictionary<string, string> TextBlocks { get; set; }

        public int TotalPoints { get; set; }

        public int TotalDiscountPointsMaxForUser { get; set; }
    }

    /// <summary>A gift product granted by a calculation.</summary>
    public class Gift
    {
        public Guid Sku { get; set; }

        public decimal Price { get; set; }
    }

    /// <summary>Additional attributes of a purchase.</summary>
    public class PurchaseAttributes
    {
        public string PaymentType { get; set; }

        public string DeliveryType { get; set; }

        public DateTime OpenDateTime { get; set; }

        public DateTime? CloseDateTime { get; set; }

        public Guid? CashierId { get; set; }

        public Guid? WaiterId { get; set; }

        public int? BeforeTotalPoints { get; set; }

        public string NotDiscount { get; set; }

        public string Timeout { get; set; }
    }

    /// <summary>A guest's dish attributes.</summary>
    public class UserAttributesResult
    {
        public List<UserAttributesResultValue> FavouriteDish { get; set; }

        public List<UserAttributesResultValue> RecommendedDish { get; set; }

        public List<UserAttributesResultValue> BonusDish { get; set; }
    }

    /// <summary>One attribute value: comma separated SKUs.</summary>
    public class UserAttributesResultValue
    {
        public string Value { get; set; }
    }
}
