/*
 * Exercises the order jobs the way the front's screens would. CheckedInOrder repeats the steps
 * taken before payment; each test then closes, stornos, prints or disposes, and checks the
 * SailPlay file or the cheque lines. The order extensions are chained, and their order matters:
 * check-in data and the promo code are set before MarketingActionCalc, and the points discount is
 * added after the calc. Sends happen in the background, so results are awaited with
 * PluginHost.Becomes.
 */
using System.Collections.Generic;
using System.Linq;
using Awesome.Iiko.SailPlayClients.Enums;
using Awesome.Iiko.SailPlayClients.Params;
using Awesome.Iiko.SailPlayClients.Service;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Host;
using SailPlayPlugin.App;
using SailPlayPlugin.App.Extensions;
using SailPlayPlugin.App.Extensions.Order;
using SailPlayPlugin.App.Helpers;
using SailPlayPlugin.App.Models;
using Xunit;

namespace SailPlayPlugin.Tests
{
    /// <summary> The order jobs, with the plug-in started by the front and the test acting as the host. </summary>
    public class OrderJobsTests
    {
        /// <summary> What the screens do before payment: check-in, promo code, calc, points and discount. </summary>
        private static FrontOrder CheckedInOrder(PluginHost host, int points)
        {
            var order = host.Front.AddOrder(1, host.Cashier);
            order.AddProduct(host.Coffee, 2);
            // Looks up the host's seeded guest, who has 300 points, by phone through the plug-in's
            // user client; the response's Data is parsed into check-in data.
            var user = PluginContext.UserClient.GetUserInfo(new KeyValuePair<UserIdParam, object>(UserIdParam.Phone, PluginHost.Phone)).Data;
            // MarketingActionCalc uses the promo code set just before it, and AddSailPlayDiscount
            // writes the given points off against that calc.
            order.SetCheckinData(CheckinData.Parse(user))
                .SetPromocodeData("SALE10")
                .MarketingActionCalc()
                .AddSailPlayDiscount(points);
            return order;
        }

        [Fact]
        public void ClosedOrderWithCheckinIsSentOnceUnderTheGuestsPhone()
        {
            using (var host = new PluginHost())
            {
                var order = CheckedInOrder(host, 100);
                host.Front.CloseOrder(order);

                Assert.True(PluginHost.Becomes(() => order.IsSended()));
                var purchase = host.SailPlay.Purchases.Single();
                // The order number is the front's order number (1), a slash and the order's id.
                Assert.Equal($"1 / {order.Id}", purchase.OrderNum);
                Assert.Equal(PluginHost.Phone, purchase.Phone);
                Assert.Equal(100, purchase.PointsWrittenOff);
                Assert.Equal(new[] { "SALE10" }, purchase.Promocodes);
                // Two coffees at 200 make 400, and SALE10 takes 10 percent off, so the new prices
                // total 360.
                Assert.Equal(360m, purchase.Positions.Sum(position => position.NewPrice));
                // The guest starts with 300 points, has 100 written off and gains 13 accrued by
                // the service.
                Assert.Equal(300 - 100 + 13, host.SailPlay.Users.Single().Points);

                // A further change event for an already sent order must not send it again; the
                // one-second wait checks that no second purchase appears.
                host.Front.RaiseChanged(order.Id);
                Assert.False(PluginHost.Becomes(() => host.SailPlay.Purchases.Count > 1, 1));
            }
        }

        [Fact]
        public void ClosedOrderWithoutCheckinIsSentAnonymously()
        {
            using (var host = new PluginHost())
            {
                var order = host.Front.AddOrder(2, host.Cashier);
                order.AddProduct(host.Cake, 1);
                // With no check-in, the 300 cake is paid in cash, so the purchase has no phone,
                // writes off no points and names "Cash" as the payment type.
                order.AddPayment(host.Cash, 300);
                host.Front.CloseOrder(order);

                Assert.True(PluginHost.Becomes(() => host.SailPlay.Purchases.Count == 1));
                var purchase = host.SailPlay.Purchases.Single();
                Assert.Null(purchase.Phone);
                Assert.Equal(0, purchase.PointsWrittenOff);
                Assert.Equal(300m, purchase.Positions.Single().Price);
                Assert.Equal("Cash", purchase.Attributes.PaymentType);
            }
        }

        [Fact]
        public void StornedOrderIsDeletedFromSailPlay()
        {
            using (var host = new PluginHost())
            {
                var order = CheckedInOrder(host, 50);
                host.Front.CloseOrder(order);
                Assert.True(PluginHost.Becomes(() => order.IsSended()));

                host.Front.StornoOrder(order, host.Cashier);

                Assert.True(PluginHost.Becomes(() => host.SailPlay.Purchases.Count == 0));
                // After the storno the guest is back at exactly 300, so the 50 points written off
                // are returned and the accrual is undone.
                Assert.Equal(300, host.SailPlay.Users.Single().Points);
            }
        }

