// Stand-in for the maker's Oem.Core / Oem.Client (OEM loyalty partners; plain here: no partner is configured), written from this project's callers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ninject;
using Oem.Client.Models;
using Oem.Core.Interfaces;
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
        const string NoPartner = "No OEM loyalty partner is configured";
        readonly Func<PreAuthorizationBody, PreAuthorizationBody> _changeItems;
        bool _stopped;

        public LoyaltyService(Func<PreAuthorizationBody, PreAuthorizationBody> changeItems)
        {
            _changeItems = changeItems;
        }

        public bool OnIikoBarcodeScanned((string barcode, IOrder order, IOperationService operationService, IViewManager viewManager) args) => false;

        public int? GetOemClientIdFromScan(string scan) => null;

        public bool TryAuthorizate(int oemClientId, IOrder order, IOperationService operationService, out string errorDescription)
        {
            errorDescription = NoPartner;
            return false;
        }

        public void NavigatingOnPaymentScreenAction((IOrder order, IPointOfSale pointOfSale, IOperationService operationService, IViewManager viewManager, INavigatingToPaymentScreenOperationContext context) args)
        {
            if (_stopped) return;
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
            Log.Information("OEM pre-authorization of order {OrderId}: {@Body}; not sent: " + NoPartner, body.OrderId, body);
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
