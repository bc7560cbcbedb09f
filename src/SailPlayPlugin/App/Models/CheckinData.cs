/*
 * Bundles a loyalty guest's identity and point balance, built from SailPlay user data by Parse,
 * and fetches the guest's tags, privileges, history, product lists and personal actions through
 * PluginContext.UserClient using UserPhone as the key. Most fetchers catch and log exceptions and
 * return an empty sequence, so callers get no results rather than an error. GetHistory feeds both
 * GetPointsHistory and GetOrdersHistory, and the product fetchers share one attribute lookup that
 * turns SKU strings into Product instances. The final section looks up a matching iiko client by
 * phone and OriginId and creates one through an edit session when none is found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Awesome.Iiko.SailPlayClients.Enums;
using Awesome.Iiko.SailPlayClients.Extensions;
using Awesome.Iiko.SailPlayClients.Models;
using Awesome.Iiko.SailPlayClients.Params;
using Awesome.Iiko.SailPlayClients.ResponceContent;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Search;
using Resto.Front.Api.Exceptions;
using Serilog;
using SailPlayPlugin.App.Extensions;
using SailPlayPlugin.App.Helpers;

namespace SailPlayPlugin.App.Models
{
    /// <summary>
    /// Serialized with Newtonsoft.Json under the snake_case names below. UserPhone is the key for
    /// every SailPlay request here, and OriginId is matched against an iiko client's CardNumber.
    /// </summary>
    public class CheckinData
    {
        [JsonProperty("user_phone")]
        public string UserPhone { get; set; }

        [JsonProperty("origin_user_id")]
        public string OriginId { get; set; }

        [JsonProperty("is_need_sms_verification")]
        public bool  IsNeedSmsVerification { get; set; }

        /// <summary>
        /// The confirmed point balance at creation time; GetPointsHistory uses it as the newest
        /// running balance.
        /// </summary>
        [JsonProperty("total_points")]
        public int TotalPoints { get; set; }

        [JsonProperty("last_name")]
        public string FirstName { get; set; }

        [JsonProperty("middle_name")]
        public string MiddleName { get; set; }

        /// <summary>
        /// Copies fields from a SailPlay UserData; a null Points object gives TotalPoints 0, and
        /// isSms only sets the SMS verification flag.
        /// </summary>
        public static CheckinData Parse(
            UserData userData,
            bool     isSms = false)
            => new CheckinData
            {
                IsNeedSmsVerification = isSms,
                UserPhone             = userData.Phone,
                OriginId              = userData.OriginUserId,
                TotalPoints           = userData.Points?.Confirmed ?? default(int),
                FirstName             = userData.FirstName,
                MiddleName            = userData.MiddleName
            };

        // User Data ->

        public UserData GetSailPlayUserData()
            => PluginContext.UserClient
                .GetUserInfo(new KeyValuePair<UserIdParam, object>(UserIdParam.Phone, UserPhone), 1)
                ?.Data;

        /// <summary>
        /// Returns the names of the guest's tag events, or an empty sequence when the response is
        /// null, not Ok, or the request throws.
        /// </summary>
        public IEnumerable<string> GetTags()
        {
            try
            {
                var result = PluginContext.UserClient
                    .GetUserTags(new KeyValuePair<UserIdParam, object>(UserIdParam.Phone, UserPhone))
                    .Data;

                if (result != null && result.Status == ResponceStatus.Ok)
                {
                    // Keeps only events of kind "flag" that are marked as both chain and campaign
                    // events.
                    return result.Events
                        .Where(
                            item =>
                                item.Kind == "flag" &&
                                item.IsChainsEvent && item.IsCampaignsEvent)
                        .Select(item => item.Name);
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Failed to get guest tags: {ErrorMessage}", exception.Message);
            }

            return new List<string>().AsEnumerable<string>();
        }

        /// <summary>
        /// Turns the guest's marketing action balances into display items with a count and a
        /// localized unit string.
        /// </summary>
        public IEnumerable<PrivilegeItem> GetPrivilege()
        {
            try
            {
                var result = PluginContext.UserClient
                    .GetUserActionsBalance(new KeyValuePair<UserIdParam, object>(UserIdParam.Phone, UserPhone))
                    .Data;

                if (result != null && result.Status == ResponceStatus.Ok)
                {
                    // Keeps an action only when exactly one of RemainingCount, RemainingDiscount
                    // and RemainingQuantity has a value; actions with none or with two or more are
                    // dropped, so the branches below always have one value to use.
                    return result.MarketingActionInfo
                               .Where(item =>
                                          item.RemainingCount.HasValue && !item.RemainingDiscount.HasValue &&
                                          !item.RemainingQuantity.HasValue ||
                                          !item.RemainingCount.HasValue && item.RemainingDiscount.HasValue &&
                                          !item.RemainingQuantity.HasValue ||
                                          !item.RemainingCount.HasValue &&
                                          !item.RemainingDiscount.HasValue && item.RemainingQuantity.HasValue)
                               .Select(item =>
                                       {
                                           var resultItem = new PrivilegeItem
                                           {
                                               Description = item.Name
                                           };

                                           if (item.RemainingCount.HasValue)
                                           {
                                               // The remaining value is cast to int, so any
                                               // fractional part is dropped, e.g. 2.7 becomes 2.
                                               resultItem.Count = (int) item.RemainingCount.Value;
                                               resultItem.CountPrefix =
                                                   CultureHelper.GetCultureString("string_pcs_checks");
                                           }
                                           else if (item.RemainingDiscount.HasValue)
                                           {
                                               resultItem.Count = (int) item.RemainingDiscount.Value;
                                               resultItem.CountPrefix =
                                                   CultureHelper.GetCultureString("string_currency");
                                           }
                                           else if (item.RemainingQuantity.HasValue)
                                           {
                                               resultItem.Count = (int) item.RemainingQuantity.Value;
                                               resultItem.CountPrefix =
                                                   CultureHelper.GetCultureString("string_positions");
                                           }

                                           return resultItem;
                                       });
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Failed to get guest privileges: {ErrorMessage}", exception.Message);
            }

            return new List<PrivilegeItem>().AsEnumerable<PrivilegeItem>();
        }

        /// <summary>
        /// Reuses the full user info request and returns its History rows, or an empty sequence on
        /// a null, non-Ok or failing response.
        /// </summary>
        public IEnumerable<HistoryRow> GetHistory()
        {
            try
            {
                var result = GetSailPlayUserData();

                if (result != null && result.Status == ResponceStatus.Ok)
                {
                    return result.History;
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Failed to get guest history: {ErrorMessage}", exception.Message);
            }

            return new List<HistoryRow>().AsEnumerable<HistoryRow>();
        }

        /// <summary>
        /// Builds a newest-first list of point movements with a running balance computed backwards
        /// from TotalPoints.
        /// </summary>
        public IEnumerable<PointsHistory> GetPointsHistory()
        {
            try
            {
                var history = GetHistory();
                // A history row that both earned and spent points yields two entries: this debit
                // entry with a negative delta (DebitedPointsDelta 30 gives -30) and the normal
                // entry below carrying PointsDelta, both with the same timestamp.
                var debited = history
                    .Where(item => item.DebitedPointsDelta > 0)
                    .Select(item => new PointsHistory
                    {
                        DateTime     = item.ActionDate.DateTime,
                        OrderNum     = PrettifyOrderNum(item.OrderNum),
                        Name         = item.Name,
                        Action       = "purchase_debited",
                        DeltaPoints  = item.DebitedPointsDelta * -1
                    });
                var result = history
                    .Select(item => new PointsHistory
                    {
                        DateTime    = item.ActionDate.DateTime,
                        OrderNum    = PrettifyOrderNum(item.OrderNum),
                        Name        = item.Name,
                        Action      = item.Action,
                        DeltaPoints = item.PointsDelta
                    })
                    .ToList();
                // The debit entries are appended after the normal ones; ordering by date below
                // interleaves them.
                result.AddRange(debited);

                // Walks back from the current balance. With TotalPoints 100 and a newest delta of
                // +20, that row shows 100 and the next older row shows 80; a -30 debit after that
                // makes the following row show 110.
                int? points = TotalPoints;
                return result
                    .OrderByDescending(item => item.DateTime)
                    .Select((item, index) =>
                            {
                                // Ids are zero-based positions in the date-sorted list.
                                item.Id = index;
                                // The action string picks localized title and description texts;
                                // purchase titles insert the prettified order number into the
                                // format string, and unknown actions get an empty title with the
                                // raw name as description.
                                switch (item.Action)
                                {
                                    case "gift_purchase":
                                        item.Title       = CultureHelper.GetCultureString("string_gift_purchase_history_title");
                                        item.Description = CultureHelper.GetCultureString("string_gift_purchase_history_description");
                                        break;
                                    case "purchase_debited":
                                        item.Title       = string.Format(CultureHelper.GetCultureString("string_purchase_history_title"), item.OrderNum);
                                        item.Description = CultureHelper.GetCultureString("string_purchase_debited_history_description");
                                        break;
                                    case "purchase":
                                        item.Title       = string.Format(CultureHelper.GetCultureString("string_purchase_history_title"), item.OrderNum);
                                        item.Description = CultureHelper.GetCultureString("string_purchase_history_description");
                                        break;
                                    case "extra":
                                        item.Title       = CultureHelper.GetCultureString("string_extra_history_title");
                                        item.Description = item.Name;
                                        break;
                                    case "registration":
                                        item.Title       = CultureHelper.GetCultureString("string_registration_history_title");
                                        item.Description = item.Name;
                                        break;
                                    default:
                                        item.Title       = string.Empty;
                                        item.Description = item.Name;
                                        break;
                                }

                                // The balance shown is the one after this row's change, before
                                // subtracting it for the next older row.
                                item.CurrentPointBalance = points;
                                points -= item.DeltaPoints;
                                return item;
                            });
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Failed to get guest history: {ErrorMessage}", exception.Message);
            }

            return new List<PointsHistory>().AsEnumerable<PointsHistory>();
        }

        /// <summary>
        /// Lists only "purchase" rows, newest first, with one-based Ids, dd.MM.yyyy and HH:mm date
        /// and time strings, and the price fixed to two decimals.
        /// </summary>
        public IEnumerable<OrderHistory> GetOrdersHistory()
        {
            try
            {
                return GetHistory()
                    .Where(item => item.Action == "purchase")
                    .OrderByDescending(item => item.ActionDate)
                    .Select((item, index) => new OrderHistory
                    {
                        Id         = index + 1,
                        Date       = item.ActionDate.ToString("dd.MM.yyyy"),
                        Time       = item.ActionDate.ToString("HH:mm"),
                        OrderNum   = PrettifyOrderNum(item.OrderNum),
                        OrderPrice = item.Price.ToString("F2")
                    });
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Failed to get guest history: {ErrorMessage}", exception.Message);
            }

            return new List<OrderHistory>().AsEnumerable<OrderHistory>();
        }

        /// <summary>
        /// At most six products from the first FavouriteDish attribute value.
        /// </summary>
        public IEnumerable<Product> GetFavoriteProducts()
        {
            try
            {
                return GetProductListFromUserAttr(result => result.FavouriteDish)
                    .Take(6);
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Failed to get list of guest's favorite dishes: {ErrorMessage}", exception.Message);
            }

            return new List<Product>().AsEnumerable<Product>();
        }

        /// <summary>
        /// At most six products from the first RecommendedDish attribute value.
        /// </summary>
        public IEnumerable<Product> GetRecommendationProducts()
        {
            try
            {
                return GetProductListFromUserAttr(result => result.RecommendedDish)
                    .Take(6);
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Failed to get list of guest's recommended dishes: {ErrorMessage}", exception.Message);
            }

            return new List<Product>().AsEnumerable<Product>();
        }

        /// <summary>
        /// At most six products from the first BonusDish attribute value.
        /// </summary>
        public IEnumerable<Product> GetBonusProducts()
        {
            try
            {
                var bonusProducts = GetProductListFromUserAttr(result => result.BonusDish).Take(6);
                return bonusProducts;
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Failed to get list of guest gift dishes: {ErrorMessage}", exception.Message);
            }

            return new List<Product>().AsEnumerable<Product>();
        }

        /// <summary>
        /// Returns up to three of the guest's active personal offers as display items.
        /// </summary>
        public IEnumerable<MarketingAction> GetPersonalActions()
        {
            try
            {
                var result = PluginContext.UserClient
                    .GetMarketingActions(UserPhone)
                    .Data;

                if (result != null && result.Status == ResponceStatus.Ok)
                {
                    // An action qualifies when its Status is 2, its name is not blank, and it has
                    // an attribute "type" = "coupon" or "Personal" = "1", with keys and values
                    // compared case-insensitively.
                    return result.MarketingActions
                        .Where(item => item != null)
                        .Where(item => item.Status == 2)
                        .Where(item => !string.IsNullOrWhiteSpace(item.Name))
                        .Where(item =>
                                   item.Attributes
                                       .Any(attribute => attribute.Key.Equals("type", StringComparison.OrdinalIgnoreCase) &&
                                                         attribute.Value.Equals("coupon", StringComparison.OrdinalIgnoreCase)) ||
                                   item.Attributes
                                       .Any(attribute => attribute.Key.Equals("Personal", StringComparison.OrdinalIgnoreCase) &&
                                                         attribute.Value.Equals("1", StringComparison.OrdinalIgnoreCase)))
                        .Select(item => new MarketingAction
                                {
                                    Description = item?.Name ?? CultureHelper.GetCultureString("string_no_description")
                                })
                        .Take(3);
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Failed to get list of guest's personal shares: {ErrorMessage}", exception.Message);
            }

            return new List<MarketingAction>().AsEnumerable<MarketingAction>();
        }
        // <- User Data

        // Orders History ->

        private string PrettifyOrderNum(string orderNum)
        {
            try
            {
                // Keeps the part before the first " / " and prefixes "№", so "1234 / 5" becomes
                // "№1234"; a null number yields just "№".
                return $"№{orderNum?.Split(new[] {" / "}, StringSplitOptions.None)[0]}";
            }
            catch (Exception exception)
            {
                Log.Warning("Failed to get order number: {ErrorMessage}", exception.Message);
                // On failure the localized "failed to get order number" text is shown instead of a
                // number.
                return CultureHelper.GetCultureString("string_failed_to_get_order_number");
            }
        }
        // <- Orders History

        // Products Data ->

        private IEnumerable<Product> GetProductListFromUserAttr(
            Func<UserAttributesResult, List<UserAttributesResultValue>> listGenerator)
        {
            try
            {
                var result = PluginContext.UserClient
                    .GetUserAttributes(UserPhone)
                    ?.Data;

                // A null, non-Ok or result-less response gives an empty sequence rather than an
                // error.
                if (result == null || result.Status != ResponceStatus.Ok)
                {
                    return Enumerable.Empty<Product>();
                }

                if (result.Result == null)
                {
                    return Enumerable.Empty<Product>();
                }

                // Only the first entry of the selected attribute list is used; any later entries
                // are ignored.
                var headItem = listGenerator(result.Result)
                    .FirstOrDefault();

                if (headItem == null)
                {
                    return Enumerable.Empty<Product>();
                }

                var headItemValue = headItem.Value;
                if (headItemValue == null)
                {
                    return Enumerable.Empty<Product>();
                }

                // Each SKU string must parse as a Guid and then resolve through Product.Parse; any
                // SKU that fails either step becomes null and is filtered out, so one bad SKU does
                // not drop the rest.
                return headItemValue.GetSkus()
                    .Select(item =>
                            {
                                try
                                {
                                    return Product.Parse(Guid.Parse(item));
                                }
                                catch (Exception)
                                {
                                    return null;
                                }
                            })
                    .Where(item => item != null);
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Failed to get guest's attributes: {ErrorMessage}", exception.Message);
                return Enumerable.Empty<Product>();
            }
        }
        // <- Products Data

        // Iiko Guest ->

        private IClient TryFindIikoGuestFromThis()
        {
            try
            {
                return PluginContext.Operations
                    .SearchClients(
                        PluginContext.Credentials,
                        UserPhone,
                        SearchType.ByFields,
                        ClientFields.Phone)
                    .FirstOrDefault(item => item.CardNumber == OriginId);
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Failed to get guest information: {ErrorMessage}", exception.Message);
                return null;
            }
        }

        /// <summary>
        /// Creates the client only when the lookup finds none, then looks it up again so the result
        /// is the stored client rather than the draft.
        /// </summary>
        private IClient CreateIikoGuestFromThis(IOperationService operationService)
        {
            if (TryFindIikoGuestFromThis() == null)
            {
                // Если гость не создан, создадим нового.
                var editSession = (operationService ?? PluginContext.Operations).CreateEditSession();
                // The new client gets a fresh Guid, FirstName, UserPhone as its main phone, and
                // OriginId, which the later lookup compares against CardNumber.
                editSession.CreateClient(Guid.NewGuid(), FirstName, new List<PhoneDto>
                {
                    new PhoneDto
                    {
                        IsMain     = true,
                        PhoneValue = UserPhone
                    }
                }, OriginId, DateTime.Now);
                // Changes are submitted before the second lookup, which otherwise could not find
                // the new client.
                EditSessionExtensions.SubmitChanges(editSession, null);
            }

            return TryFindIikoGuestFromThis();
        }

        /// <summary>
        /// Returns the matching iiko client, creating it when needed, or null when the name or
        /// phone is blank or creation fails.
        /// </summary>
        public IClient TryGetOrCreateIikoGuestFromThis(IOperationService operationService)
        {
            IClient result = null;

            try
            {
                // A name and a phone are both required to create a client, so either one being
                // blank returns null without touching iiko.
                if (string.IsNullOrWhiteSpace(FirstName))
                {
                    return result;
                }

                if (string.IsNullOrWhiteSpace(UserPhone))
                {
                    return result;
                }

                result = CreateIikoGuestFromThis(operationService);
            }
            catch (EntityAlreadyInUseException)
            {
                // When the entity is in use, the find-or-create runs again inside an edit of the
                // current order, using the operation service that callback supplies as Item2.
                PluginContext.Operations.TryEditCurrentOrder(arg =>
                {
                    result = CreateIikoGuestFromThis(arg.Item2);
                });
            }
            catch (Exception exception)
            {
                // Other failures are only logged, and the method returns null.
                Log.Error(exception, "Failed to link promo code as iikoCard coupon: {ErrorMessage}", exception.Message);
            }

            return result;
        }
        // <- Iiko Guest
    }
}
