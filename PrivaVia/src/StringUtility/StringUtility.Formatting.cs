/*
 * Turns a value into culture-independent text: lowercase booleans, invariant integers, decimal,
 * float and double that always show a decimal place, sortable dates, and ToString for anything
 * else.
 */
using System;
using System.Globalization;

namespace PrivaVia.StringUtility
{
	public static class Formatting
	{
		public static string FormatInvariantString (object value)
		{
			if(value == null) return "";
			if(value is bool) {bool b = (bool)value; return b?"true":"false";	}
			if(value is int) {int i = (int)value; return i.ToString("G", CultureInfo.InvariantCulture);}
			if(value is long) {long i = (long)value; return i.ToString("G", CultureInfo.InvariantCulture);}
			// Keeps at least one digit on each side of the point and up to five decimals, so 2m
			// gives "2.0" and 1.234567m gives "1.23457".
			if(value is decimal) {decimal i = (decimal)value;return i.ToString("##############################0.0####", CultureInfo.InvariantCulture);}
			if(value is float) {float i = (float)value;return i.ToString("##########################0.0##########################", CultureInfo.InvariantCulture);}
			if(value is double) {double i = (double)value;return i.ToString("##########################0.0##########################", CultureInfo.InvariantCulture);}
			if(value is DateTime) {DateTime dt = (DateTime)value; return dt.ToString("s", CultureInfo.InvariantCulture);}
			return value.ToString();
		}

		public static string FormatInvariantDefaultString(Type t)
		{
			// A type that cannot be instantiated, such as one without a parameterless constructor,
			// gives an empty string through the catch.
			try {return FormatInvariantString(System.Activator.CreateInstance(t));
			} catch {return "";}
		}
	}
}
