/*
 * Builds a fresh test environment for each test. It sets up an in-memory iikoFront host with a
 * cashier, an admin, four payment types and two products, plus an in-memory SailPlay server with
 * one department and a guest holding 500 points. The constructor first resets PluginContext and
 * lets the caller adjust Config through the configure callback. It then writes both config files
 * as XML into a new temp folder, and only after that, by default, constructs SailPlayPlugin, so
 * the plug-in starts from the adjusted files. Dispose undoes this in turn: the plug-in, then
 * SailPlayServer's reset, then the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Clients.SailPlay.InMemory;
using SailPlayConfig = Clients.SailPlay.Models.SailPlayConfig;
using Plugin.SailPlay.App.Extensions;
using Plugin.SailPlay.App.Helpers.Config;
using PluginConfig = Plugin.SailPlay.App.Models.PluginConfig;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.InMemory;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Plugin.SailPlay.Tests
{
    /// <summary>
    /// The in-memory iikoFront with the plug-in's config files and an in-memory SailPlay; starts the plug-in as iikoFront does.
    /// </summary>
    public sealed class PluginFixture : IDisposable
    {
        public const string SailPlayAddress = "http://localhost/sailplay-tests";
        /// <summary>
        /// The guest registered in SailPlay below; tests use this number to look the guest up and
        /// to scan or check in by phone.
        /// </summary>
        public const string GuestPhone = "79991112233";

        public InMemoryHost Host { get; }
        public SailPlayServer SailPlay { get; }
        public string Configs { get; }
        public PluginConfig Config { get; }
        public User Cashier { get; }
        public User Admin { get; }
        public PaymentType Cash { get; }
        public PaymentType Points { get; }
        public PaymentType Discount { get; }
        public PaymentType YandexPay { get; }
        public Product Latte { get; }
        public Product Cheesecake { get; }
        /// <summary>
        /// Stays null when the fixture is built with start false; Dispose allows for that.
        /// </summary>
        public SailPlayPlugin Plugin { get; private set; }

        public PluginFixture(Action<PluginFixture> configure = null, bool start = true)
        {
            // Runs before anything is built so module state left by an earlier fixture does not
            // reach this host or plug-in.
            PluginContext.ResetModule();
            // A GUID-named folder keeps each fixture's config files apart from every other run.
            Configs = Path.Combine(Path.GetTempPath(), "sailplay-tests-" + Guid.NewGuid().ToString("N"));
            Host = new InMemoryHost(Configs);
            Cashier = Host.AddUser("Cashier", "1111", "79990000001");
            Admin = Host.AddUser("Admin", "9999", "79990000002", Host.AddRole("Admin", "B_ADM"));
            Cash = Host.AddPaymentType("Cash", PaymentTypeKind.Cash);
            Points = Host.AddPaymentType("SailPlay", PaymentTypeKind.External, "sailplaypay");
            Discount = Host.AddPaymentType("SailPlayDiscount", PaymentTypeKind.External, "sailplay discount");
            YandexPay = Host.AddPaymentType("Yandex Pay", PaymentTypeKind.External, "YandexQuickPay");
            // The prices 250 and 300 feed the sums the payment-screen tests assert.
            Latte = Host.AddProduct("Latte", "1001", 250);
            Cheesecake = Host.AddProduct("Cheesecake", "1003", 300);

            SailPlay = SailPlayServer.Create(SailPlayAddress);
            SailPlay.AddDepartment("100", "department-key", "1111");
            SailPlay.AddUser(GuestPhone, "1234567890").FirstName = "Anna";
            // 500 is the balance tests read back as the guest's TotalPoints.
            SailPlay.AddPoints(GuestPhone, 500);

            Config = new PluginConfig
            {
                PinCode = "1111", SailPlayServer = SailPlayAddress, StoreDepartmentId = "100", StoreDepartmentKey = "department-key",
                EnabledChequeProcessor = true, EnabledBonusWriteOff = true
            };
            // Runs after the defaults are set and before the files are written, so changes to
            // Config or to Host settings are in place when the plug-in loads.
            configure?.Invoke(this);
            WriteConfig(PluginConfigLoader.FileName, Config);
            // The client config repeats the plug-in's PIN, server address and department, so both
            // point at the same in-memory SailPlay.
            WriteConfig(SailPlayConfigLoader.FileName, new SailPlayConfig
            {
                PinCode = Config.PinCode, Server = SailPlayAddress, StoreDepartmentId = "100", StoreDepartmentKey = "department-key"
            });

            // With start false no plug-in is created and Plugin stays null.
            if (start)
                Plugin = new SailPlayPlugin();
        }

        /// <summary>
        /// Serializes with ToXml into the fixture's folder, replacing any file of the same name.
        /// </summary>
        public void WriteConfig<T>(string fileName, T config) where T : class
            => File.WriteAllText(Path.Combine(Configs, fileName), config.ToXml());

        public Order OpenOrder(params Product[] products)
        {
            var order = Host.CreateOrder(Cashier);
            foreach (var product in products)
                Host.AddItem(order, product);
            return order;
        }

        /// <summary>
        /// Polls every 50 ms until the condition holds or the timeout passes, then asserts once
        /// more. With the default 5000 ms that is about 100 checks, and a condition that turns true
        /// on the last poll still passes.
        /// </summary>
        public static void WaitUntil(Func<bool> condition, int milliseconds = 5000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < milliseconds)
                Thread.Sleep(50);
            Assert.True(condition(), "condition not met in time");
        }

        /// <summary>
        /// True when any host log line contains the text as a substring.
        /// </summary>
        public bool Logged(string text) => Host.Log.Lines.Any(line => line.Contains(text));

        public void Dispose()
        {
            Plugin?.Dispose();
            SailPlayServer.Reset();
            // IOException is swallowed so a locked or already removed folder cannot fail teardown.
            try { Directory.Delete(Configs, true); } catch (IOException) { }
        }
    }
}
