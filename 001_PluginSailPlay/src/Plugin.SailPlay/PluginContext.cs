/*
 * Gives the whole plugin static access to one Ninject kernel and to the services resolved from it.
 * A single NinjectController, built on PluginContextModule when the type initializes, owns that
 * kernel. Every service property calls Kernel.Get on each access, so instance lifetime follows the
 * binding scope, not this class. Initialize records the release type and adds plugin-specific
 * bindings before the OEM dependency setup. The view generators fall back to Operations when they
 * get no IOperationService.
 */
using System;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Models.CacheOptions;
using Plugin.Sdk.Services;
using Resto.Front.Api.Data.Security;
using YandexPay.Sdk.Interfaces;
using LazyCache;
using Ninject;
using Ninject.Modules;
using Resto.Front.Api;
using Resto.Front.Api.Attributes.JetBrains;
using Clients.SailPlay.Interfaces;
using Clients.NorvimexDelivery.Interfaces;
using Clients.MtsPremium.Interfaces;
using Clients.Configuration.Clients;
using Clients.Kiosk.Interfaces;
using Clients.MtsCashback.Interfaces;
using Plugin.SailPlay.App.Interfaces;
using Clients.MtsPremium;
using Plugin.SailPlay.App.DependencyInjection.Controllers;
using Plugin.SailPlay.App.DependencyInjection.Modules;
using Clients.NorvimexDelivery.Models;
using Plugin.SailPlay.App.Services;
using Plugin.SailPlay.App.Helpers;
using Awesome.Iiko.ViewSession;
using Oem.Core.DependencyInjection.Ninject;
using Oem.Client.Models;


namespace Plugin.SailPlay
{
    public static class PluginContext
    {
        /// <summary>
        /// Created once per process during static initialization; ResetModule and SetModule act on
        /// this same controller.
        /// </summary>
        static readonly NinjectController _controller = new NinjectController(new PluginContextModule());

        /// <summary>
        /// Контейнер зависимостей
        /// </summary>
        [NotNull]
        public static IKernel Kernel => _controller.Kernel;
        /// <summary>
        /// Stays null until Initialize or another caller sets it.
        /// </summary>
        public static string ReleaseType { get; set; }

        /// <summary>
        /// Сервис для работы с логами iiko
        /// </summary>
        [NotNull]
        public static ILog IikoLogger => Kernel.Get<ILog>();

        /// <summary>
        /// Локальное хранилище данных
        /// </summary>
        [NotNull]
        public static IAppCache AppCache => Kernel.Get<IAppCache>();

        /// <summary>
        /// Доступ к полям текущего пользователя приложения
        /// </summary>
        [NotNull]
        public static ICredentials Credentials => Kernel.Get<ICredentials>();

        /// <summary>
        /// Поставщик сервисов
        /// </summary>
        [NotNull]
        public static IServiceProvider Services => Kernel.Get<IServiceProvider>();

        /// <summary>
        /// Предоставляет методы для проверки лицензии плагина
        /// </summary>
        [NotNull]
        public static ILicensingService Licensing => Kernel.Get<ILicensingService>();

        /// <summary>
        /// Доступ к текущему заказу
        /// </summary>
        [NotNull]
        public static IOperationService Operations => Kernel.Get<IOperationService>();

        /// <summary>
        /// Обеспечение уведомлений об эксплуатационных событиях
        /// </summary>
        [NotNull]
        public static INotificationService Notifications => Kernel.Get<INotificationService>();

        /// <summary>
        /// Обращения из сторонних приложений
        /// </summary>
        [NotNull]
        public static IPluginIntegrationService Integration => Kernel.Get<IPluginIntegrationService>();

        /// <summary>
        /// Доступ к открытым стандартным окнам iiko
        /// </summary>
        [NotNull]
        public static IViewSession ViewSession => Kernel.Get<IViewSession>();

