using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;
using PrivaVia.Utility;

namespace PrivaVia.Localization
{
	/// <summary>
	/// A text kept unlocalized, with its format parameters, and localized only when it is turned
	/// into a string, in the language current at that time. It serializes to XML, so it can be
	/// stored and shown later in the reader's language.
	/// </summary>
	public class LazyLocalizedString
	{
		public string Format { get; set; }

		public List<LazyLocalizedStringParameter> Parameters { get; set; } = new List<LazyLocalizedStringParameter>();

		public static LazyLocalizedString New(string format, params LazyLocalizedStringParameter[] parameters)
		{
			return new LazyLocalizedString { Format = format, Parameters = parameters.ToList() };
		}

		/// <summary>
		/// The text formatted without translation, for logs.
		/// </summary>
		[XmlIgnore]
		public string Unlocalized => Parameters.Count == 0 ? Format : string.Format(CultureInfo.InvariantCulture, Format, ParameterValues);

		private object[] ParameterValues => Parameters.Select(p => p.Value).ToArray();

		public static explicit operator string(LazyLocalizedString text)
		{
			return text == null ? null : FileLocalizer.Default.Localize(text.Format, text.ParameterValues);
		}
	}
}
