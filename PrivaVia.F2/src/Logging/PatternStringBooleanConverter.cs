/*
 * log4net converter that formats its pattern and reads the text as a bool, defaulting to false.
 */
using log4net.Util;

namespace PrivaVia.F2.Logging
{
	public class PatternStringBooleanConverter : PatternStringConverterBase<bool>
	{
		protected override object GetValueFromString(string value)
		{
			return OptionConverter.ToBoolean(value, false);
		}
	}
}