        /// <summary>
        /// Each client below is looked up again on every read. Whether callers share one instance
        /// depends on how the module binds the interface.
        /// </summary>
        [NotNull]
        public static IUserClient UserClient => Kernel.Get<IUserClient>();
        [NotNull]
        public static ISenderClient SenderClient => Kernel.Get<ISenderClient>();
        [NotNull]
        public static IPurchaseClient PurchaseClient => Kernel.Get<IPurchaseClient>();
        [NotNull]
        public static IPromocodeClient PromocodeClient => Kernel.Get<IPromocodeClient>();
        [NotNull]
        public static IDepartmentClients DepartmentClient => Kernel.Get<IDepartmentClients>();
        [NotNull]
        public static IDeliveryClient DeliveryClient => Kernel.Get<IDeliveryClient>();
        [NotNull]
        public static IPremiumClient PremiumClient => Kernel.Get<IPremiumClient>();
        /// <summary>
        /// This one and KioskClient carry no NotNull annotation, so callers get no non-null
        /// contract for them.
        /// </summary>
        public static ITerminalClient TerminalClient => Kernel.Get<ITerminalClient>();

        public static IKioskClient KioskClient => Kernel.Get<IKioskClient>();

        [NotNull]
        public static IPluginConfig Config => Kernel.Get<IPluginConfig>();

        [NotNull]
        public static IMtsConfig MtsConfig => Kernel.Get<IMtsConfig>();

        [NotNull]
        public static INorvimexClientConfig NorvimexClientConfig => Kernel.Get<INorvimexClientConfig>();

        [NotNull]
        public static ICertificateClient CertificateClient => Kernel.Get<ICertificateClient>();

        /// <summary>
        /// Сервис работы с внешним конфигом
        /// </summary>
        [NotNull]
        public static IRemoteConfigService RemoteConfigService => Kernel.Get<IRemoteConfigService>();
        /// <summary>
        /// Оповещение о старте или окончании сессии пользователя
        /// </summary>
        [NotNull]
        public static IUserSessionNotificationService UserSessionNotificationService => Kernel.Get<IUserSessionNotificationService>();
        /// <summary>
        /// Сервис для работы с клиентами Re:iss
        /// </summary>
        public static IBravanexClientService BravanexClientService => Kernel.Get<IBravanexClientService>();

        public static IYPayService YPayService => Kernel.Get<IYPayService>();
        public static IAssortmentService AssortmentService => Kernel.Get<IAssortmentService>();
        /// <summary>
        /// Forwards to the controller. Kernel reads _controller.Kernel on every access, so later
        /// lookups see whatever kernel the controller exposes after the reset.
        /// </summary>
        public static void ResetModule()
        {
            _controller.ResetModule();
        }

        /// <summary>
        /// Forwards the given module to the controller. Services resolved afterwards come through
        /// the controller's kernel as it stands after the call.
        /// </summary>
        public static void SetModule(NinjectModule module)
        {
            _controller.SetModule(module);
        }

        /// <summary>
        /// Adds bindings rather than replacing them. A second call would register
        /// IExternalDataService twice, and Ninject's Get fails on a service with more than one
        /// binding, so this runs once per kernel.
        /// </summary>
        public static void Initialize(string releaseType)
        {
            ReleaseType = releaseType;

            // A single ExternalDataService instance gets its default cache options on first
            // activation: in-memory storage, marked not public.
            Kernel.Bind<IExternalDataService>()
                .To<ExternalDataService>()
                .InSingletonScope()
                .OnActivation(x => x.DefaultExternalDataCacheOptions = new ExternalDataCacheOptions
                {
                    CacheType = CacheType.MEMORY,
                    IsPublic = false,
                });

            Kernel.Bind<OemItemsHelper>().ToSelf().InSingletonScope();
            // Each resolution of the Func returns ChangeItems bound to the one singleton
            // OemItemsHelper, so every caller transforms PreAuthorizationBody through the same
            // helper instance.
            Kernel.Bind<Func<PreAuthorizationBody, PreAuthorizationBody>>().ToMethod(ctx =>
            {
                return ctx.Kernel.Get<OemItemsHelper>().ChangeItems;
            });

            // Runs last, after the plugin's own bindings are registered, with ViewService as the
            // type argument.
            Kernel.InitializeOemDependencies<ViewService>();
        }
    }
}
