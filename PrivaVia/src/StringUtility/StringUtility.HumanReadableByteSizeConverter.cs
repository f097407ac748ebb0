/*
 * Parses a size such as "1,000.50 MB" into a byte count. It scans past digits, native digits and
 * the culture's group and decimal separators, and takes the rest as a case-insensitive unit. It
 * then parses the numeric prefix as a double and scales it by a power of 1024.
 */
using System;
using System.Globalization;
using PrivaVia.Utility.StringExtensions;

namespace PrivaVia.StringUtility
{
	/// <summary>
	/// converts strings like "100 KB" or "1,000.50 MB" to bytes.
	/// </summary>
	public static class HumanReadableByteSizeConverter
	{
		public static long ConvertFromStringInvariant(string value)
		{
			return ConvertFromString(value, CultureInfo.InvariantCulture.NumberFormat);
		}

		public static long ConvertFromString(string value)
		{
			return ConvertFromString(value, CultureInfo.CurrentCulture.NumberFormat);
		}

		public static long ConvertFromString(string value, CultureInfo cultureInfo)
		{
			return ConvertFromString(value, cultureInfo.NumberFormat);
		}

		public static long ConvertFromString(string value, NumberFormatInfo numberFormatInfo)
		{
			string unit = "";
			for(int i=0;i<value.Length;i++)
			{
				if (value[i] >= '0' && value[i] <= '9')
				{
					// no-op
				}
				else
				{
					bool nativeDigitFound = false;
					foreach (string nativeDigit in numberFormatInfo.NativeDigits)
					{
						if (value.StartsWithFrom(nativeDigit, i))
						{
							nativeDigitFound = true;
							// Jumps over a multi-character digit; the minus one is there because
							// the loop also increments.
							i += nativeDigit.Length - 1;
							break;
						}
					}
					if(nativeDigitFound)
						continue;
					
					if (value.StartsWithFrom(numberFormatInfo.NumberGroupSeparator, i))
					{
						i += numberFormatInfo.NumberGroupSeparator.Length - 1;
					} else 
						if (value.StartsWithFrom(numberFormatInfo.NumberDecimalSeparator, i))
					{
						i += numberFormatInfo.NumberDecimalSeparator.Length - 1;
					}
					else
					{
						// Everything from the first other character onward is the unit, so "100
						// kb" gives the unit "KB".
						unit = value.Substring(i).Trim().ToUpperInvariant();
						break;
					}
				}
			}

			// With the invariant culture, "1,000.50 MB" parses to 1000.5, and 1000.5 times 1024
			// times 1024 gives 1049100288. An empty input leaves nothing to parse and throws
			// FormatException.
			double size = Double.Parse(value.Substring(0,value.Length-unit.Length), numberFormatInfo);

			// the check for KB is to enable older software to use this still (binary unit)
			if (unit == "" || unit == "B") return checked((long)size);
			
			if(unit == "KB" || unit == "KIB") return checked((long)(size * 1024));

			if(unit == "MB" || unit == "MIB") return checked((long)(size * 1024 * 1024));

			if(unit == "GB" || unit == "GIB") return checked((long)(size * 1024 * 1024 * 1024));

			if(unit == "TB" || unit =="TIB") return checked((long)(size * 1024L * 1024 * 1024 * 1024));

			if(unit == "PB" || unit == "PIB" ) return checked((long)(size * 1024L * 1024 * 1024 * 1024 * 1024));

			if(unit == "EB" || unit == "EIB") return checked((long)(size * 1024L * 1024 * 1024 * 1024 * 1024 * 1024));

			throw new FormatException(String.Format("Unrecognized suffix or invalid character in number in value \"{0}\"",value));
		}

	}
}
