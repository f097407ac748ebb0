/*
 * Converts LazyLocalizedString values to and from XML through a shared per-type serializer;
 * deserializing returns a Result instead of the bare value.
 */
using PrivaVia.Utility;
using PrivaVia.Localization;

namespace PrivaVia.Cabinet.Server.Server.Localization
{
	internal static class LazyLocalizedStringXmlSerializer
	{
		public static string Serialize(this LazyLocalizedString s) => XmlSerializerSingleton<LazyLocalizedString>.Serialize(s);

		public static Functional.Result<LazyLocalizedString> Deserialize(string xml) => XmlSerializerSingleton<LazyLocalizedString>.Deserialize(xml);
	}
}
