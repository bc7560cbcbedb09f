/*
 * Runs the plug-in end to end against an in-memory host. It first builds a fresh working folder
 * and makes it the current directory, then gives the front a cashier, payment types and products,
 * and only then starts the plug-in. While the plug-in is alive, a hall order goes through
 * check-in, calc, payment, close and storno. A delivery then goes through calc-id pickup, close
 * and deletion. The plug-in's handlers run in the background, so each effect is awaited by
 * polling, and the SailPlay side is read back from sailplay.json in the working folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Awesome.Iiko.SailPlayClients.Params;
using Awesome.Iiko.SailPlayClients.Service;
using Newtonsoft.Json;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Host;
using SailPlayPlugin.App;
using SailPlayPlugin.App.Extensions.Order;
using SailPlayPlugin.App.Models;

namespace SailPlayPlugin.Example
{
    /// <summary>
    /// Plays the host: starts the in-memory front and the plug-in in a working folder laid out from data/, then takes a hall
    /// order and an EVO delivery through the plug-in's jobs, printing what the front and the SailPlay stand-in hold.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Used for the guest lookup and, with a leading '+', as the delivery client's phone.
        /// </summary>
        private const string GuestPhone = "79990000001";

        public static int Main()
        {
            // Has to come first: it changes the process's current directory, and the relative
            // paths sailplay.json and delivery.json below resolve against it.
            var work = LayOutWorkingFolder();
            using (var front = new InMemoryFront(work))
            {
                var cashier = front.AddUser("Cashier", Consts.IikoUserPin);
                var cash = front.AddPaymentType("Cash", PaymentTypeKind.Cash);
                front.AddPaymentType("SailPlay", PaymentTypeKind.External);
                front.AddPaymentType("SailPlay discount", PaymentTypeKind.External, "SailPlay discount");
                var cappuccino = front.AddProduct("Cappuccino", 200);
                var syrup = front.AddProduct("Vanilla syrup", 40);
                var cheesecake = front.AddProduct("Cheesecake", 300);

                // The plug-in is created only after the front has its users, payment types and
                // products, and it is disposed before the front's messages are printed.
                using (new SailPlayFrontPlugin())
                {
                    Step("Hall order 101: two cappuccinos with syrup and a cheesecake");
                    var order = front.AddOrder(101, cashier);
                    order.AddProduct(cappuccino, 2, syrup);
                    order.AddProduct(cheesecake, 1);

                    Step("Check-in, promo code SALE10, calc and 100 points, as the guest's screen does");
                    var guest = PluginContext.UserClient.GetUserInfo(new KeyValuePair<UserIdParam, object>(UserIdParam.Phone, GuestPhone)).Data;
                    order.SetCheckinData(CheckinData.Parse(guest))
                        .SetPromocodeData("SALE10")
                        .MarketingActionCalc()
                        .AddSailPlayDiscount(100);
                    // Read after the whole chain, so it holds the result of MarketingActionCalc;
                    // the cart sum printed is the total of every position's NewPrice.
                    var calc = order.GetMarketingActionCalcData();
                    Console.WriteLine($"calc: status {calc.Status}, new cart sum {calc.Cart.Positions.Sum(position => position.NewPrice)}, points to accrue {calc.Cart.TotalPoints}, points at most {calc.Cart.TotalDiscountPointsMaxForUser}");
                    PrintOrder(order);

                    Step("Cheque");
                    front.PrintCheque(order).ForEach(Console.WriteLine);

                    Step("The rest in cash, then the order is closed");
                    // Pays whatever the earlier payments leave of ResultSum: with a result of 700
                    // and 100 already paid, cash gets 600.
                    order.AddPayment(cash, order.ResultSum - order.Payments.Sum(payment => payment.Sum));
                    front.CloseOrder(order);
                    // Closing returns before the background handler has sent the purchase, so the
                    // flag is polled.
                    Wait(() => order.IsSended(), "the purchase to reach SailPlay");
                    PrintSailPlay();

                    Step("Storno");
                    front.StornoOrder(order, cashier);
                    // Waits until SailPlay holds no purchase at all, not just until this order's
                    // purchase is gone.
                    Wait(() => !SailPlay().Purchases.Any(), "the purchase to leave SailPlay");
                    PrintSailPlay();

                    Step("EVO delivery 102: the delivery site registered it with SailPlay calc 501");
                    var client = front.AddClient("Anna Ivanova", null, "+" + GuestPhone);
                    var delivery = front.AddDeliveryOrder(102, cashier, "EVO", client);
                    delivery.AddProduct(front.AddProduct("Pizza Margherita", 600), 1);
                    // Written into the working folder before the change is raised. It maps the
                    // delivery's id to calc 501, which the wait below expects to find on the
                    // delivery.
                    File.WriteAllText("delivery.json", JsonConvert.SerializeObject(new { Deliveries = new Dictionary<Guid, int> { { delivery.Id, 501 } } }, Formatting.Indented));
                    front.RaiseChanged(delivery.Id);
                    Wait(() => delivery.GetCalcIdData() == 501, "the calc id to reach the delivery");
                    Console.WriteLine($"delivery 102 keeps calc id {delivery.GetCalcIdData()}");

                    Step("The delivery is closed");
                    front.CloseOrder(delivery);
                    Wait(() => delivery.IsSended(), "the delivery to reach SailPlay");
                    PrintSailPlay();

                    Step("The delivery is deleted");
                    Console.WriteLine($"deleted: {front.DeleteOrder(delivery, cashier)}");
                    PrintSailPlay();
                }

                // Printed after the plug-in is disposed, so they cover everything shown up to its
                // disposal.
                Step("Messages the front showed");
                front.Messages.ForEach(Console.WriteLine);
                front.Popups.ForEach(Console.WriteLine);
            }

            return 0;
        }

        /// <summary> A fresh working folder with the settings and the stand-ins' files from data/; the stand-ins' paths in the settings are relative to it. </summary>
        private static string LayOutWorkingFolder()
        {
            var bin = AppDomain.CurrentDomain.BaseDirectory;
            var work = Path.Combine(bin, "work");
            // Each run starts from an empty work folder under the binaries: an earlier one is
            // deleted with all its contents. Then only the top-level files of data/ are copied in,
            // as GetFiles does not recurse.
            if (Directory.Exists(work))
            {
                Directory.Delete(work, true);
            }

            Directory.CreateDirectory(work);
            foreach (var file in Directory.GetFiles(Path.Combine(bin, "data")))
            {
                File.Copy(file, Path.Combine(work, Path.GetFileName(file)));
            }

            // This is process-wide, so every relative path used afterwards points into the work
            // folder.
            Directory.SetCurrentDirectory(work);
            Console.WriteLine($"working folder: {work}");
            return work;
        }

        /// <summary>
        /// Reads the file anew on each call, so it shows what SailPlay holds at that moment.
        /// </summary>
        private static SailPlayState SailPlay() => SailPlayService.Read("sailplay.json");

        private static void PrintOrder(IOrder order)
        {
            Console.WriteLine($"order {order.Number}: sum {order.ResultSum}, status {order.Status}");
            foreach (var payment in order.Payments)
            {
                Console.WriteLine($"  payment {payment.Type.Name}: {payment.Sum}");
            }
        }

        private static void PrintSailPlay()
        {
            var state = SailPlay();
            foreach (var user in state.Users)
            {
                Console.WriteLine($"SailPlay guest {user.Phone}: {user.Points} points");
            }

            foreach (var purchase in state.Purchases)
            {
                // Paid is the positions' NewPrice total minus the points written off: positions of
                // 500 with 100 points give 400. A missing phone prints as anonymous and a missing
                // calc id as '-'.
                Console.WriteLine($"SailPlay purchase {purchase.OrderNum}: guest {purchase.Phone ?? "anonymous"}, calc {purchase.CalcId?.ToString() ?? "-"}, " +
                    $"paid {purchase.Positions.Sum(position => position.NewPrice) - purchase.PointsWrittenOff}, points -{purchase.PointsWrittenOff} +{purchase.PointsAccrued}");
            }

            if (!state.Purchases.Any())
            {
                Console.WriteLine("SailPlay holds no purchase");
            }
        }

        private static void Step(string title)
        {
            Console.WriteLine();
            Console.WriteLine($"== {title}");
        }

        /// <summary> Polls for an effect of the plug-in's handlers, which run in the background. </summary>
        private static void Wait(Func<bool> condition, string what)
        {
            // Checks the condition before each sleep, so a condition already met returns at once.
            // Otherwise it checks every 20 ms and throws TimeoutException after 10 seconds;
            // nothing in Main catches it.
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed > TimeSpan.FromSeconds(10))
                {
                    throw new TimeoutException($"Waited too long for {what}");
                }

                Thread.Sleep(20);
            }
        }
    }
}
