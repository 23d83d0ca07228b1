// Stand-in for the maker's Oem.Core / Oem.Client (OEM loyalty partners) over an in-memory partner, written from this project's callers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ninject;
using Oem.Client;
using Oem.Client.Models;
using Oem.Core.Interfaces;
using Plugin.Sdk.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.OperationContexts;
using Resto.Front.Api.UI;
using Serilog;

namespace Oem.Client.Models
{
    public class PreAuthorizationBody
    {
        public Guid OrderId { get; set; }
        public decimal Sum { get; set; }
        public List<PreAuthorizationItem> Items { get; set; } = new List<PreAuthorizationItem>();
    }

    public class PreAuthorizationItem
    {
        public string ProductCode { get; set; }
        public string Name { get; set; }
        public decimal Price { get; set; }
        public decimal Amount { get; set; }
    }
}

namespace Oem.Client
{
    /// <summary>An OEM partner's client: the code it scans, its id, and whether the partner authorises it (else its refusal).</summary>
    public class OemClient
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public bool MayBeAuthorised { get; set; }
        public string Refusal { get; set; }
    }

    /// <summary>The in-memory OEM loyalty partner: its clients and the orders pre-authorised with it.</summary>
    public static class OemPartner
    {
        static readonly List<OemClient> Clients = new List<OemClient>();
        static readonly Dictionary<Guid, PreAuthorizationBody> PreAuthorizations = new Dictionary<Guid, PreAuthorizationBody>();

        public static OemClient AddClient(string code, bool mayBeAuthorised, string refusal = null)
        {
            lock (Clients)
            {
                var client = new OemClient { Id = Clients.Count + 1, Code = code, MayBeAuthorised = mayBeAuthorised, Refusal = refusal };
                Clients.Add(client);
                return client;
            }
        }

        public static OemClient Find(Func<OemClient, bool> match)
        {
            lock (Clients) return Clients.FirstOrDefault(match);
        }

        public static void PreAuthorize(PreAuthorizationBody body)
        {
            lock (PreAuthorizations) PreAuthorizations[body.OrderId] = body;
        }
    }
}

namespace Oem.Core.Interfaces
{
    public interface ILoyaltyService
    {
        bool OnIikoBarcodeScanned((string barcode, IOrder order, IOperationService operationService, IViewManager viewManager) args);
        void NavigatingOnPaymentScreenAction((IOrder order, IPointOfSale pointOfSale, IOperationService operationService, IViewManager viewManager, INavigatingToPaymentScreenOperationContext context) args);
        int? GetOemClientIdFromScan(string scan);
        bool TryAuthorizate(int oemClientId, IOrder order, IOperationService operationService, out string errorDescription);
    }

    public interface IViewService
    {
        void ShowCheckInErrorDialog(string errorMessage, IOperationService operationService, IOrder order, IViewManager vm);
        void ShowConfiguration();
        string ShowManualCodeInput();
        void ShowPaymentNotification(IOperationService operationService, IOrder order, string paymentName, string paymentSum, IViewManager vm, CultureInfo currencyInfo = null);
        string ShowScanWaiting(IOperationService operationService, IOrder order);
    }
}

namespace Oem.Core.Services
{
    public class LoyaltyService : ILoyaltyService, IDisposable
    {
        const string ClientKey = "OemClientId";
        readonly Func<PreAuthorizationBody, PreAuthorizationBody> _changeItems;
        readonly IViewService _viewService;
        readonly IExternalDataService _externalData;
        bool _stopped;

        public LoyaltyService(Func<PreAuthorizationBody, PreAuthorizationBody> changeItems, IViewService viewService, IExternalDataService externalData)
        {
            _changeItems = changeItems;
            _viewService = viewService;
            _externalData = externalData;
        }

        /// <summary>A partner client's code is authorised on the order (a refusal is shown); other codes are left to the plug-in.</summary>
        public bool OnIikoBarcodeScanned((string barcode, IOrder order, IOperationService operationService, IViewManager viewManager) args)
        {
            var clientId = GetOemClientIdFromScan(args.barcode);
            if (clientId == null) return false;
            if (!TryAuthorizate(clientId.Value, args.order, args.operationService, out var errorDescription))
                _viewService.ShowCheckInErrorDialog(errorDescription, args.operationService, args.order, args.viewManager);
            return true;
        }

        public int? GetOemClientIdFromScan(string scan) => OemPartner.Find(client => client.Code == scan?.Trim())?.Id;

        public bool TryAuthorizate(int oemClientId, IOrder order, IOperationService operationService, out string errorDescription)
        {
            var client = OemPartner.Find(c => c.Id == oemClientId);
            errorDescription = client == null ? "Unknown OEM client" : client.Refusal;
            if (client == null || !client.MayBeAuthorised) return false;

            _externalData.SetOrderExternalData(ClientKey, client.Id.ToString(CultureInfo.InvariantCulture), order);
            Log.Information("OEM client {ClientId} authorised on order {OrderId}", client.Id, order.Id);
            return true;
        }

        /// <summary>Pre-authorises the order of an authorised client with the partner.</summary>
        public void NavigatingOnPaymentScreenAction((IOrder order, IPointOfSale pointOfSale, IOperationService operationService, IViewManager viewManager, INavigatingToPaymentScreenOperationContext context) args)
        {
            if (_stopped) return;
            var clientId = _externalData.TryGetOrderExternalData(ClientKey, args.order);
            if (clientId == null) return;
            var body = _changeItems(new PreAuthorizationBody
            {
                OrderId = args.order.Id,
                Sum = args.order.ResultSum,
                Items = args.order.Items.OfType<IOrderProductItem>().Where(item => !item.Deleted).Select(item => new PreAuthorizationItem
                {
                    ProductCode = item.Product.Number,
                    Name = item.Product.Name,
                    Price = item.Amount == 0 ? 0 : item.Cost / item.Amount,
                    Amount = item.Amount,
                }).ToList(),
            });
            OemPartner.PreAuthorize(body);
            Log.Information("OEM pre-authorization of order {OrderId} for client {ClientId}: {@Body}", body.OrderId, clientId, body);
        }

        public void Dispose()
        {
            _stopped = true;
            Log.Information("OEM loyalty service stopped");
        }
    }
}

namespace Oem.Core.DependencyInjection.Ninject
{
    public static class OemRunner
    {
        public static void Run(Stack<IDisposable> subscriptions, IKernel kernel)
        {
            if (kernel.Get<ILoyaltyService>() is IDisposable service) subscriptions.Push(service);
            Log.Information("OEM loyalty service started");
        }
    }

    public static class KernelExtensions
    {
        public static void InitializeOemDependencies<TViewService>(this IKernel kernel) where TViewService : IViewService
        {
            kernel.Bind<IViewService>().To<TViewService>().InSingletonScope();
            kernel.Bind<ILoyaltyService>().To<Oem.Core.Services.LoyaltyService>().InSingletonScope();
        }
    }
}
