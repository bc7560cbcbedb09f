/*
 * Loads settings as XML from the host's configs folder. LoadOrCreate reads the named file when it
 * exists; otherwise it writes a default-constructed T there and returns that same object, so the
 * first run leaves a file that can be edited. Load does this for the plug-in's own settings, and
 * other loaders pass their own file names.
 */
using System.IO;
using SailPlayPlugin.App.Extensions;
using SailPlayPlugin.App.Interfaces;
using SailPlayPlugin.App.Models;

namespace SailPlayPlugin.App.Helpers
{
    public static class PluginConfigHelper
    {
        public const string ConfigFileName = "SailPlayPlugin.config.xml";

        /// <summary>
        /// Читает настройки плагина из папки настроек iikoFront; если файла нет, записывает и возвращает настройки по умолчанию
        /// </summary>
        public static IPluginConfig Load() => LoadOrCreate<PluginConfig>(ConfigFileName);

        internal static T LoadOrCreate<T>(string fileName) where T : class, new()
        {
            var path = Path.Combine(Resto.Front.Api.PluginContext.Integration.GetConfigsDirectoryPath(), fileName);
            if (File.Exists(path))
            {
                return File.ReadAllText(path).FromXml<T>();
            }

            var config = new T();
            // Creates the configs folder when it is missing; an existing folder is left as it is.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, config.ToXml());
            return config;
        }
    }
}
