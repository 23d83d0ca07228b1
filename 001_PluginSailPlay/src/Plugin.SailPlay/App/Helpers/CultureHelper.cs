/*
 * Localizes plugin text from XAML dictionaries embedded in the assembly, one per culture key. The
 * terminal's UI language selects ru-RU for Russian and en-US for anything else. WPF windows and
 * controls merge the matching dictionary through a pack URI, while code lookups parse the embedded
 * XAML once per culture and cache it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

namespace Plugin.SailPlay.App.Helpers
{
    /// <summary>
    /// Локализация: словари строк string_* по языкам (Resources/Languages/*.xaml).
    /// </summary>
    public static class CultureHelper
    {
        private const string DefaultCultureKey = "en-US";
        private const string ResourcePrefix = "Plugin.SailPlay.App.Resources.Languages.";

        /// <summary>
        /// Parsed dictionaries keyed by culture. Under contention GetOrAdd may run LoadDictionary
        /// more than once, but only one result is stored.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Dictionary<string, string>> Dictionaries =
            new ConcurrentDictionary<string, Dictionary<string, string>>();

        /// <summary>Ключ словаря для языка интерфейса iikoFront.</summary>
        public static string GetUICultureKey()
            => PluginContext.Operations.GetHostTerminalSettings().UICulture.TwoLetterISOLanguageName == "ru" ? "ru-RU" : DefaultCultureKey;

        /// <summary>Страна из конфигурации плагина (для телефонных кодов), иначе язык интерфейса.</summary>
        public static string GetConfigCultureKey()
        {
            // A null config or a blank Country falls back to the UI culture key. Otherwise Country
            // is returned unchanged as the key.
            var country = PluginContext.Config?.Country;
            return string.IsNullOrWhiteSpace(country) ? GetUICultureKey() : country;
        }

        /// <summary>Путь к словарю текущего языка для WPF.</summary>
        public static string GetCultureUriPath()
            => $"/Plugin.SailPlay;component/src/Plugin.SailPlay/App/Resources/Languages/{GetUICultureKey()}.xaml";

        public static string GetCultureString(string key)
        {
            var dictionary = Dictionaries.GetOrAdd(GetUICultureKey(), LoadDictionary);
            // A missing key returns the key itself, so an absent "string_x" is shown as
            // "string_x".
            return dictionary.TryGetValue(key, out var value) ? value : key;
        }

        public static void SetLanguageDictionary(Window window)
            => window.Resources.MergedDictionaries.Add(CreateResourceDictionary());

        public static void SetLanguageDictionary(UserControl control)
            => control.Resources.MergedDictionaries.Add(CreateResourceDictionary());

        private static ResourceDictionary CreateResourceDictionary()
            => new ResourceDictionary { Source = new Uri(GetCultureUriPath(), UriKind.Relative) };

        private static Dictionary<string, string> LoadDictionary(string cultureKey)
        {
            var assembly = Assembly.GetExecutingAssembly();
            // If there is no resource for the culture key, the en-US resource is loaded instead.
            using var stream = assembly.GetManifestResourceStream(ResourcePrefix + cultureKey + ".xaml")
                ?? assembly.GetManifestResourceStream(ResourcePrefix + DefaultCultureKey + ".xaml");
            XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
            // Each top-level element becomes an entry keyed by its x:Key attribute, with its text
            // content as the value. Duplicate keys make ToDictionary throw.
            return XDocument.Load(stream).Root!.Elements()
                .ToDictionary(item => (string)item.Attribute(x + "Key"), item => item.Value);
        }
    }
}
