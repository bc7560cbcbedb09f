// Stand-in for the SailPlay client library (Awesome.Iiko.SailPlayClients): clients answering from the local SailPlay service.
using System.Collections.Generic;
using Awesome.Iiko.SailPlayClients.Interfaces;
using Awesome.Iiko.SailPlayClients.Models;
using Awesome.Iiko.SailPlayClients.Params;
using Awesome.Iiko.SailPlayClients.ResponceContent;
using Awesome.Iiko.SailPlayClients.Service;
using RestSharp;

namespace Awesome.Iiko.SailPlayClients.Clients
{
    /// <summary>Guest calls.</summary>
    public class UserClient : IUserClient
    {
        private readonly SailPlayConfig _config;

        public UserClient(SailPlayConfig config)
        {
            _config = config;
        }

        public RestResponse<UserData> GetUserInfo(KeyValuePair<UserIdParam, object> user, int history = 0)
        {
            return SailPlayService.Handle(_config.Server, state => SailPlayService.GetUserInfo(state, user, history));
        }

        public RestResponse<UserTagsResponceContent> GetUserTags(KeyValuePair<UserIdParam, object> user)
        {
            return SailPlayService.Handle(_config.Server, state => SailPlayService.GetUserTags(state, user));
        }

        public RestResponse<ActionsBalanceResponceContent> GetUserActionsBalance(KeyValuePair<UserIdParam, object> user)
        {
            return SailPlayService.Handle(_config.Server, state => SailPlayService.GetUserActionsBalance(state, user));
        }

        public RestResponse<MarketingActionsResponceContent> GetMarketingActions(string phone)
        {
            return SailPlayService.Handle(_config.Server, state => SailPlayService.GetMarketingActions(state, phone));
        }

        public RestResponse<UserAttributesResponceContent> GetUserAttributes(string phone)
        {
            return SailPlayService.Handle(_config.Server, state => SailPlayService.GetUserAttributes(state, phone));
        }

        public RestResponse<StatusResponceContent> AddCustomVar(string phone, string name, string value)
        {
            return SailPlayService.Handle(_config.Server, state => SailPlayService.AddCustomVar(state, phone, name, value));
        }

        public RestResponse<UserData> CreateUser(Dictionary<UserIdParam, object> user)
        {
            return SailPlayService.Handle(_config.Server, state => SailPlayService.CreateUser(state, user));
        }

        public RestResponse<UserData> MergeUsers(KeyValuePair<FromUserParam, object> from, KeyValuePair<ToUserParam, object> to)
        {
            return SailPlayService.Handle(_config.Server, state => SailPlayService.MergeUsers(state, from, to));
        }

        public RestResponse<UserData> UpdateUser(KeyValuePair<UserIdParam, object> user, Dictionary<UpdateUserParam, object> fields)
        {
            return SailPlayService.Handle(_config.Server, state => SailPlayService.UpdateUser(state, user, fields));
        }
    }

    /// <summary>Purchase and calculation calls.</summary>
    public class PurchaseClient : IPurchaseClient
    {
        private readonly SailPlayConfig _config;

        public PurchaseClient(SailPlayConfig config)
        {
            _config = config;
        }

        public RestResponse<PurchaseResponceContent> CreatePurchase(Dictionary<CreatePurchaseParam, object> purchase, KeyValuePair<UserIdParam, object> user)
        {
            return SailPlayService.Handle(_config.Server, state => SailPlayService.CreatePurchase(state, purchase, user));
        }

        public RestResponse<DeletedPurchaseResponceContent> DeletePurchase(string orderNum)
        {
            return SailPlayService.Handle(_config.Server, state => SailPlayService.DeletePurchase(state, orderNum));
        }

        public RestResponse<CalcResponceContent> Calc(Dictionary<CalcParam, object> calc)
        {
            return SailPlayService.Handle(_config.Server, state => SailPlayService.Calc(state, calc));
        }
    }

    /// <summary>Promo code calls.</summary>
    public class PromocodeClient : IPromocodeClient
    {
        private readonly SailPlayConfig _config;

        public PromocodeClient(SailPlayConfig config)
        {
            _config = config;
        }

        public RestResponse<StatusResponceContent> CheckPromocode(string promocode, string phone)
        {
            return SailPlayService.Handle(_config.Server, state => SailPlayService.CheckPromocode(state, promocode, phone));
        }
    }

    /// <summary>SMS calls.</summary>
    public class SenderClient : ISenderClient
    {
        private readonly SailPlayConfig _config;

        public SenderClient(SailPlayConfig config)
        {
            _config = config;
        }

        public RestResponse<StatusResponceContent> SendSms(string phone, string text)
        {
            return SailPlayService.Handle(_config.Server, state => SailPlayService.SendSms(state, phone, text));
        }
    }
}
