/*
 * Pings two hosts every ten minutes and records the local time of each check where neither host
 * answered. When a later check succeeds, each stored time is logged as a warning and the list is
 * cleared, so outages are reported only once connectivity returns. The worker starts itself in its
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using Awesome.Worker.Base;
using Plugin.SailPlay.App.Extensions;
using Serilog;

namespace Plugin.SailPlay.App.Workers
{
    public class InternetConnectionCheckWorker : BaseWorker
    {
        /// <summary>
        /// Grows by one entry per failed check and is emptied only after a successful one.
        /// </summary>
        private readonly List<DateTime> _timeOfLostPings;

        public InternetConnectionCheckWorker() :
            base(nameof(InternetConnectionCheckWorker),
                new TimeSpan(0, 10, 0),
                Log.Logger)
        {
            _timeOfLostPings = new List<DateTime>();
            Start();
        }

        public override void Elapsed()
        {
            try
            {
                if (IsInternetAvailable())
                {
                    _timeOfLostPings.ForEach(item =>
                        Log.Warning("The Internet was not available at the time of the check: {TimeOfLostPing}",
                            item));
                    _timeOfLostPings.Clear();
                }
                else
                {
                    _timeOfLostPings.Add(DateTime.Now);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
            }
        }

        /// <summary>
        /// Select is lazy and Any stops at the first true, so the second host is pinged only if the
        /// first fails.
        /// </summary>
        internal bool IsInternetAvailable()
        {
            return new[]
                    {
                        "www.google.com",
                        "www.sailplay.com"
                    }
                .Select(IsHostAvailable)
                .Any(item => item);
        }

        /// <summary>
        /// Any non-success status, including a timeout, gives false, and so does a PingException;
        /// other exceptions reach the catch in Elapsed.
        /// </summary>
        internal bool IsHostAvailable(string hostName)
        {
            try
            {
                using (var myPing = new Ping())
                {
                    return myPing.Send(hostName).Status == IPStatus.Success;
                }
            }
            catch (PingException)
            {
                return false;
            }
        }
    }
}
