using CofixDeliveryClient.Interfaces;
using CofixDeliveryClient.Models;

namespace SailPlayPlugin.App.Helpers
{
    public static class CofixClientConfigLoader
    {
        public const string ConfigFileName = "CofixDeliveryClient.config.xml";

        /// <summary>
        /// Читает настройки клиента службы доставки из папки настроек iikoFront; если файла нет, записывает настройки по умолчанию
        /// </summary>
        public static ICofixClientConfig Load() => PluginConfigHelper.LoadOrCreate<CofixClientConfig>(ConfigFileName);
    }
}
