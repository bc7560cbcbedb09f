/*
 * Checks the rules the order jobs rest on. These are external data set on the order shown on
 * screen, the way GetCart flattens order items, modifiers, compound halves and services into cart
 * positions, and the way GetOrderAttributes names the payment and delivery types from an order's
 * payments and service type.
 */
using System.Linq;
using Awesome.Iiko.SailPlayClients.Extensions;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Host;
using SailPlayPlugin.App.Extensions;
using SailPlayPlugin.App.Extensions.Order;
using Xunit;

namespace SailPlayPlugin.Tests
{
    /// <summary> The rules the order jobs rest on: external data, the cart and the purchase attributes. </summary>
    public class OrderRulesTests
    {
        [Fact]
        public void ExternalDataOfTheOrderOnScreenGoesThroughTheCurrentOrder()
        {
            using (var host = new PluginHost())
            {
                var order = host.Front.AddOrder(1, host.Cashier);
                // The order is put on screen first, so both setting and reading the promo code
                // must go through the current order.
                host.Front.OrderOnScreen = order;

                order.SetPromocodeData("SALE10");

                Assert.Equal("SALE10", order.GetPromocodeData());
            }
        }

        [Fact]
        public void CartHoldsProductsModifiersCompoundHalvesAndServices()
        {
            using (var host = new PluginHost())
            {
                var delivery = host.Front.AddProduct("Delivery", 150);
                var order = host.Front.AddOrder(1, host.Cashier);
                // Two coffees at 200 each, with one syrup modifier.
                var coffee = (IOrderProductItem)order.AddProduct(host.Coffee, 2, host.Syrup);
                // A compound item whose components are the cake and the coffee, with the syrup
                // given in each of the two arrays.
                var pizza = order.AddCompound(1, host.Cake, host.Coffee, new[] { host.Syrup }, new[] { host.Syrup });
                var service = order.AddService(delivery);

                var cart = order.Items.GetCart().Values.ToList();

                // Seven positions: the coffee, its syrup, three positions under the compound, one
                // modifier under its primary component, and the service.
                Assert.Equal(7, cart.Count);
                var coffeeLine = cart.Single(item => item.Sku == host.Coffee.Id.ToString() && !item.IsModifer && item.Quantity == 2);
                // 400 is 2 × 200.
                Assert.Equal(400m, coffeeLine.Price);
                var syrup = cart.Single(item => item.ParentPositionNum == coffee.Id.ToInt32());
                Assert.True(syrup.IsModifer);
                // The syrup's 100 is its 50 times the coffee's quantity of 2.
                Assert.Equal(100m, syrup.Price);
                var halves = cart.Where(item => item.ParentPositionNum == System.Math.Abs(pizza.Id.ToInt32())).ToList();
                // 150 and 100 are half of the cake's 300 and half of the coffee's 200, and 50 is
                // the syrup's price.
                Assert.Equal(new[] { 150m, 100m, 50m }, halves.Select(item => item.Price).OrderByDescending(price => price));
                // This modifier's parent number is the absolute value of the compound's id plus
                // its primary component's id.
                Assert.Single(cart, item => item.IsModifer && item.ParentPositionNum == System.Math.Abs(pizza.Id.ToInt32() + pizza.PrimaryComponent.Id.ToInt32()));
                var serviceLine = cart.Single(item => item.Sku == delivery.Id.ToString());
                // The service is a single unit at its price of 150.
                Assert.Equal(1m, serviceLine.Quantity);
                Assert.Equal(150m, serviceLine.Price);
            }
        }

        [Fact]
        public void AttributesNameThePaymentAndDeliveryTypes()
        {
            using (var host = new PluginHost())
            {
                var order = host.Front.AddOrder(1, host.Cashier);
                // An order with no payments gets "None".
                Assert.Equal("None", order.GetOrderAttributes().PaymentType);

                order.AddPayment(host.Points, 50);
                order.AddPayment(host.Cash, 100);
                var attributes = order.GetOrderAttributes();
                // The external points payment does not count toward the type, so points plus cash
                // reads as "Cash"; an ordinary order is "Common" and has NotDiscount set to
                // "true".
                Assert.Equal("Cash", attributes.PaymentType);
                Assert.Equal("Common", attributes.DeliveryType);
                Assert.Equal("true", attributes.NotDiscount);

                order.AddPayment(host.CardPayment, 100);
                // Cash plus card reads as "Combined".
                Assert.Equal("Combined", order.GetOrderAttributes().PaymentType);

                var delivery = host.Front.AddDeliveryOrder(2, host.Cashier, "EVO", null, OrderServiceType.DeliveryPickUp);
                attributes = delivery.GetOrderAttributes();
                Assert.Equal("DeliveryPickUp", attributes.DeliveryType);
                // The pickup delivery takes its delivery type from its service type and has no
                // NotDiscount value.
                Assert.Null(attributes.NotDiscount);
            }
        }
    }
}
