/*
 * Serialization helpers that turn any object into a JSON string or a class instance into an XML
 * string. The JSON helper writes null members, skips reference loops instead of failing on them,
 * and returns an empty string for a null source.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Xml.Serialization;

namespace SailPlayPlugin.App.Extensions
{
    public static class ObjectExtensions
    {
        public static string ToJson(this object? source,
            Formatting formatting = Formatting.Indented)
        {
            // With ReferenceLoopHandling.Ignore, a cyclic object graph drops the looping reference
            // instead of throwing.
            var jsonSettings = new JsonSerializerSettings()
            {
                Formatting = formatting,
                NullValueHandling = NullValueHandling.Include,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                PreserveReferencesHandling = PreserveReferencesHandling.None,
                ObjectCreationHandling = ObjectCreationHandling.Replace
            };

            if (source is not null)
            {
                return JsonConvert.SerializeObject(source, jsonSettings);
            }

            // A null source gives an empty string, not the JSON text "null".
            return String.Empty;
        }

        /// <summary>
        /// Сериализует объект в строку XML
        /// </summary>
        /// <param name="source"> Сериализуемый объект</param>
        /// <returns> Строка XML с содержимым объекта </returns>
        public static string ToXml<T>(this T source) where T : class
        {
            // The serializer is built for T as the call site knows it, not for the runtime type of
            // source.
            var xmlSerializer = new XmlSerializer(typeof(T));
            using (var writer = new StringWriter())
            {
                xmlSerializer.Serialize(writer, source);
                return writer.ToString();
            }
        }
    }
}
