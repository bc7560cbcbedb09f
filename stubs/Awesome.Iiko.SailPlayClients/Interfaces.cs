// Stand-in for the SailPlay client library (Awesome.Iiko.SailPlayClients): client interfaces.
using System.Collections.Generic;
using Awesome.Iiko.SailPlayClients.Models;
using Awesome.Iiko.SailPlayClients.Params;
using Awesome.Iiko.SailPlayClients.ResponceContent;
using RestSharp;

namespace Awesome.Iiko.SailPlayClients.Interfaces
{
    /// <summary>Guest calls.</summary>
    public interface IUserClient
    {
        RestResponse<UserData> GetUserInfo(KeyValuePair<UserIdParam, object> user, int history = 0);

        RestResponse<UserTagsResponceContent> GetUserTags(KeyValuePair<UserIdParam, object> user);

        RestResponse<ActionsBalanceResponceContent> GetUserActionsBalance(KeyValuePair<UserIdParam, object> user);

        RestResponse<MarketingActionsResponceContent> GetMarketingActions(string phone);

        RestResponse<UserAttributesResponceContent> GetUserAttributes(string phone);

        RestResponse<StatusResponceContent> AddCustomVar(string phone, string name, string value);

        RestResponse<UserData> CreateUser(Dictionary<UserIdParam, object> user);

        RestResponse<UserData> MergeUsers(KeyValuePair<FromUserParam, object> from, KeyValuePair<ToUserParam, object> to);

        RestResponse<UserData> UpdateUser(KeyValuePair<UserIdParam, object> user, Dictionary<UpdateUserParam, object> fields);
    }

    /// <summary>Purchase and calculation calls.</summary>
    public interface IPurchaseClient
    {
        RestResponse<PurchaseResponceContent> CreatePurchase(Dictionary<CreatePurchaseParam, object> purchase, KeyValuePair<UserIdParam, object> user);

        RestResponse<DeletedPurchaseResponceContent> DeletePurchase(string orderNum);

        RestResponse<CalcResponceContent> Calc(Dictionary<CalcParam, object> calc);
    }

    /// <summary>Promo code calls.</summary>
    public interface IPromocodeClient
    {
        /// <summary>Checks a promo code; phone may be null.</summary>
        RestResponse<StatusResponceContent> CheckPromocode(string promocode, string phone);
    }

    /// <summary>SMS calls.</summary>
    public interface ISenderClient
    {
        RestResponse<StatusResponceContent> SendSms(string phone, string text);
    }
}
