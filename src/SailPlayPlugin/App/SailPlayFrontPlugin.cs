/*
 * Starts the plug-in: it builds the service context first, since the log level comes from its
 * config, then opens a Serilog file in the host's config folder and keeps every handler in one
 * composite that Dispose ends.
 */
using System;
using System.IO;
using System.Reactive.Disposables;
using Resto.Front.Api;
using SailPlayPlugin.App.Handlers;
using SailPlayPlugin.App.Processors;
using Serilog;
using Serilog.Events;

namespace SailPlayPlugin.App
{
    /// <summary>
    /// Плагин, который создаёт iikoFront: настраивает журнал и сервисы, запускает обработчики и процессор чеков
    /// </summary>
    public sealed class SailPlayFrontPlugin : IFrontPlugin
    {
        private readonly CompositeDisposable _disposable = new CompositeDisposable();

        public SailPlayFrontPlugin()
        {
            PluginContext.Initialize();
            var config = PluginContext.SailPlayConfig;

            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.Is(config.IsEnabledExtendedLogging ? LogEventLevel.Debug : LogEventLevel.Information)
                .WriteTo.File(Path.Combine(Resto.Front.Api.PluginContext.Integration.GetConfigsDirectoryPath(), "SailPlayPlugin.log"))
                .CreateLogger();

            _disposable.Add(new OrderEventsHandler());
            _disposable.Add(new DeliveryOrderHandler());
            _disposable.Add(new NavigatingScreenEventsHandler());

            if (config.EnabledChequeProcessor)
            {
                // Register may return null, so an empty disposable keeps nulls out of the
                // composite.
                _disposable.Add(SailPlayChequeTaskProcessor.Register() ?? Disposable.Empty);
            }
        }

        public void Dispose()
        {
            // Handlers go first, while the context and log they may use are still open.
            _disposable.Dispose();
            PluginContext.Dispose();
            Log.CloseAndFlush();
        }
    }
}