        [Fact]
        public void ChequeOfAnOrderWithACalcGetsTheLoyaltyBlock()
        {
            using (var host = new PluginHost())
            {
                var order = CheckedInOrder(host, 100);

                var lines = host.Front.PrintCheque(order);

                // Pair finds the single line that starts with the localized label for key and ends
                // with a space and the expected value.
                string Pair(string key, string right) => lines.Single(line => line.StartsWith(key.GetCultureString()) && line.EndsWith(" " + right));
                // The coffee line shows -40.00, which is 10 percent of 2 × 200.
                Assert.Contains(lines, line => line.StartsWith(" Coffee") && line.EndsWith("-40.00"));
                Pair("string_written_off_bonuses", "-100");
                Pair("string_promotion_discount", "-40.00");
                // The total of -140.00 is the 100 points written off plus the 40.00 promotion
                // discount.
                Pair("string_total_discount", "-140.00");
                Pair("string_bonuses_before_purchase", "300");
                Pair("string_accumulated_bonuses", "18");
                // 300 points before, minus 100 written off, plus 18 accrued gives 218.
                Pair("string_bonus_after_purchase", "218");

                var plain = host.Front.AddOrder(3, host.Cashier);
                plain.AddProduct(host.Cake, 1);
                // An order with no check-in or calc gets no loyalty lines at all.
                Assert.Empty(host.Front.PrintCheque(plain));
            }
        }

        [Fact]
        public void DisposedPluginNeitherSendsClosedOrdersNorPrintsTheLoyaltyBlock()
        {
            using (var host = new PluginHost())
            {
                var order = CheckedInOrder(host, 100);
                // Disposing the plug-in while the front lives on must stop both the cheque block
                // and the send.
                host.Plugin.Dispose();

                Assert.Empty(host.Front.PrintCheque(order));
                host.Front.CloseOrder(order);
                Assert.False(PluginHost.Becomes(() => host.SailPlay.Purchases.Count > 0, 1));
            }
        }

        [Fact]
        public void CalcDiscountAndClearingTakeTheScreensPath()
        {
            using (var host = new PluginHost())
            {
                var state = host.SailPlay;
                // A promo code with a 5 percent discount and the cake as a gift priced at 1. The
                // state is written back to the file because SailPlay reads a fresh copy on every
                // get.
                state.Promocodes.Add(new SailPlayPromocode { Code = "GIFT", DiscountPercent = 5, GiftSku = host.Cake.Id, GiftPrice = 1 });
                SailPlayService.Write(host.SailPlayPath, state);
                var order = host.Front.AddOrder(4, host.Cashier);
                order.AddProduct(host.Coffee, 1);
                order.SetPromocodeData("GIFT");

                order.MarketingActionCalc();
                var calc = order.GetMarketingActionCalcData();
                Assert.Equal(ResponceStatus.Success, calc.Status);
                // 200 less 5 percent gives 190.
                Assert.Equal(190m, calc.Cart.Positions.Single().NewPrice);
                Assert.Equal(host.Cake.Id, calc.GetGifts().Single().Sku);

                order.AddSailPlayDiscount(20);
                Assert.Equal(20, order.GetSailPlayPointsCount());
                Assert.Equal(10m, order.GetSailPlayDiscountPointsCount());
                var gift = order.Items.OfType<IOrderProductItem>().Single(item => item.Product.Id == host.Cake.Id);
                // The gift line carries the gift price of 1, not the cake's list price of 300.
                Assert.Equal(1m, gift.Price);
                var lines = host.Front.PrintCheque(order);
                // The line right after the localized gifts header names the cake.
                Assert.Equal(" Cake", lines[lines.IndexOf("string_gifts".GetCultureString()) + 1]);
                // A cake bought separately at the same price is added after the gift, and it must
                // survive the clearing.
                var bought = order.AddProduct(host.Cake, 1, 1m);

                // The edits are queued on a new session and then submitted. Afterwards no payments
                // remain and the gift line is gone, while the coffee and the bought cake remain,
                // with the bought cake still last.
                host.Front.Operations.CreateEditSession().ClearSailPlayPrefers(order).SubmitChanges(host.Front.Operations);

                Assert.Empty(order.Payments);
                Assert.Equal(new[] { host.Coffee.Id, host.Cake.Id }, order.Items.OfType<IOrderProductItem>().Select(item => item.Product.Id));
                Assert.Equal(bought.Id, order.Items.Last().Id);
            }
        }
    }
}
