/*
 * Parses a type 999 line: the record type, a fixed field that must be ten nines, and an
 * eight-digit counter at offsets 13-20. If either fixed value does not match, the reader's format
 * exception is raised with the line number. A short line or a non-integer counter raises the same
 * exception.
 */
using System;
using PrivaVia.Utility;

namespace PrivaVia.CPR.Private
{
	public class ChangeRecord999 : ChangeRecord
	{
		private String recordType;
		private String blackField;
		private Int64 counter;
		
		public ChangeRecord999(String line, Int32 lineno)
		{
			recordType = Substring(line, lineno, 0, 3);
			if (recordType != "999")
				throw new ChangeRecordsReaderCB.FormatException(FileLocalizer.Default.Localize("Forkert RecordType. Forventet Recordtype: 999. Fandt RecordType: {0}", recordType), lineno);

			blackField = Substring(line, lineno, 3, 10);
			if (blackField != "9999999999")
				throw new ChangeRecordsReaderCB.FormatException(FileLocalizer.Default.Localize("Forkert BlackField. Forventet BlackField: 9999999999. Fandt BlackField: {0}", blackField), lineno);

			counter = ParseFieldAsLong(line, lineno, 13, 8, "Counter");
		}
		
		/// <summary>
		/// Builds the record directly from a counter and fills in both fixed fields, without
		/// parsing anything.
		/// </summary>
		private ChangeRecord999(Int64 counter)
		{
			recordType = "999";
			blackField = "9999999999";
			this.counter = counter;
		}
		
		
		public String RecordType 
		{
		    get { return recordType; }
		    set { recordType = value; }
		}
		
		
		public String BlackField 
		{
		    get { return blackField; }
		    set { blackField = value; }
		}
		
		
		public Int64 Counter 
		{
		    get { return counter; }
		    set { counter = value; }
		}
		
	}
}
