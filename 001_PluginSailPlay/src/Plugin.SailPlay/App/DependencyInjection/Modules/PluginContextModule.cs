/*
 * Registers the plugin's dependencies in Ninject: iiko host services read from the static plugin
 * context, loggers and an in-memory cache, configuration objects built by loaders, clients for
 * external services, and the plugin's own services. Host bindings use ToMethod, so each resolution
 * reads the current host property instead of keeping a value captured when Load ran. Most clients
 * and services are singletons for the kernel. Configuration bindings without a scope call their
 * loader again on every resolution.
 */
using System;
using Awesome.Iiko.ViewSession;
using Clients.Configuration.Clients;
using Clients.General.HttpClient;
using Clients.General.HttpClient.Interfaces;
using Clients.Kiosk.Clients;
using Clients.Kiosk.Interfaces;
using Clients.LocalChanel;
using Clients.LocalChanel.Interfaces;
using Clients.MtsCashback.Clients;
using Clients.MtsCashback.Interfaces;
using Clients.MtsCashback.Models;
using Clients.MtsPremium.Clients;
using Clients.MtsPremium.Interfaces;
using Clients.NorvimexDelivery.Clients;
using Clients.NorvimexDelivery.Interfaces;
using Clients.NorvimexDelivery.Models;
using Clients.SailPlay.Clients;
using Clients.SailPlay.Interfaces;
using Clients.SailPlay.Models;
using LazyCache;
using LazyCache.Providers;
using Microsoft.Extensions.Caching.Memory;
using Ninject.Modules;
using Plugin.SailPlay.App.Converters.Transforms;
using Plugin.SailPlay.App.Helpers.Config;
using Plugin.SailPlay.App.Interfaces;
using Plugin.SailPlay.App.Services;
using Resto.Front.Api;
using Resto.Front.Api.Data.Security;
using Serilog;
using TerminalMonitoring.Sdk.Interfaces;
using TerminalMonitoring.Sdk.Services;
using YandexPay.Sdk.Interfaces;
using YandexPay.Sdk.Models;
using YandexPay.Sdk.Services;
using Host = Resto.Front.Api.PluginContext;

namespace Plugin.SailPlay.App.DependencyInjection.Modules
{
    /// <summary>
    /// Зависимости плагина: сервисы iiko, клиенты, конфигурации и собственные сервисы
    /// </summary>
    public class PluginContextModule : NinjectModule
    {
        public override void Load()
        {
            Bind<ILog>().ToMethod(_ => Host.Log);
            Bind<IOperationService>().ToMethod(_ => Host.Operations);
            Bind<INotificationService>().ToMethod(_ => Host.Notifications);
            Bind<IPluginIntegrationService>().ToMethod(_ => Host.Integration);
            Bind<ILicensingService>().ToMethod(_ => Host.Licensing);
            // Serilog's static Log.Logger is read at resolution time, so a consumer gets whichever
            // logger is configured when it is created.
            Bind<ILogger>().ToMethod(_ => Log.Logger);
            // One cache instance is built when Load runs and shared by every consumer of this
            // kernel.
            Bind<IAppCache>().ToConstant(new CachingService(new MemoryCacheProvider(new MemoryCache(new MemoryCacheOptions()))));
            // Each resolution reloads the plugin config and calls AuthenticateByPin with its
            // PinCode, so this binding does not cache credentials.
            Bind<ICredentials>().ToMethod(_ => Host.Operations.AuthenticateByPin(new PluginConfigLoader().Load().PinCode));
            Bind<IViewSession>().To<ViewSession>().InSingletonScope();

            Bind<IPluginConfig>().ToMethod(_ => new PluginConfigLoader().Load());
            // Bound as a delegate rather than a value, so each call made by a consumer loads the
            // SailPlay config again.
            Bind<Func<SailPlayConfig>>().ToConstant(() => new SailPlayConfigLoader().Load());
            Bind<IMtsConfig>().ToMethod(_ => new MtsConfigLoader().Load());
            Bind<MtsCashbackConfig>().ToMethod(_ => new MtsCashbackConfigLoader().Load());
            Bind<INorvimexClientConfig>().To<NorvimexClientConfig>();
            Bind<YPayConfiguration>().ToMethod(_ => new YQuickPayConfigLoader().Load());

            Bind<IUserClient>().To<UserClient>().InSingletonScope();
            Bind<IPurchaseClient>().To<PurchaseClient>().InSingletonScope();
            Bind<IPromocodeClient>().To<PromocodeClient>().InSingletonScope();
            Bind<ISenderClient>().To<SenderClient>().InSingletonScope();
            Bind<IDepartmentClients>().To<DepartmentClient>().InSingletonScope();
            Bind<IRequestItemProcessingService>().To<RequestItemProcessingService>().InSingletonScope();
            Bind<IDeliveryClient>().To<DeliveryClient>().InSingletonScope();
            // PremiumClient and CertificateClient have no scope, so Ninject creates a new instance
            // for each injection.
            Bind<IPremiumClient>().To<PremiumClient>();
            Bind<ICertificateClient>().To<CertificateClient>();
            Bind<IKioskClient>().To<KioskClient>().InSingletonScope();
            Bind<ITerminalClient>().To<TerminalClient>().InSingletonScope();
            Bind<IPipeClient>().To<PipeClient>().InSingletonScope();

            Bind<IRemoteConfigService>().To<RemoteConfigService>().InSingletonScope();
            Bind<IUserSessionNotificationService>().To<UserSessionNotificationService>().InSingletonScope();
            Bind<IBravanexClientService>().To<BravanexClientService>().InSingletonScope();
            Bind<IAssortmentService>().To<AssortmentService>().InSingletonScope();

            // A delegate that creates a new GenericHttpClient from the given options on each call.
            Bind<IGenericHttpClient.Factory>().ToConstant(options => new GenericHttpClient(options));
            Bind<IYPayClient>().To<YPayClient>();
            Bind<IYPayService>().To<YPayService>().InSingletonScope();
            Bind<IYPayViewService>().To<YPayViewService>().InSingletonScope();
            // Two bindings share this interface. Requesting a single IStringTransformer finds more
            // than one match, so consumers have to take them as a collection.
            Bind<IStringTransformer>().To<QuickCheckinTransformer>();
            Bind<IStringTransformer>().To<StringTransformer>();
            // Bound to its own type so it can be resolved by class, with one instance per kernel.
            Bind<TransformerProcessor>().ToSelf().InSingletonScope();
        }
    }
}
