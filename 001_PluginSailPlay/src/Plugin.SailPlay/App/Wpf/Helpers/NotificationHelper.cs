/*
 * Shows at most one warning popup at a time. Each Warning call is marshalled to the UI thread,
 * closes the popup held in the shared static _view and opens a new one. Nothing is shown when
 * there is no current Application or the generator returns null.
 */
using System.Windows;
using Plugin.SailPlay.App.Wpf.Views;
using Serilog;
using Plugin.SailPlay.App.Helpers;

namespace Plugin.SailPlay.App.Wpf.Helpers
{
    internal static class NotificationHelper
    {
        /// <summary>Показать предупреждение.</summary>
        /// <param name="notification">Сообщение с пояснением.</param>
        public static void Warning(string notification)
        {
            Application.Current?.Dispatcher.Invoke(() =>
            {
                CloseIfShow();

                _view = NotificationPopupView.Generator(notification);

                _view?.Dispatcher.Invoke(() =>
                {
                    _view.Show();
                    Log.Information("Displayed notification via custom notification: {Notification}", notification);
                });
            });
        }
        
        /// <summary>Закрыть окно если открыто.</summary>
        private static void CloseIfShow()
        {
            // Close runs on the popup's own dispatcher. A failure is logged and the reference is
            // cleared anyway, so the next Warning still proceeds.
            _view?.Dispatcher.Invoke(() =>
            {
                try
                {
                    _view.Close();
                }
                catch (System.Exception e)
                {
                    Log.Error(e, e.Message);
                }
                _view = null;
            });
        }

        /// <summary>Окно с уведомлением.</summary>
        private static Window _view;
    }
}
