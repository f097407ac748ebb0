/*
 * Formats the pattern and converts the resulting text to an int through log4net's OptionConverter.
 */
using log4net.Util;

namespace PrivaVia.F2.Logging
{
	public class PatternStringIntegerConverter : PatternStringConverterBase<int>
	{
		protected override object GetValueFromString(string value)
		{
			return OptionConverter.ConvertStringTo(typeof(int), value);
		}
	}
}
