/*
 * Shared base for the fixed-width record parsers. Fields are cut by start offset and length and
 * trimmed, and numeric fields are parsed as 64-bit integers. Errors are raised as the reader's
 * format exception, carrying the line number.
 */
using System;
using PrivaVia.Utility;

namespace PrivaVia.CPR.Private
{
	public class ChangeRecord
	{
		protected String Substring(String line, Int32 lineno, Int32 start, Int32 length)
	{
	    // A line too short for the field fails here, as a format exception with its line number,
	    // and not inside String.Substring.
	    if (start + length > line.Length)
	        throw new ChangeRecordsReaderCB.FormatException(FileLocalizer.Default.Localize("CPR datalinjen kunne ikke bruges i Substring({1},{2})", line, start, length), lineno);

	    return line.Substring(start, length).Trim();
	}

	protected Int64 ParseFieldAsLong(String line, Int32 lineno, Int32 start, Int32 length, String fieldName)
	{
		Int64 val;
		String rawVal = Substring(line, lineno, start, length);
		if (!Int64.TryParse(rawVal, out val))
			throw new ChangeRecordsReaderCB.FormatException(FileLocalizer.Default.Localize("{0} er ikke et heltal. Fandt {0}: {1}", fieldName, rawVal), lineno);

		return val;
	}
	
	protected String TrimLeft(String str, Char character)
	{
	    return str.TrimStart(character);
	}
	}
}
