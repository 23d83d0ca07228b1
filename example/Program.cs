// Example host: plays iikoFront's part for the plug-in on the in-memory host and prints what the plug-in did.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Clients.LocalChanel;
using Clients.SailPlay.InMemory;
using Clients.SailPlay.Models;
using Oem.Client;
using Plugin.SailPlay;
using Plugin.SailPlay.App.Extensions;
using Plugin.SailPlay.App.Helpers.Config;
using Plugin.SailPlay.App.Models;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.InMemory;
using YandexPay.Sdk.Models;
using YandexPay.Server;

namespace Plugin.SailPlay.Example
{
    /// <summary>
    /// Reads commands one per line and replays each one as an event on the in-memory host. After
    /// each command it prints what the plug-in logged, sent, showed or changed.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// The in-memory SailPlay server is created at this address, and both SailPlay config files
        /// name the same address.
        /// </summary>
        private const string SailPlayAddress = "http://localhost/sailplay";
        /// <summary>
        /// The local Yandex Pay server is started with this key, and the key is written again as
        /// AuthorizationToken in that server's config.
        /// </summary>
        private const string YPayKey = "example-api-key";

        private static InMemoryHost _host;
        /// <summary>
        /// The current order. It stays null until an open or delivery command, and while it is null
        /// Print skips the order section.
        /// </summary>
        private static Order _order;
        private static SailPlayServer _sailPlay;
        /// <summary>
        /// Counts of log lines and pipe-file lines already printed; Print shows only the lines that
        /// come after them.
        /// </summary>
        private static int _logLines, _pipeLines;
        /// <summary>
        /// Path taken from a new PipeClient; Print echoes any lines added to this file.
        /// </summary>
        private static readonly string PipeFile = new PipeClient().FilePath;

        private static int Main(string[] args)
        {
            // A fresh GUID-named folder under the temp path keeps the config files of separate
            // runs apart.
            var configs = Path.Combine(Path.GetTempPath(), "sailplay-example-" + Guid.NewGuid().ToString("N"));
            _host = new InMemoryHost(configs);
            _host.Settings.UICulture = new CultureInfo("ru-RU");
            // Only the Admin user gets this role; the cashier has no role.
            var admins = _host.AddRole("Admin", "B_ADM");
            var cashier = _host.AddUser("Cashier", "1111", "79990000001");
            _host.AddUser("Admin", "9999", "79990000002", admins);
            _host.AddPaymentType("Card", PaymentTypeKind.Card);
            _host.AddPaymentType("Cash", PaymentTypeKind.Cash);
            // The three external payment types carry payment system keys, while the card and cash
            // types have none.
            _host.AddPaymentType("SailPlay", PaymentTypeKind.External, "sailplaypay");
            _host.AddPaymentType("SailPlayDiscount", PaymentTypeKind.External, "sailplay discount");
            _host.AddPaymentType("Yandex Pay", PaymentTypeKind.External, "YandexQuickPay");
            _host.AddProduct("Latte", "1001", 250);
            _host.AddProduct("Croissant", "1002", 150);
            _host.AddProduct("Cheesecake", "1003", 300);

            // Department "100", its key and "1111" match the StoreDepartmentId, StoreDepartmentKey
            // and PinCode written into both SailPlay configs below.
            var sailPlay = _sailPlay = SailPlayServer.Create(SailPlayAddress);
            sailPlay.AddDepartment("100", "department-key", "1111");
            // This guest starts with 500 points, so "points 79991112233" prints that balance.
            var guest = sailPlay.AddUser("79991112233", "1234567890");
            guest.FirstName = "Anna";
            sailPlay.AddPoints("79991112233", 500);
            // The WELCOME promocode below is tied to this action through its Id.
            var action = sailPlay.AddAction(new SailPlayAction { Name = "Welcome", DiscountPercent = 10 });
            sailPlay.AddPromocode("WELCOME", action.Id);
            // The cashier's code is also registered as a SailPlay user.
            sailPlay.AddUser(cashier.Code);
            // One OEM client is added with true and one with false plus a reason text, so both
            // outcomes can be tried.
            OemPartner.AddClient("OEM-1001", true);
            OemPartner.AddClient("OEM-2002", false, "The partner has blocked this card");

            // The server's BaseUrl is written into the Yandex Pay config below, and the using
            // disposes the server when Main returns.
            using var yandexPay = new YandexPayServer(YPayKey);
            yandexPay.Start();

            // The config files go into the same folder the host was given. Country takes the
            // process culture, not the ru-RU UI culture set on the host.
            File.WriteAllText(Path.Combine(configs, PluginConfigLoader.FileName), new PluginConfig
            {
                PinCode = "1111", SailPlayServer = SailPlayAddress, StoreDepartmentId = "100", StoreDepartmentKey = "department-key",
                Country = CultureInfo.CurrentCulture.Name, EnabledChequeProcessor = true, EnabledBonusWriteOff = true,
                EnabledMtsPremium = true, EnabledMtsCashback = true
            }.ToXml());
            File.WriteAllText(Path.Combine(configs, SailPlayConfigLoader.FileName), new SailPlayConfig
            {
                PinCode = "1111", Server = SailPlayAddress, StoreDepartmentId = "100", StoreDepartmentKey = "department-key"
            }.ToXml());
            File.WriteAllText(Path.Combine(configs, YQuickPayConfigLoader.FileName), new YPayConfiguration
            {
                Server = yandexPay.BaseUrl, AuthorizationToken = YPayKey, OrderPrefix = "example", BranchId = "branch-1"
            }.ToXml());

            // Lines already in the pipe file from earlier runs are counted here so that Print does
            // not echo them.
            _pipeLines = File.Exists(PipeFile) ? File.ReadAllLines(PipeFile).Length : 0;
            // The plug-in is created only after every config file is written and both servers are
            // set up.
            var plugin = new SailPlayPlugin();
            PrintMenu();
            Print();

            // A file named by the first argument replaces console input, so a script can be
            // replayed. Reading stops at the end of input.
            var input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
            string line;
            while ((line = input.ReadLine()) != null)
            {
                line = line.Trim();
                // Blank lines and lines starting with # are skipped without an echo or a Print.
                if (line.Length == 0 || line.StartsWith("#")) continue;
                Console.WriteLine("> " + line);
                try
                {
                    // Splitting into at most two parts keeps the rest of the line as one argument:
                    // "add 1001 2" gives "add" and "1001 2".
                    Play(line.Split(new[] { ' ' }, 2), cashier, sailPlay);
                }
                catch (Exception e)
                {
                    Console.WriteLine("  ! " + e.Message);
                }
                Print();
            }

            // The final Print shows anything added while the plug-in was being disposed. Main
            // always returns 0.
            plugin.Dispose();
            Print();
            return 0;
        }

