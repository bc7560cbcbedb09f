/*
 * Checks what CheckinData derives from a SailPlay user-info response. Each test seeds the host's
 * single user with history rows, remaining action balances, marketing actions and tags through
 * Seed, then fetches that user by phone inside a PluginHost and parses the response. It compares
 * the points history, orders history, privileges, personal actions and tags with the values the
 * screen is expected to show. Expected texts go through GetCultureString, so the assertions hold
 * for whichever culture's resources are loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Awesome.Iiko.SailPlayClients.Models;
using Awesome.Iiko.SailPlayClients.Params;
using Awesome.Iiko.SailPlayClients.ResponceContent;
using Awesome.Iiko.SailPlayClients.Service;
using SailPlayPlugin.App;
using SailPlayPlugin.App.Helpers;
using SailPlayPlugin.App.Models;
using Xunit;

namespace SailPlayPlugin.Tests
{
    /// <summary> What the guest's screen shows, read from SailPlay through the check-in. </summary>
    public class CheckinDataTests
    {
        /// <summary>
        /// A fixed instant in UTC, so the purchase row's expected date and time (10.01.2026 and
        /// 12:30) and the order of the other rows, dated 2 to 9 days earlier, stay the same on
        /// every run.
        /// </summary>
        private static readonly DateTimeOffset Day = new DateTimeOffset(2026, 1, 10, 12, 30, 0, TimeSpan.Zero);

        private static void Seed(SailPlayState state)
        {
            // Single throws unless the host state holds exactly one user.
            var user = state.Users.Single();
            // The rows are seeded out of date order; the points-history test expects them newest
            // first, with the purchase's 50 debited points as a separate row right after it.
            user.History = new List<HistoryRow>
            {
                new HistoryRow { Action = "registration", Name = "Welcome", ActionDate = Day.AddDays(-9), PointsDelta = 10 },
                new HistoryRow { Action = "purchase", Name = "Purchase", OrderNum = "12 / 3f2b", ActionDate = Day, PointsDelta = 20, DebitedPointsDelta = 50, Price = 400 },
                new HistoryRow { Action = "extra", Name = "Birthday", ActionDate = Day.AddDays(-5), PointsDelta = 100 },
                new HistoryRow { Action = "gift_purchase", Name = "Gift", ActionDate = Day.AddDays(-2), PointsDelta = -30 }
            };
            // Mixed sets two remaining values and Spent sets none; the privileges test expects
            // only the three entries that set exactly one.
            user.ActionsBalance = new List<MarketingActionInfo>
            {
                new MarketingActionInfo { Name = "Free coffee", RemainingCount = 3 },
                new MarketingActionInfo { Name = "Discount", RemainingDiscount = 150 },
                new MarketingActionInfo { Name = "Dessert", RemainingQuantity = 2 },
                new MarketingActionInfo { Name = "Mixed", RemainingCount = 1, RemainingDiscount = 5 },
                new MarketingActionInfo { Name = "Spent" }
            };
            // Only Coupon, Personal and Second coupon are expected as personal actions: Inactive
            // has status 1, the unnamed one has an empty name, General and Labelled have type
            // general, and Third coupon, seeded like Coupon, is also absent. Second coupon shows
            // that the attribute key and value match regardless of case.
            user.MarketingActions = new List<MarketingActionItem>
            {
                Action("Coupon", 2, "type", "coupon"),
                Action("Inactive", 1, "type", "coupon"),
                Action("", 2, "type", "coupon"),
                Action("General", 2, "type", "general"),
                Action("Personal", 2, "Personal", "1"),
                new MarketingActionItem { Name = "Labelled", Status = 2, Attributes = new Dictionary<string, string> { { "type", "general" }, { "label", "coupon" } } },
                Action("Second coupon", 2, "TYPE", "Coupon"),
                Action("Third coupon", 2, "type", "coupon")
            };
            // Only VIP, a flag marked as both a chains and a campaigns event, is expected among
            // the tags.
            user.Tags = new List<UserTagEvent>
            {
                new UserTagEvent { Name = "VIP", Kind = "flag", IsChainsEvent = true, IsCampaignsEvent = true },
                new UserTagEvent { Name = "Campaign", Kind = "flag", IsCampaignsEvent = true },
                new UserTagEvent { Name = "Visit", Kind = "event", IsChainsEvent = true, IsCampaignsEvent = true }
            };
        }

        private static MarketingActionItem Action(string name, int status, string key, string value) =>
            new MarketingActionItem { Name = name, Status = status, Attributes = new Dictionary<string, string> { { key, value } } };

        /// <summary>
        /// Fetches the seeded user by PluginHost.Phone through the plug-in's SailPlay client and
        /// parses the response's Data.
        /// </summary>
        private static CheckinData Checkin() =>
            CheckinData.Parse(PluginContext.UserClient.GetUserInfo(new KeyValuePair<UserIdParam, object>(UserIdParam.Phone, PluginHost.Phone)).Data);

        [Fact]
        public void PointsHistoryAddsDebitedRowsAndRunsTheBalanceBack()
        {
            // PluginHost receives Seed to fill its SailPlay state and is disposed after the
            // assertions.
            using (new PluginHost(Seed))
            {
                var history = Checkin().GetPointsHistory().ToList();

                Assert.Equal(new[] { "purchase", "purchase_debited", "gift_purchase", "extra", "registration" }, history.Select(item => item.Action));
                Assert.Equal(new[] { 20, -50, -30, 100, 10 }, history.Select(item => item.DeltaPoints));
                // The first row holds the current balance, 300, and each later row takes the one
                // above and undoes that row's delta: 300 - 20 = 280, 280 + 50 = 330, 330 + 30 =
                // 360, 360 - 100 = 260.
                Assert.Equal(new int?[] { 300, 280, 330, 360, 260 }, history.Select(item => item.CurrentPointBalance));
                Assert.Equal(Enumerable.Range(0, 5), history.Select(item => item.Id));
                // The expected title uses the order number before " / " in "12 / 3f2b", prefixed
                // with №; the debited row reuses the purchase's title but has its own description.
                var purchaseTitle = string.Format("string_purchase_history_title".GetCultureString(), "№12");
                Assert.Equal(purchaseTitle, history[0].Title);
                Assert.Equal("string_purchase_history_description".GetCultureString(), history[0].Description);
                Assert.Equal(purchaseTitle, history[1].Title);
                Assert.Equal("string_purchase_debited_history_description".GetCultureString(), history[1].Description);
                Assert.Equal("string_gift_purchase_history_title".GetCultureString(), history[2].Title);
                Assert.Equal(("string_extra_history_title".GetCultureString(), "Birthday"), (history[3].Title, history[3].Description));
                Assert.Equal(("string_registration_history_title".GetCultureString(), "Welcome"), (history[4].Title, history[4].Description));
            }
        }

        [Fact]
        public void OrdersHistoryListsPurchasesOnly()
        {
            using (new PluginHost(Seed))
            {
                var order = Checkin().GetOrdersHistory().Single();

                // Only the purchase row is expected, with Id 1, its date and time taken from Day,
                // the order number cut as in the points history, and the price 400 formatted with
                // two decimals in the current culture.
                Assert.Equal((1, "10.01.2026", "12:30", "№12", 400m.ToString("F2")), (order.Id, order.Date, order.Time, order.OrderNum, order.OrderPrice));
            }
        }

        [Fact]
        public void PrivilegesActionsAndTagsKeepWhatTheScreenShows()
        {
            using (new PluginHost(Seed))
            {
                var checkin = Checkin();

                var privileges = checkin.GetPrivilege().ToList();
                Assert.Equal(new[] { "Free coffee", "Discount", "Dessert" }, privileges.Select(item => item.Description));
                // Each count is the one remaining value its entry sets, and the prefix names that
                // kind: a count of checks, a currency amount or positions.
                Assert.Equal(new[] { 3, 150, 2 }, privileges.Select(item => item.Count));
                Assert.Equal(new[] { "string_pcs_checks", "string_currency", "string_positions" }.Select(key => key.GetCultureString()), privileges.Select(item => item.CountPrefix));

                Assert.Equal(new[] { "Coupon", "Personal", "Second coupon" }, checkin.GetPersonalActions().Select(item => item.Description));
                Assert.Equal(new[] { "VIP" }, checkin.GetTags());
            }
        }
    }
}
