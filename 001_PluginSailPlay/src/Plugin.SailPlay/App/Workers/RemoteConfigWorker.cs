/*
 * Downloads and saves the remote configs every ten minutes, starting as soon as it is constructed.
 */
using System;
using Awesome.Worker.Base;
using Serilog;

namespace Plugin.SailPlay.App.Workers
{
    public class RemoteConfigWorker : BaseWorker
    {
        public RemoteConfigWorker() :
            base(nameof(RemoteConfigWorker),
                new TimeSpan(0, 10, 0),
                Log.Logger)
        {
            Start();
        }

        /// <summary>
        /// Errors from the service are logged here rather than thrown out of Elapsed.
        /// </summary>
        public override void Elapsed()
        {
            try
            {
                PluginContext.RemoteConfigService.GetAndSaveRemoteConfigs();
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
            }
        }
    }
}
