/*
 * Formats the pattern and converts it with log4net's registered IPAddress converter; empty text or
 * the literal (null) throws ArgumentNullException.
 */
using System;
using System.Net;
using log4net.Util.TypeConverters;

namespace PrivaVia.F2.Logging
{
	public class PatternStringIPAddressConverter : PatternStringConverterBase<IPAddress>
	{
		protected override object GetValueFromString(string value)
		{
			if (string.IsNullOrEmpty(value) || value == "(null)")
				throw new ArgumentNullException(nameof(value));

			IConvertFrom converter = ConverterRegistry.GetConvertFrom(typeof(IPAddress));
			return converter.ConvertFrom(value);
		}
	}
}
