/*
 * Drives the plug-in's delivery handling through the in-memory front. Each test builds a
 * PluginHost, adds delivery orders and then checks the SailPlay state that the host reads back
 * from its file. The first test writes the delivery service's file, which maps order ids to calc
 * ids, after the orders exist, and then raises change events so the plug-in reads that mapping.
 * The second test seeds a purchase directly in the SailPlay file and deletes orders through the
 * front. Background work is awaited with PluginHost.Becomes rather than asserted at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Awesome.Iiko.SailPlayClients.Models;
using Awesome.Iiko.SailPlayClients.Service;
using SailPlayPlugin.App.Extensions.Order;
using SailPlayPlugin.App.Helpers;
using Xunit;

namespace SailPlayPlugin.Tests
{
    /// <summary> The delivery jobs, with the plug-in started by the front and the test acting as the host. </summary>
    public class DeliveryJobsTests
    {
        [Fact]
        public void EvoDeliveryGetsItsCalcIdAndIsSentWhenClosed()
        {
            // The seed adds a second guest, whose phone matches the client below, and calc 77 with
            // one 500 position, so a purchase can be built from that calc.
            using (var host = new PluginHost(state =>
            {
                state.Users.Add(new SailPlayUser { Phone = "79990000002" });
                state.Calcs.Add(new SailPlayCalc
                {
                    Id = 77,
                    Positions = new List<CartPosition> { new CartPosition { Price = 500, NewPrice = 500, Product = new Product { Sku = "pizza", Quantity = 1, Price = 500 } } }
                });
            }))
            {
                // The client's phone carries a leading plus, while the purchase below is expected
                // to hold only the bare digits.
                var client = host.Front.AddClient("Anna", null, "+79990000002", "+" + PluginHost.Phone);
                var site = host.Front.AddDeliveryOrder(11, host.Cashier, "Site", client);
                var evo = host.Front.AddDeliveryOrder(12, host.Cashier, "evo", client);
                // Both orders map to calc 77, yet only the "evo" order is expected to get the calc
                // id. The file is written after the orders are created so their ids can serve as
                // keys; the doubled braces are literal braces in the interpolated string.
                File.WriteAllText(host.DeliveryPath, $"{{\"Deliveries\":{{\"{site.Id}\":77,\"{evo.Id}\":77}}}}");

                host.Front.RaiseChanged(site.Id);
                host.Front.RaiseChanged(evo.Id);
                // Polling is needed because the change is handled off the test thread.
                Assert.True(PluginHost.Becomes(() => evo.GetCalcIdData() == 77));

                host.Front.CloseOrder(site);
                host.Front.CloseOrder(evo);
                // Both orders are closed but only one purchase is expected; the last assert waits
                // one second to show that no second purchase follows.
                Assert.True(PluginHost.Becomes(() => host.SailPlay.Purchases.Count == 1));
                var purchase = host.SailPlay.Purchases.Single();
                Assert.Equal(evo.GetSailPlayOrderNum(), purchase.OrderNum);
                Assert.Equal(77, purchase.CalcId);
                Assert.Equal("79990000002", purchase.Phone);
                Assert.Null(site.GetCalcIdData());
                Assert.False(PluginHost.Becomes(() => host.SailPlay.Purchases.Count > 1, 1));
            }
        }

        [Fact]
        public void DeletingAnEvoDeliveryDeletesItsPurchaseOrIsCancelledWhenSailPlayFails()
        {
            using (var host = new PluginHost())
            {
                var sent = host.Front.AddDeliveryOrder(21, host.Cashier, "EVO", null);
                var unsent = host.Front.AddDeliveryOrder(22, host.Cashier, "EVO", null);
                var failing = host.Front.AddDeliveryOrder(23, host.Cashier, "EVO", null);
                var state = host.SailPlay;
                // Only "sent" has a purchase in the SailPlay file, keyed by its SailPlay order
                // number. Deleting "unsent" has nothing to remove, yet the delete still succeeds.
                state.Purchases.Add(new SailPlayPurchase { OrderNum = sent.GetSailPlayOrderNum() });
                SailPlayService.Write(host.SailPlayPath, state);

                Assert.True(host.Front.DeleteOrder(sent, host.Cashier));
                Assert.Empty(host.SailPlay.Purchases);
                Assert.True(host.Front.DeleteOrder(unsent, host.Cashier));

                // Moving the file away makes the SailPlay service unreachable. The third delete is
                // then refused, a popup is shown and the order stays in the front.
                File.Move(host.SailPlayPath, host.SailPlayPath + ".away");
                Assert.False(host.Front.DeleteOrder(failing, host.Cashier));
                Assert.Equal(new[] { "string_unable_to_access_sailplay_for_permanent_removal_please_try_again_later".GetCultureString() }, host.Front.Popups);
                Assert.Contains(host.Front.Operations.GetOrders(), order => order.Id == failing.Id);
            }
        }
    }
}
