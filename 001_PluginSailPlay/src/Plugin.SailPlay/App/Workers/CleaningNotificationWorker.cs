/*
 * Shows a localized reminder to clean up on each tick at the given interval, skipping the first
 * tick after construction or after Stop; _isFirst tracks that skip.
 */
using System;
using Awesome.Worker.Base;
using Plugin.SailPlay.App.Helpers;
using Plugin.SailPlay.App.Wpf.Helpers;
using Serilog;

namespace Plugin.SailPlay.App.Workers
{
    public class CleaningNotificationWorker : BaseWorker
    {
        private bool _isFirst;

        public CleaningNotificationWorker(TimeSpan interval)
            : base(nameof(CleaningNotificationWorker), interval, Log.Logger)
        {
            _isFirst = true;
            Start();
        }

        public override void Elapsed()
        {
            try
            {
                if (!_isFirst)
                {
                    NotificationHelper.Warning(CultureHelper.GetCultureString("string_dont_forget_to_clean_up"));
                }
                else
                {
                    _isFirst = false;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "An error occurred while showing cleaning notifications: {ErrorMessage}", ex.Message);
            }
        }
        
        /// <summary>
        /// Hides the base Stop rather than overriding it, so _isFirst is reset only when Stop is
        /// called through a CleaningNotificationWorker reference, not through a BaseWorker one.
        /// </summary>
        public new void Stop()
        {
            _isFirst = true;
            base.Stop();
        }
    }
}
