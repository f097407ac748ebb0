using System;

namespace PrivaVia.Localization
{
	/// <summary>
	/// A format parameter of a LazyLocalizedString. It keeps its type, so format specifiers such
	/// as {1:g} apply when the text is localized.
	/// </summary>
	public class LazyLocalizedStringParameter
	{
		public object Value { get; set; }

		public static implicit operator LazyLocalizedStringParameter(string value) => new LazyLocalizedStringParameter { Value = value };
		public static implicit operator LazyLocalizedStringParameter(long value) => new LazyLocalizedStringParameter { Value = value };
		public static implicit operator LazyLocalizedStringParameter(DateTime value) => new LazyLocalizedStringParameter { Value = value };
	}
}
