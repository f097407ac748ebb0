/*
 * Converts custom setting values to and from XML text with an XmlSerializer obtained for the
 * value's type. Saving a null value gives null, and loading null or empty text gives default(T),
 * which is null for reference types; the writer and reader are disposed when each method ends.
 */
using System.IO;

using PrivaVia.DBAppSettings.DTOs;
using PrivaVia.Utility;

namespace PrivaVia.DBAppSettings.Utility
{
    public class CustomDBAppSettingsUtil
    {
        public static string? SerializeCustomTypeValue(ICustomDBAppSettingDTO? customTypeValue)
        {
            if (customTypeValue == null)
            {
                return null;
            }

            using var w = new StringWriter();
            // The serializer is built for the runtime type rather than the declared interface, so
            // the concrete class's public members are written.
            var x = XmlSerializerSingleton.GetOrInstantiateXmlSerializer(customTypeValue.GetType());
            x.Serialize(w, customTypeValue);

            return w.ToString();
        }

        public static T? DeserializeCustomTypeValue<T>(string? customValue)
        {
            if (string.IsNullOrEmpty(customValue))
            {
                return default(T);
            }

            using var textReader = new StringReader(customValue);
            var x = XmlSerializerSingleton.GetOrInstantiateXmlSerializer(typeof(T));
            return (T?)x.Deserialize(textReader);
        }
    }
}
