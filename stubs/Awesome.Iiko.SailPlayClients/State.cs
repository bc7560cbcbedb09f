// Stand-in for the SailPlay client library (Awesome.Iiko.SailPlayClients): the state of the local SailPlay service.
using System;
using System.Collections.Generic;
using Awesome.Iiko.SailPlayClients.Enums;
using Awesome.Iiko.SailPlayClients.Models;
using Awesome.Iiko.SailPlayClients.ResponceContent;

namespace Awesome.Iiko.SailPlayClients.Service
{
    /// <summary>Everything the service knows; stored as one JSON file.</summary>
    public class SailPlayState
    {
        /// <summary>Percent of the paid sum accrued as points.</summary>
        public int AccrualPercent { get; set; } = 5;

        /// <summary>Percent of the cart sum that points may pay at most.</summary>
        public int MaxWriteOffPercent { get; set; } = 50;

        public List<SailPlayUser> Users { get; set; } = new List<SailPlayUser>();

        public List<SailPlayPromocode> Promocodes { get; set; } = new List<SailPlayPromocode>();

        public List<SailPlayPurchase> Purchases { get; set; } = new List<SailPlayPurchase>();

        public List<SailPlayCalc> Calcs { get; set; } = new List<SailPlayCalc>();

        public List<SailPlaySms> Sms { get; set; } = new List<SailPlaySms>();
    }

    /// <summary>A registered guest.</summary>
    public class SailPlayUser
    {
        public string Phone { get; set; }

        public string CardNumber { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string MiddleName { get; set; }

        public DateTime? BirthDate { get; set; }

        public Gender Sex { get; set; }

        public int Points { get; set; }

        public List<HistoryRow> History { get; set; } = new List<HistoryRow>();

        public List<UserTagEvent> Tags { get; set; } = new List<UserTagEvent>();

        public Dictionary<string, string> CustomVars { get; set; } = new Dictionary<string, string>();

        public List<MarketingActionItem> MarketingActions { get; set; } = new List<MarketingActionItem>();

        public List<MarketingActionInfo> ActionsBalance { get; set; } = new List<MarketingActionInfo>();

        /// <summary>SKUs of the guest's favourite dishes.</summary>
        public List<string> FavouriteDish { get; set; } = new List<string>();

        /// <summary>SKUs of the dishes recommended to the guest.</summary>
        public List<string> RecommendedDish { get; set; } = new List<string>();

        /// <summary>SKUs of the guest's bonus dishes.</summary>
        public List<string> BonusDish { get; set; } = new List<string>();
    }

    /// <summary>A promo code: a discount on every position and an optional gift.</summary>
    public class SailPlayPromocode
    {
        public string Code { get; set; }

        public decimal DiscountPercent { get; set; }

        public Guid? GiftSku { get; set; }

        public decimal GiftPrice { get; set; }
    }

    /// <summary>A recorded purchase.</summary>
    public class SailPlayPurchase
    {
        public string OrderNum { get; set; }

        /// <summary>The guest's phone; null for an anonymous purchase.</summary>
        public string Phone { get; set; }

        public int? CalcId { get; set; }

        public List<CartPosition> Positions { get; set; } = new List<CartPosition>();

        public List<string> Promocodes { get; set; } = new List<string>();

        public int PointsWrittenOff { get; set; }

        public int PointsAccrued { get; set; }

        public PurchaseAttributes Attributes { get; set; }

        public DateTimeOffset Date { get; set; }
    }

    /// <summary>A recorded cart calculation.</summary>
    public class SailPlayCalc
    {
        public int Id { get; set; }

        public string Phone { get; set; }

        public List<CartPosition> Positions { get; set; } = new List<CartPosition>();

        public List<string> Promocodes { get; set; } = new List<string>();
    }

    /// <summary>A sent SMS.</summary>
    public class SailPlaySms
    {
        public string Phone { get; set; }

        public string Text { get; set; }

        public DateTimeOffset Date { get; set; }
    }
}
