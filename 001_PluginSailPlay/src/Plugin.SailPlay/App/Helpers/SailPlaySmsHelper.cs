/*
 * Sends an SMS confirmation code to a phone, keeps the returned code in memory and checks operator
 * input against it locally. A successful send starts a countdown on a BackgroundWorker that
 * reports the remaining seconds through the supplied callback. No new send is allowed while the
 * countdown runs. The stored code lasts until a later successful send replaces it.
 */
using System;
using System.ComponentModel;
using System.Threading;
using Clients.SailPlay.Enums;
using Clients.SailPlay.ResponceContent;
using Plugin.SailPlay.App.Extensions;
using RestSharp;
using Serilog;

namespace Plugin.SailPlay.App.Helpers
{
    internal sealed class SailPlaySmsHelper : IDisposable
    {
        /// <summary>
        /// Shared across sends. CountdownAction is attached for each send and detached when it
        /// ends, so each run has a single handler.
        /// </summary>
        private readonly BackgroundWorker _countdownBackgroundWorker;
        private int _secondsBeforeSending;
        private string _code;

        private readonly Action<int> _timerAction;

        public SailPlaySmsHelper(Action<int> timerAction)
        {
            _timerAction = timerAction;
            _countdownBackgroundWorker = new BackgroundWorker();
            _code = string.Empty;
        }

        /// <summary>
        /// Runs on the worker's background thread, so the callback is called off the caller's
        /// thread. It receives 30, 29, ... 1 at one-second steps, then 0 from the finally block
        /// even if an earlier call threw.
        /// </summary>
        private void CountdownAction(object sender, DoWorkEventArgs e)
        {
            try
            {
                _secondsBeforeSending = 30;
                while (_secondsBeforeSending > 0 || e.Cancel)
                {
                    _timerAction?.Invoke(_secondsBeforeSending);
                    Thread.Sleep((int)TimeSpan.FromSeconds(1).TotalMilliseconds);
                    _secondsBeforeSending--;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
            }
            finally
            {
                try
                {
                    _timerAction?.Invoke(0);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, ex.Message);
                }

                if (_countdownBackgroundWorker != null)
                {
                    // Detaching here stops the next send from adding a second handler that would
                    // run the countdown twice per start.
                    _countdownBackgroundWorker.DoWork -= CountdownAction;
                }
            }
        }

        public void SendAndGetSmsCode(string phone)
        {
            try
            {
                // While the countdown runs, no new code is requested and the stored code stays as
                // it is.
                if (_countdownBackgroundWorker?.IsBusy ?? false)
                {
                    PluginContext.Operations.AddErrorMessage(CultureHelper.GetCultureString("string_sms_is_not_available_for_sending_at_moment"));
                    return;
                }

                RestResponse<SmsCodeResponceContent> response = PluginContext.SenderClient.SendSmsCode(phone);
                // Only a Default status counts as sent. A missing body or any other status shows
                // an error and leaves the earlier code unchanged.
                if (response.Data?.Status == ResponceStatus.Default)
                {
                    PluginContext.Operations.AddNotificationMessage(CultureHelper.GetCultureString("string_sms_code_sent"));
                    _code = response.Data.SmsCode;
                    _countdownBackgroundWorker.DoWork += CountdownAction;
                    _countdownBackgroundWorker.RunWorkerAsync();
                }
                else
                {
                    PluginContext.Operations.AddErrorMessage(CultureHelper.GetCultureString("string_sms_code_was_not_sent"));
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                PluginContext.Operations.AddErrorMessage(CultureHelper.GetCultureString("string_sms_code_was_not_sent"));
            }
        }

        /// <summary>
        /// Returns true only when a code is stored and the input is exactly four characters equal
        /// to it. Inputs of other lengths, null included, return false with no message, while a
        /// wrong four-character code shows an error.
        /// </summary>
        public bool SmsCodeCheck(string code)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(_code))
                {
                    return false;
                }

                if (code?.Length == 4)
                {
                    if (code == _code)
                    {
                        PluginContext.Operations.AddNotificationMessage(CultureHelper.GetCultureString("string_code_confirmed"));
                        return true;
                    }

                    PluginContext.Operations.AddErrorMessage(CultureHelper.GetCultureString("string_invalid_sms_code"));
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
            }

            return false;
        }

        public void Dispose()
        {
            _countdownBackgroundWorker?.Dispose();
        }
    }
}
