/*
 * Serializes any object to text: ToJson uses Newtonsoft.Json with settings built on each call, and
 * ToXml uses XmlSerializer with the static type T.
 */
using System.IO;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Plugin.SailPlay.App.Extensions
{
    /// <summary>
    /// Методы расширения для object
    /// </summary>
    public static class ObjectExtensions
    {
        public static string ToJson(this object? source, Formatting formatting = Formatting.Indented)
        {
            // Because ReferenceLoopHandling is Ignore, a property that points back to an object
            // already being written is skipped instead of throwing. Null members are written out
            // as null.
            var jsonSerializerSettings = new JsonSerializerSettings
            {
                Formatting = formatting,
                NullValueHandling = NullValueHandling.Include,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                PreserveReferencesHandling = PreserveReferencesHandling.None,
                ObjectCreationHandling = ObjectCreationHandling.Replace
            };
            // A null source returns an empty string, not the JSON literal null.
            return source != null
                ? SerializeObject(source, jsonSerializerSettings)
                : string.Empty;

            string SerializeObject(object? value, JsonSerializerSettings settings) =>
                JsonConvert.SerializeObject(value, settings);
        }

        public static string ToXml<T>(this T source) where T : class
        {
            // The serializer is built for typeof(T), the compile-time type, not source.GetType().
            var xmlSerializer = new XmlSerializer(typeof(T));
            using var stringWriter = new StringWriter();
            xmlSerializer.Serialize(stringWriter, source);
            return stringWriter.ToString();
        }
    }
}
