// Stand-in for the SailPlay client library (Awesome.Iiko.SailPlayClients): the local SailPlay service behind the clients.
//
// Rules of the service. Every answer is computed from the request and the state file:
// - The state is one JSON file (SailPlayConfig.Server). Each call reads it, applies the request and writes it back
//   under one lock. When the file does not exist the service cannot be reached: the call answers StatusCode 0,
//   ResponseStatus.Error, no data and an error message. A service-level failure is HTTP OK with Status Error and a
//   Message saying why.
// - Phones compare by their digits only. A user is found by phone or by card number; an unknown user (or a phone that
//   is given but unknown) gives "User not found".
// - GetUserInfo: the user's data, Points.Confirmed = Points, OriginUserId = CardNumber; History only when history == 1.
// - GetUserTags / GetUserActionsBalance / GetMarketingActions / GetUserAttributes: the user's stored Tags /
//   ActionsBalance / MarketingActions / dish SKU lists (each list as one value, the SKUs joined with ',').
// - AddCustomVar: CustomVars[name] = value.
// - CreateUser (phone and/or card number): a phone or card that is already taken is refused; else the user is added
//   with 0 points.
// - MergeUsers(from, to): both must exist; the to-user gets the from-user's points and history, and its card number
//   when it has none; the from-user is removed. Answers the to-user's data.
// - UpdateUser: stores the given names, BirthDay ("yyyy-MM-dd", null or empty clears it) and Sex.
// - Promo codes match exactly; null or empty entries are ignored; an unknown one gives "Promo code not found".
//   Each applied code lowers every position: NewPrice = Price * (100 - DiscountPercent) / 100, code after code,
//   rounded to 2 decimals.
// - Calc: one position per cart entry; each code adds a text block and its gift (when it has one);
//   TotalPoints = floor(sum(NewPrice) * AccrualPercent / 100); TotalDiscountPointsMaxForUser =
//   min(user's points, floor(sum(NewPrice) * MaxWriteOffPercent / 100)), 0 without a user. Verbose is ignored.
//   The calc is recorded with the next id.
// - CreatePurchase: positions come from the cart
//   (codes applied as in Calc) or, without a cart, from the recorded calc CalcId ("Calc not found" when unknown),
//   whose phone and codes are used when the request gives none. No user means an anonymous purchase.
//   Written off = PointsSum ("Not enough points" when more than the user has); paid = sum(NewPrice) - written off;
//   accrued = floor(paid * AccrualPercent / 100) for a known user, 0 for an anonymous one. The user's points change
//   by accrued - written off and a "purchase" history row is added.
// - DeletePurchase: removes the purchase, gives back the written-off points, takes back the accrued ones and removes
//   its history rows; an unknown one gives "Purchase not found".
// - CheckPromocode: unknown code gives "Promo code not found", a given but unknown phone "User not found".
// - SendSms: records the phone, text and date.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using Awesome.Iiko.SailPlayClients.Enums;
using Awesome.Iiko.SailPlayClients.Models;
using Awesome.Iiko.SailPlayClients.Params;
using Awesome.Iiko.SailPlayClients.ResponceContent;
using Newtonsoft.Json;
using RestSharp;

namespace Awesome.Iiko.SailPlayClients.Service
{
    /// <summary>The local SailPlay service: reads and writes its state file and answers the clients' calls.</summary>
    public static class SailPlayService
    {
        private const string UserNotFound = "User not found";
        private const string PromocodeNotFound = "Promo code not found";
        private const string CalcNotFound = "Calc not found";
        private const string PurchaseNotFound = "Purchase not found";
        private const string NotEnoughPoints = "Not enough points";
        private const string PurchaseAction = "purchase";

        private static readonly object Sync = new object();

        /// <summary>Reads the state file.</summary>
        public static SailPlayState Read(string path)
        {
            lock (Sync)
            {
                return JsonConvert.DeserializeObject<SailPlayState>(File.ReadAllText(path)) ?? new SailPlayState();
            }
        }

