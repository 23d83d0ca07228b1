/*
 * Keeps a cleaning notification worker running only while a cafe session is open. The worker
 * starts on the session opening notification and stops on the closing notification. It also starts
 * at construction if a session is already open, because that opening notification has already
 * passed.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Plugin.SailPlay.App.Workers;
using Resto.Front.Api;
using Resto.Front.Api.UI;
using Serilog;

namespace Plugin.SailPlay.App.Handlers;

public sealed class CleaningEventsHandler : IDisposable
{
    private readonly CompositeDisposable _disposable;
    private readonly CleaningNotificationWorker _worker;

    public CleaningEventsHandler()
    {
        // The worker is created once, with a four-hour TimeSpan, and is reused for each start and
        // stop until Dispose.
        _worker = new CleaningNotificationWorker(TimeSpan.FromHours(4));

        _disposable = new CompositeDisposable
        {
            PluginContext.Notifications.CafeSessionClosing.Subscribe(DisableCleaningNotifications),
            PluginContext.Notifications.CafeSessionOpening.Subscribe(EnableCleaningNotifications)
        };

        // Without this check, a plugin loaded mid-shift would leave the worker stopped until the
        // next session opened.
        if (!PluginContext.Operations.IsAllCafeSessionsClosed())
        {
            EnableCleaningNotifications();
        }
    }

    public void Dispose()
    {
        _worker?.Dispose();
        _disposable?.Dispose();
    }

    private void EnableCleaningNotifications((IReceiptPrinter printer, IViewManager viewManager) obj)
    {
        try
        {
            EnableCleaningNotifications();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "An error occurred while enabling cleaning notifications: {ErrorMessage}", ex.Message);
        }
    }

    private void EnableCleaningNotifications()
    {
        try
        {
            _worker?.Start();

            Log.Information("Cleaning notifications started.");
        }
        catch (Exception ex)
        {
            Log.Error(ex, "An error occurred while processing the shift open event: {ErrorMessage}", ex.Message);
        }
    }

    private void DisableCleaningNotifications((IReceiptPrinter printer, IViewManager viewManager) obj)
    {
        try
        {
            DisableCleaningNotifications();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "An error occurred while handling the shift close event: {ErrorMessage}", ex.Message);
        }
    }

    /// <summary>
    /// Unlike the enable path, there is no inner try here; the wrapper above catches a failing
    /// Stop.
    /// </summary>
    private void DisableCleaningNotifications()
    {
        _worker?.Stop();

        Log.Information("Cleaning notifications stopped.");
    }
}
