/*
 * Listens for the cafe session opening and closing notifications from the front API until the
 * handler is disposed. On opening it runs start-of-shift checks that only log results: whether
 * credentials are present, whether the bonus and discount payment types can be found, and what the
 * payment type list holds. It may also ask the premium client for location data. On closing it
 * only writes a log line. Each check has its own try block, so a failed check is logged and the
 * remaining checks still run.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Plugin.SailPlay.App.Extensions;
using Resto.Front.Api;
using Resto.Front.Api.UI;
using Serilog;

namespace Plugin.SailPlay.App.Handlers;

public sealed class CafeSessionEventsHandler : IDisposable
{
    /// <summary>
    /// Holds both notification subscriptions; disposing it unsubscribes the handler from both at
    /// once.
    /// </summary>
    private readonly CompositeDisposable _disposable;

    public CafeSessionEventsHandler()
    {
        _disposable = new CompositeDisposable
        {
            PluginContext.Notifications.CafeSessionClosing.Subscribe(OnCafeSessionClosing),
            PluginContext.Notifications.CafeSessionOpening.Subscribe(OnCafeSessionOpening)
        };
    }

    public void Dispose()
    {
        _disposable?.Dispose();
    }

    /// <summary>
    /// Catches anything the parameterless handler lets escape, so the exception is logged rather
    /// than thrown back out of the subscription callback.
    /// </summary>
    private void OnCafeSessionOpening((IReceiptPrinter printer, IViewManager viewManager) obj)
    {
        try
        {
            OnCafeSessionOpening();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "An error occurred while processing the shift open event: {ErrorMessage}", ex.Message);
        }
    }

    private void OnCafeSessionOpening()
    {
        Log.Information("Cafe Session Opening.");
        try
        {
            if (PluginContext.Credentials == null)
            {
                Log.Error("Failed to get plugin account by pincode.");
            }
            else
            {
                Log.Information("Managed to get plugin account by pincode.");
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to get plugin account by pincode.");
        }

        try
        {
            if (PluginContext.Operations.GetSailPlayPaymentType() == null)
            {
                Log.Error("Failed to get SailPlay bonus payment type.");
            }
            else
            {
                Log.Information("Managed to get the SailPlay bonus payment type.");
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to get SailPlay bonus payment type.");
        }

        try
        {
            if (PluginContext.Operations.GetSailPlayDiscountPaymentType() == null)
            {
                Log.Error("Failed to get discount payment type SailPlay.");
            }
            else
            {
                Log.Information("I managed to get the SailPlay discount payment type.");
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to get discount payment type SailPlay.");
        }
        try
        {
            // Select is deferred, so the projection runs when the logger renders the sequence,
            // which still happens inside this try block. Each entry is reduced to its name and
            // three flags.
            var types = PluginContext.Operations.GetPaymentTypes().Select(item => new
            {
                Type = item.Name,
                IsCombinable = item.IsCombinable,
                IsEnabled = item.IsEnabled,
                IsHidden = item.IsHidden
            });
            Log.Information("Payment types: {PaymentTypes}", types);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to get payment types.");
        }

        try
        {
            // A null Config counts as disabled. Location data is requested only when the premium
            // flag is on and LocationId has non-whitespace text, and the returned value is not
            // kept here.
            if (PluginContext.Config?.EnabledMtsPremium ?? false)
            {
                var mtsLocationId = PluginContext.MtsConfig.LocationId;
                if (!string.IsNullOrWhiteSpace(mtsLocationId))
                {
                    PluginContext.PremiumClient.GetLocationData(mtsLocationId);
                }
                else
                {
                    Log.Information("No access to MTS Premium.");
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, ex.Message);
        }
    }

    /// <summary>
    /// The same guard as the opening wrapper, applied to the closing notification.
    /// </summary>
    private void OnCafeSessionClosing((IReceiptPrinter printer, IViewManager viewManager) obj)
    {
        try
        {
            OnCafeSessionClosing();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "An error occurred while handling the shift close event: {ErrorMessage}", ex.Message);
        }
    }

    private void OnCafeSessionClosing()
    {
        Log.Information("Cafe Session Closing.");
    }
}
