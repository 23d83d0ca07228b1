/*
 * Shows the YPay views and turns errors they report through callbacks into exceptions. Each view
 * gets a delegate that stores an exception, which is rethrown after ShowView returns.
 */
using System;
using System.Windows;
using Awesome.Iiko.ViewSession;
using Plugin.SailPlay.App.Wpf.Views.YPay;
using YandexPay.Sdk.Services;

namespace Plugin.SailPlay.App.Services
{
    public class YPayViewService : IYPayViewService
    {
        public void ShowPaymentConfirmView()
        {
            Exception exception = null;
            
            PluginContext.ViewSession.ShowView(() => 
                PaymentConfirmView.Generator(ex => { exception = ex; }));

            if (exception != null) throw exception;
        }

        public string ShowScanRequestHandlingView()
        {
            Exception exception = null;
            string ScanValue = null;
            
            PluginContext.ViewSession.ShowView(() => 
                ScanRequestHandlingView.Generator(ex => { exception = ex; }));

            if (exception != null) throw exception;
            
            // Shown only when the request view reported no error; its second callback stores the
            // scanned string, which is returned, or null if it was never set.
            PluginContext.ViewSession.ShowView(() => 
                ScanHandlingView.Generator(ex => { exception = ex; }, str => ScanValue = str));
            
            if (exception is null) return ScanValue;

            throw exception;
        }

        public void Dispose()
        {
        }
    }
}
