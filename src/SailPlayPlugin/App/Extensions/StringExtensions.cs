/*
 * Deserializes text into objects: FromJson uses Newtonsoft.Json, and FromXml feeds the string
 * through an XmlReader into an XmlSerializer for T.
 */
using Newtonsoft.Json;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace SailPlayPlugin.App.Extensions
{
    public static class StringExtensions
    {
        public static T FromJson<T>(this string source) where T : class => JsonConvert.DeserializeObject<T>(source);

        public static T FromXml<T>(this string value)
        {
            using (TextReader textReader = new StringReader(value))
            {
                var xmlSerializer = new XmlSerializer(typeof(T));
                // A null XmlResolver stops the reader from loading external resources referenced
                // by the XML.
                var xmlReaderSetting = new XmlReaderSettings { XmlResolver = null };
                var xmlReader = XmlReader.Create(textReader, xmlReaderSetting);
                return (T)xmlSerializer.Deserialize(xmlReader);
            }
        }

    }
}
