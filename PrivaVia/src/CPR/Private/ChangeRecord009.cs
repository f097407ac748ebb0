using System;
using PrivaVia.Utility;

namespace PrivaVia.CPR.Private
{
    /// <summary>
    /// A change record 9 is simply used to notify about a person change timestamp.
    /// </summary>
    public class ChangeRecord009 : ChangeRecord
    {
		private String recordType;
		private String pnr;
		private String timestamp;
		private String _event;

        /// <summary>
        /// Simple parsing of a line of data received from CPR into a change record
        /// </summary>
        /// <param name="line">The data of the line</param>
        /// <param name="lineno">Used to indicate where any error occured</param>
        /// <exception cref="ChangeRecordsReaderCB.FormatException">If the line does not contain a valid ChangeRecords</exception>
		public ChangeRecord009(String line, Int32 lineno)
		{
			recordType = Substring(line, lineno, 0, 3);
			if (recordType != "009")
				throw new ChangeRecordsReaderCB.FormatException(FileLocalizer.Default.Localize("Forkert RecordType. Forventet Recordtype: 009. Fandt RecordType: {0}", recordType), lineno);

			pnr = Substring(line, lineno, 3, 10);
			timestamp = Substring(line, lineno, 13, 12);
			_event = Substring(line, lineno, 25, 3);
		}

		private ChangeRecord009(String pnr, String timestamp, String _event)
		{
			recordType = "009";
			this.pnr = pnr;
			this.timestamp = timestamp;
			this._event = _event;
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
		
		
		public String TimeStamp 
		{
		    get { return timestamp; }
		    set { timestamp = value; }
		}


        public String Event
        {
            get { return _event; }
            set { _event = value; }
        }

	}
}
