/*
 * Parses a type 003 line into a person number, five trimmed 34-character contact address lines and
 * a 12-digit numeric date, at the same offsets as the 002 record. The type is checked before any
 * other field. A line shorter than 195 characters or a non-integer date raises the reader's format
 * exception with the line number.
 */
using System;
using PrivaVia.Utility;

namespace PrivaVia.CPR.Private
{
	public class ChangeRecord003 : ChangeRecord
	{
		private String recordType;
		private String pnr;
		private String contactAdr1;
		private String contactAdr2;
		private String contactAdr3;
		private String contactAdr4;
		private String contactAdr5;
		private Int64 contactAdrDate;

		public ChangeRecord003(String line, Int32 lineno)
		{
			recordType = Substring(line, lineno, 0, 3);
			if (recordType != "003")
				throw new ChangeRecordsReaderCB.FormatException(FileLocalizer.Default.Localize("Forkert RecordType. Forventet Recordtype: 003. Fandt RecordType: {0}", recordType), lineno);

			
			// Offsets run back to back: the person number takes 3-12, then the address lines start
			// at 13, 47, 81, 115 and 149.
			pnr = Substring(line, lineno, 3, 10);
			contactAdr1 = Substring(line, lineno, 13, 34);
			contactAdr2 = Substring(line, lineno, 47, 34);
			contactAdr3 = Substring(line, lineno, 81, 34);
			contactAdr4 = Substring(line, lineno, 115, 34);
			contactAdr5 = Substring(line, lineno,149, 34);
			// Characters past offset 194 are ignored, and no other length check is made.
			contactAdrDate = ParseFieldAsLong(line, lineno, 183, 12, "ContactAddressDate");
			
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
		

		public String ContactAddress1 
		{
		    get { return contactAdr1; }
		    set { contactAdr1 = value; }
		}
		
		
		public String ContactAddress2 
		{
		    get { return contactAdr2; }
		    set { contactAdr2 = value; }
		}
		
		
		public String ContactAddress3 
		{
		    get { return contactAdr3; }
		    set { contactAdr3 = value; }
		}
		
		
		public String ContactAddress4 
		{
		    get { return contactAdr4; }
		    set { contactAdr4 = value; }
		}
		
		
		public String ContactAddress5 
		{
		    get { return contactAdr5; }
		    set { contactAdr5 = value; }
		}
		
		
		public Int64 ContactAddressDate 
		{
		    get { return contactAdrDate; }
		    set { contactAdrDate = value; }
		}
		
	}
}
