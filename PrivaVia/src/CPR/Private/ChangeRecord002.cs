/*
 * Parses a type 002 line into a person number, five foreign address lines, a 12-digit numeric date
 * and a country code. The record type is checked first, so a line of the wrong type fails before
 * any other field is read. Every string field is trimmed by the base helper, and a short line or a
 * non-integer number raises the reader's format exception with its line number.
 */
using System;
using PrivaVia.Utility;

namespace PrivaVia.CPR.Private
{
	public class ChangeRecord002 : ChangeRecord
	{
		private String recordType;
		private String pnr;
		private String foreignAdr1;
		private String foreignAdr2;
		private String foreignAdr3;
		private String foreignAdr4;
		private String foreignAdr5;
		private Int64 foreignAdrDate;
		private Int64? foreignCountryCode;
		public ChangeRecord002(String line, Int32 lineno)
		{
			recordType = Substring(line, lineno, 0, 3);
			if (recordType != "002")
				throw new ChangeRecordsReaderCB.FormatException(FileLocalizer.Default.Localize("Forkert RecordType. Forventet Recordtype: 002. Fandt RecordType: {0}", recordType), lineno);

			// Fields run back to back: the person number takes 3-12, and the address lines start
			// at 13, 47, 81, 115 and 149, each 34 wide, with the date at 183-194.
			pnr = Substring(line, lineno, 3, 10);
			foreignAdr1 = Substring(line, lineno, 13, 34);
			foreignAdr2 = Substring(line, lineno, 47, 34);
			foreignAdr3 = Substring(line, lineno, 81, 34);
			foreignAdr4 = Substring(line, lineno, 115, 34);
			foreignAdr5 = Substring(line, lineno, 149, 34);
			foreignAdrDate = ParseFieldAsLong(line, lineno, 183, 12, "ForeignAddressDate");
			
			// The country code at 195-198 is read only when the line is exactly 199 characters
			// long. Any other length, longer lines included, leaves it 0, so it is not null after
			// parsing.
			if (line.Length == 199)
				foreignCountryCode = ParseFieldAsLong(line, lineno, 195, 4, "ForeignCountryCode");
			else
				foreignCountryCode = 0;

		}

		private ChangeRecord002(String pnr, String foreignAdr1, String foreignAdr2, String foreignAdr3, String foreignAdr4, String foreignAdr5, 
							  Int64 foreignAdrDate, Int64? foreignCountryCode)
		{
			recordType = "002";
			this.pnr = pnr;
			this.foreignAdr1 = foreignAdr1;
			this.foreignAdr2 = foreignAdr2;
			this.foreignAdr3 = foreignAdr3;
			this.foreignAdr4 = foreignAdr4;
			this.foreignAdr5 = foreignAdr5;
			this.foreignAdrDate = foreignAdrDate;
			this.foreignCountryCode = foreignCountryCode;
			
		}
		
		
		public String RecordType 
		{
		    get { return recordType; }
		    set { recordType = value; }
		}
		
		
		public String PNR 
		{
		    get { return pnr; }
		    set { pnr = value; }
		}
		
		
		public String ForeignAddress1
		{
			get { return foreignAdr1; }
			set { foreignAdr1 = value; }
		}
		
		
		public String ForeignAddress2
		{
			get { return foreignAdr2; }
			set { foreignAdr2 = value; }
		}
		
		
		public String ForeignAddress3 
		{
		    get { return foreignAdr3; }
		    set { foreignAdr3 = value; }
		}
		
		
		public String ForeignAddress4 
		{
		    get { return foreignAdr4; }
		    set { foreignAdr4 = value; }
		}
		
		
		public String ForeignAddress5 
		{
		    get { return foreignAdr5; }
		    set { foreignAdr5 = value; }
		}
		
		
		public Int64 ForeignAddressDate 
		{
		    get { return foreignAdrDate; }
		    set { foreignAdrDate = value; }
		}
		
		
		public Int64? ForeignCountryCode 
		{
		    get { return foreignCountryCode; }
		    set { foreignCountryCode = value; }
		}
	}
}
