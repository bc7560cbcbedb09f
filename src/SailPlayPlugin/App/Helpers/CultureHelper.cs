using System.Collections;
using System.Globalization;
using System.Resources;
using System.Windows;

namespace SailPlayPlugin.App.Helpers
{
    /// <summary>
    /// Gives the plug-in's localised strings (Resources/Strings.resx) to code and to windows.
    /// </summary>
    /// <remarks>
    /// The cheque processor uses this class under hosts without WPF, so WPF types stay out of its fields
    /// and it has no lambdas; only <see cref="SetLanguageDictionary"/> touches WPF.
    /// </remarks>
    public static class CultureHelper
    {
        private static readonly ResourceManager Strings =
            new ResourceManager("SailPlayPlugin.Resources.Strings", typeof(CultureHelper).Assembly);

        /// <summary>
        /// Returns the string resource <paramref name="key"/> for the current UI culture, or the key itself when there is none.
        /// </summary>
        public static string GetCultureString(this string key)
        {
            return Strings.GetString(key, CultureInfo.CurrentUICulture) ?? key;
        }

        /// <summary>
        /// Merges every string resource into the window's resources, so that XAML can use {DynamicResource string_x}.
        /// </summary>
        public static void SetLanguageDictionary(Window window)
        {
            var dictionary = new ResourceDictionary();
            var neutralStrings = Strings.GetResourceSet(CultureInfo.InvariantCulture, true, true);

            foreach (DictionaryEntry entry in neutralStrings)
            {
                var key = (string)entry.Key;
                dictionary[key] = key.GetCultureString();
            }

            window.Resources.MergedDictionaries.Add(dictionary);
        }
    }
}
