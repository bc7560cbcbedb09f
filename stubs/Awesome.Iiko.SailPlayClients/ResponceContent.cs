// Stand-in for the SailPlay client library (Awesome.Iiko.SailPlayClients): response contents.
using System.Collections.Generic;
using Awesome.Iiko.SailPlayClients.Enums;
using Awesome.Iiko.SailPlayClients.Models;

namespace Awesome.Iiko.SailPlayClients.ResponceContent
{
    /// <summary>Service-level status of a response.</summary>
    public class StatusResponceContent
    {
        public ResponceStatus Status { get; set; }

        public string Message { get; set; }
    }

    /// <summary>Answer to a purchase creation.</summary>
    public class PurchaseResponceContent : StatusResponceContent
    {
    }

    /// <summary>Answer to a purchase deletion.</summary>
    public class DeletedPurchaseResponceContent : StatusResponceContent
    {
    }

    /// <summary>Answer to a cart calculation.</summary>
    public class CalcResponceContent : StatusResponceContent
    {
        public Cart Cart { get; set; }

        public List<Gift> Gifts { get; set; }

        /// <summary>The gifts as an array, empty when there are none.</summary>
        public Gift[] GetGifts()
        {
            return Gifts?.ToArray() ?? new Gift[0];
        }
    }

    /// <summary>A guest's tags.</summary>
    public class UserTagsResponceContent : StatusResponceContent
    {
        public List<UserTagEvent> Events { get; set; }
    }

    /// <summary>One tag of a guest.</summary>
    public class UserTagEvent
    {
        public string Name { get; set; }

        public string Kind { get; set; }

        public bool IsChainsEvent { get; set; }

        public bool IsCampaignsEvent { get; set; }
    }

    /// <summary>A guest's remaining privileges.</summary>
    public class ActionsBalanceResponceContent : StatusResponceContent
    {
        public List<MarketingActionInfo> MarketingActionInfo { get; set; }
    }

    /// <summary>What is left of one privilege.</summary>
    public class MarketingActionInfo
    {
        public string Name { get; set; }

        public decimal? RemainingCount { get; set; }

        public decimal? RemainingDiscount { get; set; }

        public decimal? RemainingQuantity { get; set; }
    }

    /// <summary>A guest's marketing actions.</summary>
    public class MarketingActionsResponceContent : StatusResponceContent
    {
        public List<MarketingActionItem> MarketingActions { get; set; }
    }

    /// <summary>One marketing action.</summary>
    public class MarketingActionItem
    {
        public string Name { get; set; }

        public int Status { get; set; }

        public Dictionary<string, string> Attributes { get; set; }
    }

    /// <summary>A guest's dish attributes.</summary>
    public class UserAttributesResponceContent : StatusResponceContent
    {
        public UserAttributesResult Result { get; set; }
    }
}
