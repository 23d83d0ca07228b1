/*
 * Listens for barcodes scanned while an order is being edited. The loyalty service gets each scan
 * first. Only scans it does not take, and only while no plugin view is shown, go on to the shared
 * barcode helper. Any failure is logged and reported as false.
 */
using System;
using System.Reactive.Disposables;
using Ninject;
using Oem.Core.Interfaces;
using Plugin.SailPlay.App.Helpers;
using Serilog;

namespace Plugin.SailPlay.App.Handlers
{
    public sealed class IikoBarcodeScannedHandler : IDisposable
    {
        private readonly IDisposable subscription;

        internal IikoBarcodeScannedHandler()
        {
            this.subscription = new CompositeDisposable
            {
                PluginContext
                    .Notifications
                    .OrderEditBarcodeScanned
                    .Subscribe(OnOrderEditBarcodeScanned)
            };
        }

        public void Dispose()
        {
            this.subscription.Dispose();

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Событие сканирования штрихкода в заказе на редактирование.
        /// </summary>
        /// <param name="tuple">Сканированный штрихкод с информацией о терминале.</param>
        /// <returns>Состояние выполнения слушателя.</returns>
        private bool OnOrderEditBarcodeScanned((string barcode, Resto.Front.Api.Data.Orders.IOrder, Resto.Front.Api.IOperationService, Resto.Front.Api.UI.IViewManager) tuple)
        {
            try
            {
                // A true result from the loyalty service ends handling here, and the helper never
                // sees the barcode.
                if (PluginContext.Kernel.Get<ILoyaltyService>().OnIikoBarcodeScanned(tuple))
                    return true;

                // While a plugin view is open, the scan is not passed on, and true is returned.
                if (PluginContext.ViewSession.CurrentView is null)
                {
                    Log.Information("Barcode iiko scanned: {Barcode}", tuple.barcode);
                    return BarcodeScannedHelper.OnBarcodeScanned(
                        tuple.barcode,
                        tuple.Item2,
                        tuple.Item3,
                        tuple.Item4);
                }

                return true;
            }
            catch (Exception e)
            {
                // Exceptions from either the loyalty service or the helper end up here.
                Log.Error(e, "Barcode scanned operation failed.");
                return false;
            }
        }
    }
}