        /// <summary>Writes the state file.</summary>
        public static void Write(string path, SailPlayState state)
        {
            lock (Sync)
            {
                File.WriteAllText(path, JsonConvert.SerializeObject(state, Formatting.Indented));
            }
        }

        internal static RestResponse<T> Handle<T>(string path, Func<SailPlayState, T> apply)
            where T : StatusResponceContent
        {
            lock (Sync)
            {
                if (!File.Exists(path))
                {
                    return new RestResponse<T>(new RestRequest())
                    {
                        StatusCode = 0,
                        IsSuccessStatusCode = false,
                        ResponseStatus = ResponseStatus.Error,
                        ErrorMessage = "The SailPlay service cannot be reached."
                    };
                }

                var state = Read(path);
                var data = apply(state);
                Write(path, state);

                return new RestResponse<T>(new RestRequest())
                {
                    Data = data,
                    StatusCode = HttpStatusCode.OK,
                    IsSuccessStatusCode = true,
                    ResponseStatus = ResponseStatus.Completed
                };
            }
        }

        internal static UserData GetUserInfo(SailPlayState state, KeyValuePair<UserIdParam, object> user, int history)
        {
            var found = FindUser(state, user.Key, user.Value);
            return found == null ? Error<UserData>(UserNotFound) : ToUserData(found, history == 1);
        }

        internal static UserTagsResponceContent GetUserTags(SailPlayState state, KeyValuePair<UserIdParam, object> user)
        {
            var found = FindUser(state, user.Key, user.Value);
            return found == null
                ? Error<UserTagsResponceContent>(UserNotFound)
                : new UserTagsResponceContent { Status = ResponceStatus.Ok, Events = found.Tags };
        }

        internal static ActionsBalanceResponceContent GetUserActionsBalance(SailPlayState state, KeyValuePair<UserIdParam, object> user)
        {
            var found = FindUser(state, user.Key, user.Value);
            return found == null
                ? Error<ActionsBalanceResponceContent>(UserNotFound)
                : new ActionsBalanceResponceContent { Status = ResponceStatus.Ok, MarketingActionInfo = found.ActionsBalance };
        }

        internal static MarketingActionsResponceContent GetMarketingActions(SailPlayState state, string phone)
        {
            var found = FindByPhone(state, phone);
            return found == null
                ? Error<MarketingActionsResponceContent>(UserNotFound)
                : new MarketingActionsResponceContent { Status = ResponceStatus.Ok, MarketingActions = found.MarketingActions };
        }

        internal static UserAttributesResponceContent GetUserAttributes(SailPlayState state, string phone)
        {
            var found = FindByPhone(state, phone);
            if (found == null)
            {
                return Error<UserAttributesResponceContent>(UserNotFound);
            }

            return new UserAttributesResponceContent
            {
                Status = ResponceStatus.Ok,
                Result = new UserAttributesResult
                {
                    FavouriteDish = ToAttributeValues(found.FavouriteDish),
                    RecommendedDish = ToAttributeValues(found.RecommendedDish),
                    BonusDish = ToAttributeValues(found.BonusDish)
                }
            };
        }

        internal static StatusResponceContent AddCustomVar(SailPlayState state, string phone, string name, string value)
        {
            var found = FindByPhone(state, phone);
            if (found == null)
            {
                return Error<StatusResponceContent>(UserNotFound);
            }

            found.CustomVars[name] = value;
            return new StatusResponceContent { Status = ResponceStatus.Ok };
        }

        internal static UserData CreateUser(SailPlayState state, Dictionary<UserIdParam, object> user)
        {
            var phone = ToText(ValueOf(user, UserIdParam.Phone));
            var card = ToText(ValueOf(user, UserIdParam.CardNumber));

            if (phone != null && FindByPhone(state, phone) != null)
            {
                return Error<UserData>($"Phone {phone} is already taken");
            }

            if (card != null && FindByCard(state, card) != null)
            {
                return Error<UserData>($"Card number {card} is already taken");
            }

            var created = new SailPlayUser { Phone = phone, CardNumber = card };
            state.Users.Add(created);
            return ToUserData(created, false);
        }

