/*
 * Gives the rest of the plug-in static access to host services, the SailPlay and delivery clients
 * and both configs, each resolved from a Ninject kernel on every read. Initialize must run before
 * any property is read, and Dispose ends the kernel; reading a property before Initialize or after
 * Dispose throws, because the controller is null then.
 */
using Awesome.Iiko.SailPlayClients.Interfaces;
using Awesome.Iiko.ViewSession;
using CofixDeliveryClient.Interfaces;
using Ninject;
using Resto.Front.Api;
using Resto.Front.Api.Data.Security;
using SailPlayPlugin.App.DependencyInjection.Controllers;
using SailPlayPlugin.App.DependencyInjection.Modules;
using SailPlayPlugin.App.Interfaces;

namespace SailPlayPlugin.App
{
    /// <summary>
    /// Сервисы плагина из ядра, собранного модулем <see cref="PluginContextModule"/>
    /// </summary>
    public static class PluginContext
    {
        private static NinjectController _controller;

        /// <summary>
        /// Each read asks the kernel again, so whether callers share one instance depends on the
        /// module's bindings.
        /// </summary>
        public static IOperationService Operations => Kernel.Get<IOperationService>();
        public static INotificationService Notifications => Kernel.Get<INotificationService>();
        public static ICredentials Credentials => Kernel.Get<ICredentials>();
        public static IViewSession ViewSession => Kernel.Get<IViewSession>();
        public static IUserClient UserClient => Kernel.Get<IUserClient>();
        public static IPurchaseClient PurchaseClient => Kernel.Get<IPurchaseClient>();
        public static IPromocodeClient PromocodeClient => Kernel.Get<IPromocodeClient>();
        public static ISenderClient SenderClient => Kernel.Get<ISenderClient>();
        public static IDeliveryClient DeliveryClient => Kernel.Get<IDeliveryClient>();
        public static IPluginConfig SailPlayConfig => Kernel.Get<IPluginConfig>();
        public static ICofixClientConfig CofixClientConfig => Kernel.Get<ICofixClientConfig>();

        private static IKernel Kernel => _controller.Kernel;

        public static void Initialize()
        {
            _controller = new NinjectController(new PluginContextModule());
        }

        public static void Dispose()
        {
            _controller?.Dispose();
            // Reset to null so that a second Dispose does nothing.
            _controller = null;
        }
    }
}
