using System;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Plugin.SailPlay.App.Extensions
{
    /// <summary>
    /// Various useful extensions for string conversions
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Build a <typeparamref name="T"/> object from the JSON encoded string.
        /// </summary>
        /// <typeparam name="T">The type of object to build.</typeparam>
        /// <param name="source">The string data containing the JSON object.</param>
        /// <returns>A new instance of type <typeparamref name="T"/> holding the data from the JSON string.</returns>
        public static T FromJson<T>(this string source)
            where T : class =>
            Newtonsoft.Json.JsonConvert.DeserializeObject<T>(source);

        public static T FromXml<T>(this string value)
        {
            using TextReader reader = new StringReader(value);
            var deserializer = new XmlSerializer(typeof(T));
            var settings = new XmlReaderSettings { XmlResolver = null };
            var xmlReader = XmlReader.Create(reader, settings);
            return (T)deserializer.Deserialize(xmlReader);
        }

        public static string GetCurrencySymbol(string cultureCode)
            => CultureInfo.CreateSpecificCulture(cultureCode).NumberFormat.CurrencySymbol;

        public static bool IsJson(this string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return false;

            value = value.Trim();
            try
            {
                Newtonsoft.Json.Linq.JToken.Parse(value);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