        internal static UserData MergeUsers(SailPlayState state, KeyValuePair<FromUserParam, object> from, KeyValuePair<ToUserParam, object> to)
        {
            var source = from.Key == FromUserParam.phone ? FindByPhone(state, from.Value) : FindByCard(state, from.Value);
            var target = to.Key == ToUserParam.phone ? FindByPhone(state, to.Value) : FindByCard(state, to.Value);
            if (source == null || target == null)
            {
                return Error<UserData>(UserNotFound);
            }

            target.Points += source.Points;
            target.History.AddRange(source.History);
            if (string.IsNullOrEmpty(target.CardNumber))
            {
                target.CardNumber = source.CardNumber;
            }

            state.Users.Remove(source);
            return ToUserData(target, false);
        }

        internal static UserData UpdateUser(SailPlayState state, KeyValuePair<UserIdParam, object> user, Dictionary<UpdateUserParam, object> fields)
        {
            var found = FindUser(state, user.Key, user.Value);
            if (found == null)
            {
                return Error<UserData>(UserNotFound);
            }

            DateTime? birthDate = null;
            var birthDay = ToText(ValueOf(fields, UpdateUserParam.BirthDay));
            if (birthDay != null)
            {
                if (!DateTime.TryParseExact(birthDay, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed))
                {
                    return Error<UserData>($"Invalid birth date {birthDay}");
                }

                birthDate = parsed;
            }

            foreach (var field in fields)
            {
                switch (field.Key)
                {
                    case UpdateUserParam.FirstName:
                        found.FirstName = ToText(field.Value);
                        break;
                    case UpdateUserParam.LastName:
                        found.LastName = ToText(field.Value);
                        break;
                    case UpdateUserParam.MiddleName:
                        found.MiddleName = ToText(field.Value);
                        break;
                    case UpdateUserParam.BirthDay:
                        found.BirthDate = birthDate;
                        break;
                    case UpdateUserParam.Sex:
                        found.Sex = (Gender)Convert.ToInt32(field.Value, CultureInfo.InvariantCulture);
                        break;
                }
            }

            return ToUserData(found, false);
        }

        internal static CalcResponceContent Calc(SailPlayState state, Dictionary<CalcParam, object> calc)
        {
            var phone = ToText(ValueOf(calc, CalcParam.UserPhone));
            var user = phone == null ? null : FindByPhone(state, phone);
            if (phone != null && user == null)
            {
                return Error<CalcResponceContent>(UserNotFound);
            }

            if (!TryFindPromocodes(state, ValueOf(calc, CalcParam.CouponNumbers), out var promocodes))
            {
                return Error<CalcResponceContent>(PromocodeNotFound);
            }

            var positions = ToPositions(ValueOf(calc, CalcParam.Cart) as Dictionary<int, Product>, promocodes);
            var total = positions.Sum(item => item.NewPrice);

            state.Calcs.Add(new SailPlayCalc
            {
                Id = state.Calcs.Select(item => item.Id).DefaultIfEmpty().Max() + 1,
                Phone = user?.Phone,
                Positions = positions,
                Promocodes = promocodes.Select(item => item.Code).ToList()
            });

            return new CalcResponceContent
            {
                Status = ResponceStatus.Success,
                Cart = new Cart
                {
                    Positions = positions,
                    TextBlocks = promocodes.ToDictionary(item => item.Code, Describe),
                    TotalPoints = PercentOf(total, state.AccrualPercent),
                    TotalDiscountPointsMaxForUser = user == null ? 0 : Math.Min(user.Points, PercentOf(total, state.MaxWriteOffPercent))
                },
                Gifts = promocodes
                    .Where(item => item.GiftSku.HasValue)
                    .Select(item => new Gift { Sku = item.GiftSku.Value, Price = item.GiftPrice })
                    .ToList()
            };
        }