        /// <summary>
        /// Maps one command word to a host action, mostly on the current order. An unknown word
        /// throws ArgumentException, which Main prints as an error line.
        /// </summary>
        private static void Play(string[] command, User cashier, SailPlayServer sailPlay)
        {
            // The argument is null when the line holds only the command word, so commands that
            // need an argument throw and Main reports the error.
            var argument = command.Length > 1 ? command[1].Trim() : null;
            switch (command[0])
            {
                case "open":
                    _order = _host.CreateOrder(cashier);
                    _host.OpenOrderEditScreen(_order);
                    break;
                case "add":
                    var parts = argument.Split(' ');
                    // Single needs exactly one product with that number. The amount defaults to 1
                    // and is parsed with the invariant culture, so "add 1002 0.5" adds half a
                    // croissant costing 75, even under ru-RU.
                    _host.AddItem(_order, _host.Products.Single(p => p.Number == parts[0]), parts.Length > 1 ? decimal.Parse(parts[1], CultureInfo.InvariantCulture) : 1);
                    break;
                case "scan":
                    Console.WriteLine("  handled: " + _host.ScanBarcode(argument, _order));
                    break;
                case "payment-screen":
                    Console.WriteLine("  navigated: " + _host.NavigateToPaymentScreen(_order));
                    break;
                case "pay":
                    var type = _host.PaymentTypes.Single(t => t.Name == argument);
                    // Pays whatever is left: with Latte 250 and Croissant 150 and 100 already
                    // paid, the payment is 400 - 100 = 300.
                    Console.WriteLine("  paid: " + _host.Pay(_order, type, _order.ResultSum - _order.PaidSum));
                    break;
                case "storno":
                    Console.WriteLine("  storned: " + _host.Storno(_order));
                    break;
                case "cheque":
                    // Null results from the cheque processors are skipped, and the markup of each
                    // after-cheque document is printed.
                    foreach (var result in _host.RunChequeTaskProcessors(_order).Where(r => r != null))
                        foreach (var document in result.AfterCheque) Console.WriteLine("  cheque: " + document.Markup);
                    break;
                case "delivery":
                    // Creates a client from the argument and a new delivery order for that client
                    // holding the first catalogue product, which replaces the current order.
                    var client = _host.AddClient("Delivery guest", null, argument);
                    _order = _host.CreateDeliveryOrder("EVO", client);
                    _host.AddItem(_order, _host.Products[0]);
                    break;
                case "cafe-open": _host.OpenCafeSession(); break;
                case "cafe-close": _host.CloseCafeSession(); break;
                case "session-open": _host.OpenPersonalSession(_host.Users.Single(u => u.Name == argument)); break;
                case "session-close": _host.ClosePersonalSession(_host.Users.Single(u => u.Name == argument)); break;
                case "menu":
                    // The Admin user is queued on the view manager right before each press.
                    _host.ViewManager.QueueUser(_host.Users.Single(u => u.Name == "Admin"));
                    Console.WriteLine("  pressed: " + _host.PressPluginsMenuButton(argument));
                    break;
                case "order-button":
                    Console.WriteLine("  pressed: " + _host.PressOrderEditScreenButton(argument, _order));
                    break;
                case "culture":
                    _host.ChangeCulture(new CultureInfo(argument));
                    PrintMenu();
                    break;
                // Blocks this thread for the given number of milliseconds, after which Print runs
                // as it does after every command.
                case "wait": Thread.Sleep(int.Parse(argument)); break;
                case "points":
                    // Reads the balance directly from the SailPlay server, not through the
                    // plug-in.
                    var user = sailPlay.User(argument);
                    Console.WriteLine($"  SailPlay {argument}: {user.Points} points");
                    break;
                default: throw new ArgumentException("unknown event: " + command[0]);
            }
        }

