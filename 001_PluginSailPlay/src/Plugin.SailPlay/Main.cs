/*
 * Plugin entry point. Run records the project name, release type and version and refuses to start
 * without credentials. It then registers the SailPlay payment processors, event handlers, the
 * optional cheque processor, workers, the YPay processor and OemRunner, pushing each result onto
 * the caller's stack. Stop only logs.
 */
using System;
using System.Collections.Generic;
using Ninject;
using Plugin.SailPlay.App.Handlers;
using Plugin.SailPlay.App.Processors;
using Plugin.SailPlay.App.Workers;
using Resto.Front.Api.Exceptions;
using Serilog;
using YandexPay.Sdk.Processors;

namespace Plugin.SailPlay
{
	public static class Main
	{
        public static string ProjectName { get; private set; }
        public static string ReleaseType { get; private set; }
        public static string ReleaseVersion { get; private set; }

        /// <summary>
        /// Запускает плагин.
        /// </summary>
        /// <param name="subscriptions">Вспомогательный объект-контейнер для хранения «подписок», которые должны быть уничтожены по окончанию действия плагина.</param>
        public static void Run(Stack<IDisposable> subscriptions, string projectName, string releaseType, string releaseVersion)
        {
            Log.Information("Starting...");

            ProjectName = projectName;
            ReleaseType = releaseType;
            ReleaseVersion = releaseVersion;

            // Checked before any registration, so this failure leaves the stack untouched.
            if (PluginContext.Credentials == null)
            {
                throw new AuthenticationException("User with pin code <PIN_CODE> not found");
            }
            
            // Register returns null when registration fails, so null entries can be pushed here.
            subscriptions.Push(SailPlayPaymentProcessor.Register());
            subscriptions.Push(SailPlayDiscountPaymentProcessor.Register());
            
            // Because a stack is used, popping returns these in reverse of the push order.
            subscriptions.Push(new OrderEventsHandler());
            subscriptions.Push(new DeliveryOrderHandler());
            subscriptions.Push(new CafeSessionEventsHandler());
            subscriptions.Push(new UserSessionHandler());
            
            subscriptions.Push(new NavigatingScreenEventsHandler());
            subscriptions.Push(new PluginButtonsEventsHandler());
            subscriptions.Push(new IikoBarcodeScannedHandler());
            subscriptions.Push(new CleaningEventsHandler());

            // The cheque task processor is registered only when the plugin config enables it.
            if (PluginContext.Config.EnabledChequeProcessor)
            {
                subscriptions.Push(SailPlayChequeTaskProcessor.Register());
            }

            Workers.Initialize(subscriptions);
            
            // The YPay processor is resolved from the Ninject kernel rather than constructed here.
            subscriptions.Push(PluginContext.Kernel.Get<YPayPaymentProcessor>().Register());

            Oem.Core.DependencyInjection.Ninject.OemRunner.Run(subscriptions, PluginContext.Kernel);
        }

        /// <summary>
        /// Останавливает плагин.
        /// </summary>
		public static void Stop()
        {
            // Nothing is released here; the subscriptions stack is not touched.
            Log.Information("Stoping...");
        }
    }
}