        internal static PurchaseResponceContent CreatePurchase(SailPlayState state, Dictionary<CreatePurchaseParam, object> purchase, KeyValuePair<UserIdParam, object> user)
        {
            var orderNum = ToText(ValueOf(purchase, CreatePurchaseParam.DocumentNum));
            var calcIdValue = ValueOf(purchase, CreatePurchaseParam.CalcId);
            var calcId = calcIdValue == null ? (int?)null : Convert.ToInt32(calcIdValue, CultureInfo.InvariantCulture);

            if (!TryFindPromocodes(state, ValueOf(purchase, CreatePurchaseParam.Promocodes), out var promocodes))
            {
                return Error<PurchaseResponceContent>(PromocodeNotFound);
            }

            var codes = promocodes.Select(item => item.Code).ToList();
            var userKey = user.Key;
            var userId = ToText(user.Value);
            List<CartPosition> positions;

            if (ValueOf(purchase, CreatePurchaseParam.Cart) is Dictionary<int, Product> cart)
            {
                positions = ToPositions(cart, promocodes);
            }
            else
            {
                var calc = state.Calcs.FirstOrDefault(item => item.Id == calcId);
                if (calc == null)
                {
                    return Error<PurchaseResponceContent>(CalcNotFound);
                }

                positions = calc.Positions;
                if (codes.Count == 0)
                {
                    codes = calc.Promocodes;
                }

                if (userId == null)
                {
                    userKey = UserIdParam.Phone;
                    userId = ToText(calc.Phone);
                }
            }

            var customer = userId == null ? null : FindUser(state, userKey, userId);
            if (userId != null && customer == null)
            {
                return Error<PurchaseResponceContent>(UserNotFound);
            }

            var pointsSum = ValueOf(purchase, CreatePurchaseParam.PointsSum);
            var writtenOff = pointsSum == null ? 0 : Convert.ToInt32(pointsSum, CultureInfo.InvariantCulture);
            if (writtenOff > (customer?.Points ?? 0))
            {
                return Error<PurchaseResponceContent>(NotEnoughPoints);
            }

            var paid = positions.Sum(item => item.NewPrice) - writtenOff;
            var accrued = customer == null ? 0 : PercentOf(paid, state.AccrualPercent);
            var now = DateTimeOffset.Now;

            if (customer != null)
            {
                customer.Points += accrued - writtenOff;
                customer.History.Add(new HistoryRow
                {
                    Name = "Purchase",
                    Action = PurchaseAction,
                    ActionDate = now,
                    OrderNum = orderNum,
                    PointsDelta = accrued,
                    DebitedPointsDelta = writtenOff,
                    Price = paid
                });
            }

            state.Purchases.Add(new SailPlayPurchase
            {
                OrderNum = orderNum,
                Phone = customer?.Phone,
                CalcId = calcId,
                Positions = positions,
                Promocodes = codes,
                PointsWrittenOff = writtenOff,
                PointsAccrued = accrued,
                Attributes = ValueOf(purchase, CreatePurchaseParam.FieldsAttributes) as PurchaseAttributes,
                Date = now
            });

            return new PurchaseResponceContent { Status = ResponceStatus.Ok };
        }

        internal static DeletedPurchaseResponceContent DeletePurchase(SailPlayState state, string orderNum)
        {
            var purchase = state.Purchases.FirstOrDefault(item => item.OrderNum == orderNum);
            if (purchase == null)
            {
                return Error<DeletedPurchaseResponceContent>(PurchaseNotFound);
            }

            state.Purchases.Remove(purchase);

            var customer = FindByPhone(state, purchase.Phone);
            if (customer != null)
            {
                customer.Points += purchase.PointsWrittenOff - purchase.PointsAccrued;
                customer.History.RemoveAll(item => item.Action == PurchaseAction && item.OrderNum == orderNum);
            }

            return new DeletedPurchaseResponceContent { Status = ResponceStatus.Ok };
        }

        internal static StatusResponceContent CheckPromocode(SailPlayState state, string promocode, string phone)
        {
            if (!state.Promocodes.Any(item => item.Code == promocode))
            {
                return Error<StatusResponceContent>(PromocodeNotFound);
            }

            if (ToText(phone) != null && FindByPhone(state, phone) == null)
            {
                return Error<StatusResponceContent>(UserNotFound);
            }

            return new StatusResponceContent { Status = ResponceStatus.Ok };
        }

