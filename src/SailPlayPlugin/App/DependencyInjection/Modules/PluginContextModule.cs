/*
 * Registers the plugin's services in Ninject. The point-of-sale host's log, operations,
 * notifications, integration and service provider are bound to the values of the host plugin
 * context at the moment each is resolved. The loyalty clients and the delivery client are
 * singletons. Each is built on first resolve from the configs exposed by PluginContext, so those
 * configs must be available by then. Plugin settings come from PluginConfigHelper.Load and are
 * cached once. The delivery config has no scope, so it is loaded again on every resolve.
 */
using CofixDeliveryClient.Clients;
using CofixDeliveryClient.Interfaces;
using CofixDeliveryClient.Models;
using Ninject.Modules;
using Resto.Front.Api;
using Resto.Front.Api.Data.Security;
using SailPlayPlugin.App.Helpers;
using Awesome.Iiko.SailPlayClients.Clients;
using Awesome.Iiko.SailPlayClients.Interfaces;
using Awesome.Iiko.SailPlayClients.Models;
using SailPlayPlugin.App.Interfaces;
using System;
using Awesome.Iiko.ViewSession;

namespace SailPlayPlugin.App.DependencyInjection.Modules
{
    public class PluginContextModule : NinjectModule
    {
        public override void Load()
        {
            Bind<ILog>().ToMethod(context => Resto.Front.Api.PluginContext.Log);
            // There is no scope here, so each resolve of ICredentials runs a fresh PIN
            // authentication.
            Bind<ICredentials>().ToMethod(context => Resto.Front.Api.PluginContext.Operations.AuthenticateByPin(Consts.IikoUserPin));
            Bind<IServiceProvider>().ToMethod(context => Resto.Front.Api.PluginContext.Services);
            Bind<IOperationService>().ToMethod(context => Resto.Front.Api.PluginContext.Operations);
            Bind<INotificationService>().ToMethod(context => Resto.Front.Api.PluginContext.Notifications);
            Bind<IPluginIntegrationService>().ToMethod(context => Resto.Front.Api.PluginContext.Integration);
            Kernel.Bind<IViewSession>().ToMethod(context => new ViewSession(Awesome.Iiko.ViewSession.Enums.ProcessAttachingType.Loose)).InSingletonScope();

            SailPlayClientsLoad();
            CofixDeliveryConfigAndClientsLoad();
        }

        private void SailPlayConfigLoad()
        {
            Bind<IPluginConfig>().ToMethod(context => PluginConfigHelper.Load()).InSingletonScope();
        }

        /// <summary>
        /// The numeric settings are passed to the client config as strings. For example, a
        /// StoreDepartmentId of 15 becomes "15".
        /// </summary>
        private SailPlayConfig GetSailPlayConfig(IPluginConfig config)
        {
            return new SailPlayConfig
            {
                PinCode = config.PinCode.ToString(),
                Server = config.SailPlayServer,
                StoreDepartmentId = config.StoreDepartmentId.ToString(),
                StoreDepartmentKey = config.StoreDepartmentKey.ToString()
            };
        }

        private void SailPlayClientsLoad()
        {
            SailPlayConfigLoad();

            // The lambdas read PluginContext.SailPlayConfig, not the IPluginConfig from the
            // resolution context. Because the bindings are singletons, later config changes do not
            // reach clients that are already built.
            Bind<IUserClient>().ToMethod(context => new UserClient(GetSailPlayConfig(PluginContext.SailPlayConfig))).InSingletonScope();
            Bind<ISenderClient>().ToMethod(context => new SenderClient(GetSailPlayConfig(PluginContext.SailPlayConfig))).InSingletonScope();
            Bind<IPurchaseClient>().ToMethod(context => new PurchaseClient(GetSailPlayConfig(PluginContext.SailPlayConfig))).InSingletonScope();
            Bind<IPromocodeClient>().ToMethod(context => new PromocodeClient(GetSailPlayConfig(PluginContext.SailPlayConfig))).InSingletonScope();
        }

        private void CofixDeliveryConfigAndClientsLoad()
        {
            Kernel.Bind<ICofixClientConfig>().ToMethod(context => CofixClientConfigLoader.Load());
            // The delivery client reads PluginContext.CofixClientConfig, not the
            // ICofixClientConfig binding above.
            Bind<IDeliveryClient>().ToMethod(context => new DeliveryClient(PluginContext.CofixClientConfig)).InSingletonScope();
        }
    }
}
