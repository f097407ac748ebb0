/*
 * Shared base for log4net converters that turn a configured pattern string into a value of type T:
 * the pattern is formatted, then the subclass parses the resulting text.
 */
using System;
using log4net.Util.TypeConverters;

namespace PrivaVia.F2.Logging
{
	// this abstract class only exists to reduce code duplication
	public abstract class PatternStringConverterBase<T> : IConvertTo
	{
		public string ConversionPattern { get; set; }

		public bool CanConvertTo(Type targetType)
		{
			return targetType == typeof(T);
		}

		public object ConvertTo(object source, Type targetType)
		{
			// The cast requires source to be a converter of this same type.
			var s = (PatternStringConverterBase<T>)source;
			var patternString = new log4net.Util.PatternString(s.ConversionPattern);
			string x = patternString.Format();
			return GetValueFromString(x);
		}

		protected abstract object GetValueFromString(string value);
	}
}