        internal static StatusResponceContent SendSms(SailPlayState state, string phone, string text)
        {
            state.Sms.Add(new SailPlaySms { Phone = phone, Text = text, Date = DateTimeOffset.Now });
            return new StatusResponceContent { Status = ResponceStatus.Ok };
        }

        private static T Error<T>(string message)
            where T : StatusResponceContent, new()
        {
            return new T { Status = ResponceStatus.Error, Message = message };
        }

        private static UserData ToUserData(SailPlayUser user, bool withHistory)
        {
            return new UserData
            {
                Status = ResponceStatus.Ok,
                Phone = user.Phone,
                OriginUserId = user.CardNumber,
                FirstName = user.FirstName,
                LastName = user.LastName,
                MiddleName = user.MiddleName,
                BirthDate = user.BirthDate,
                Sex = user.Sex,
                Points = new UserPoints { Confirmed = user.Points },
                History = withHistory ? user.History : null
            };
        }

        private static List<UserAttributesResultValue> ToAttributeValues(List<string> skus)
        {
            return new List<UserAttributesResultValue> { new UserAttributesResultValue { Value = string.Join(",", skus) } };
        }

        private static SailPlayUser FindUser(SailPlayState state, UserIdParam key, object value)
        {
            return key == UserIdParam.Phone ? FindByPhone(state, value) : FindByCard(state, value);
        }

        private static SailPlayUser FindByPhone(SailPlayState state, object phone)
        {
            var digits = Digits(ToText(phone));
            return digits.Length == 0 ? null : state.Users.FirstOrDefault(item => Digits(item.Phone) == digits);
        }

        private static SailPlayUser FindByCard(SailPlayState state, object card)
        {
            var number = ToText(card);
            return number == null ? null : state.Users.FirstOrDefault(item => item.CardNumber == number);
        }

        private static string Digits(string value)
        {
            return new string((value ?? string.Empty).Where(char.IsDigit).ToArray());
        }

        // Null for a missing, empty or blank value.
        private static string ToText(object value)
        {
            var text = Convert.ToString(value, CultureInfo.InvariantCulture);
            return string.IsNullOrWhiteSpace(text) ? null : text;
        }

        private static object ValueOf<TKey>(Dictionary<TKey, object> values, TKey key)
        {
            return values.TryGetValue(key, out var value) ? value : null;
        }

        private static bool TryFindPromocodes(SailPlayState state, object value, out List<SailPlayPromocode> promocodes)
        {
            promocodes = new List<SailPlayPromocode>();
            var codes = (value as IEnumerable<string> ?? Enumerable.Empty<string>())
                .Where(item => !string.IsNullOrEmpty(item))
                .Distinct();

            foreach (var code in codes)
            {
                var promocode = state.Promocodes.FirstOrDefault(item => item.Code == code);
                if (promocode == null)
                {
                    return false;
                }

                promocodes.Add(promocode);
            }

            return true;
        }

        private static List<CartPosition> ToPositions(Dictionary<int, Product> cart, List<SailPlayPromocode> promocodes)
        {
            return (cart ?? new Dictionary<int, Product>())
                .Select(item => new CartPosition
                {
                    Price = item.Value.Price,
                    NewPrice = Math.Round(
                        promocodes.Aggregate(item.Value.Price, (price, promocode) => price * (100 - promocode.DiscountPercent) / 100),
                        2,
                        MidpointRounding.AwayFromZero),
                    Product = item.Value
                })
                .ToList();
        }

        private static int PercentOf(decimal amount, int percent)
        {
            return (int)Math.Floor(amount * percent / 100);
        }

        private static string Describe(SailPlayPromocode promocode)
        {
            var discount = promocode.DiscountPercent.ToString("0.##", CultureInfo.InvariantCulture);
            return promocode.GiftSku.HasValue
                ? $"Promo code {promocode.Code}: {discount}% off and a gift"
                : $"Promo code {promocode.Code}: {discount}% off";
        }
    }
}