        /// <summary>
        /// Lists the plug-in menu button names the host holds at the moment; it runs again after
        /// each culture change.
        /// </summary>
        private static void PrintMenu() => Console.WriteLine("  menu: " + string.Join(", ", _host.PluginsMenuButtons));

        /// <summary>
        /// Log and pipe output are printed only past the remembered counts. Messages, purchases and
        /// popups follow, then the current order if there is one.
        /// </summary>
        private static void Print()
        {
            var lines = _host.Log.Lines.ToArray();
            foreach (var line in lines.Skip(_logLines)) Console.WriteLine("  log: " + line);
            _logLines = lines.Length;
            // A missing pipe file counts as empty.
            var pipe = File.Exists(PipeFile) ? File.ReadAllLines(PipeFile) : new string[0];
            foreach (var message in pipe.Skip(_pipeLines)) Console.WriteLine("  bravanex: " + message);
            _pipeLines = pipe.Length;
            // No count is kept for these lists, so every entry they hold is printed again on each
            // call.
            foreach (var message in _host.Messages) Console.WriteLine($"  message: [{message.Kind}] {message.Text}");
            foreach (var purchase in _sailPlay.Purchases)
                Console.WriteLine($"  SailPlay purchase {purchase.OrderNum}: {purchase.Price}, points +{purchase.PointsDelta} -{purchase.DebitedPoints}{(purchase.Deleted ? ", deleted" : "")}");
            foreach (var popup in _host.ViewManager.Popups) Console.WriteLine($"  popup: [{popup.Kind}] {popup.Title} {popup.Text}");
            // Without a current order, only the host-wide output is printed.
            if (_order == null) return;
            Console.WriteLine($"  order #{_order.Number} {_order.Status}: sum {_order.FullSum}, to pay {_order.ResultSum}");
            foreach (var item in _order.ItemList) Console.WriteLine($"    item {item.Product.Name} x{item.Amount} = {item.ResultSum} {item.CommentText}");
            foreach (var payment in _order.PaymentList) Console.WriteLine($"    payment {payment.Type.Name} {payment.Sum}");
            // Each ExternalData entry is a tuple, and only its Value part is printed, not
            // IsPublic.
            foreach (var data in _order.ExternalData) Console.WriteLine($"    data {data.Key} = {data.Value.Value}");
        }
    }
}
