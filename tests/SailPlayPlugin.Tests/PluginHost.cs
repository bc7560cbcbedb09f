/*
 * Builds a throwaway environment in a temp folder. The folder holds the SailPlay state file, the
 * delivery service's file and both config files pointing at them, then an in-memory front is built
 * over that folder and, unless start is false, the plug-in. The seeded state holds one guest with
 * 300 points and the SALE10 code, and seed can add more before the file is written. Tests read
 * SailPlay afresh from the file on each get, and Dispose tears down the plug-in, the front and the
 * folder in that order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Awesome.Iiko.SailPlayClients.Service;
using CofixDeliveryClient.Models;
using Newtonsoft.Json;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Host;
using SailPlayPlugin;
using SailPlayPlugin.App;
using SailPlayPlugin.App.Extensions;
using SailPlayPlugin.App.Helpers;
using SailPlayPlugin.App.Models;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SailPlayPlugin.Tests
{
    /// <summary>
    /// The in-memory front and the plug-in it started, in a folder of their own, with the SailPlay and delivery services' files.
    /// </summary>
    public sealed class PluginHost : IDisposable
    {
        public const string Phone = "79990000001";
        public const string Card = "1234567";

        /// <summary>
        /// seed runs after the default guest and code are added and before the file is written;
        /// deliveries maps order ids to calc ids for the delivery file.
        /// </summary>
        public PluginHost(Action<SailPlayState> seed = null, Dictionary<Guid, int> deliveries = null, bool start = true)
        {
            // A new GUID for each host keeps each test's files apart.
            Folder = Path.Combine(Path.GetTempPath(), "sailplay-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            SailPlayPath = Path.Combine(Folder, "sailplay.json");
            DeliveryPath = Path.Combine(Folder, "delivery.json");

            var state = new SailPlayState();
            state.Users.Add(new SailPlayUser { Phone = Phone, CardNumber = Card, FirstName = "Anna", MiddleName = "Petrovna", Points = 300 });
            state.Promocodes.Add(new SailPlayPromocode { Code = "SALE10", DiscountPercent = 10 });
            seed?.Invoke(state);
            SailPlayService.Write(SailPlayPath, state);
            File.WriteAllText(DeliveryPath, JsonConvert.SerializeObject(new { Deliveries = deliveries ?? new Dictionary<Guid, int>() }));
            // The plug-in's config points SailPlayServer at the same state file that SailPlay
            // reads.
            File.WriteAllText(Path.Combine(Folder, PluginConfigHelper.ConfigFileName), new PluginConfig { SailPlayServer = SailPlayPath }.ToXml());
            File.WriteAllText(Path.Combine(Folder, CofixClientConfigLoader.ConfigFileName), new CofixClientConfig { Server = DeliveryPath }.ToXml());

            Front = new InMemoryFront(Folder);
            // The cashier is created with the pin from Consts.IikoUserPin.
            Cashier = Front.AddUser("Cashier", Consts.IikoUserPin);
            Cash = Front.AddPaymentType("Cash", PaymentTypeKind.Cash);
            CardPayment = Front.AddPaymentType("Card", PaymentTypeKind.Card);
            Points = Front.AddPaymentType("SailPlay", PaymentTypeKind.External);
            Discount = Front.AddPaymentType("Loyalty discount", PaymentTypeKind.External, "SailPlay discount");
            Coffee = Front.AddProduct("Coffee", 200);
            Cake = Front.AddProduct("Cake", 300);
            Syrup = Front.AddProduct("Syrup", 50);
            if (start)
            {
                // The plug-in is created last, after the users, payment types and products exist
                // in the front.
                Plugin = new SailPlayFrontPlugin();
            }
        }

        public string Folder { get; }
        public string SailPlayPath { get; }
        public string DeliveryPath { get; }
        public InMemoryFront Front { get; }
        public SailPlayFrontPlugin Plugin { get; }
        public IUser Cashier { get; }
        public IPaymentType Cash { get; }
        public IPaymentType CardPayment { get; }
        public IPaymentType Points { get; }
        public IPaymentType Discount { get; }
        public IProduct Coffee { get; }
        public IProduct Cake { get; }
        public IProduct Syrup { get; }

        /// <summary> What the SailPlay service holds now. </summary>
        public SailPlayState SailPlay => SailPlayService.Read(SailPlayPath);

        /// <summary> Polls until the condition holds; false when it did not within the time limit. </summary>
        public static bool Becomes(Func<bool> condition, double seconds = 10)
        {
            // Checks every 20 ms until the deadline, then once more, so a condition that becomes
            // true right at the deadline still counts. With seconds set to 1 it is used to show
            // that something does not happen.
            var watch = Stopwatch.StartNew();
            while (watch.Elapsed.TotalSeconds < seconds)
            {
                if (condition())
                {
                    return true;
                }

                Thread.Sleep(20);
            }

            return condition();
        }

        public void Dispose()
        {
            // Plugin is null when the host was built with start: false; the folder is deleted
            // last, with everything in it.
            Plugin?.Dispose();
            Front.Dispose();
            Directory.Delete(Folder, true);
        }
    }
}
