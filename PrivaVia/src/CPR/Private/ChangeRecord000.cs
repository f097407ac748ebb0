using System;
using PrivaVia.Utility;

namespace PrivaVia.CPR.Private
{
    /// <summary>
    /// This first record does not conain any name or address information.
    /// </summary>
    public class ChangeRecord000 : ChangeRecord
    {
		private String recordType;
		private String blackField;
		private Int64 taskNumber;
		private String productionDate;
		private Int64 lastProductionDate;

        /// <summary>
        /// When CPR notifies PrivaVia (via Email) of change records, this is the first line also known as the "key" to all the changes
        /// </summary>
        /// <param name="line">The data of the line</param>
        /// <param name="lineno">Used to indicate where any error occured</param>
        /// <exception cref="ChangeRecordsReaderCB.FormatException">If the line does not contain a valid ChangeRecords</exception>
		public ChangeRecord000(String line, Int32 lineno)
		{
			recordType = Substring(line, lineno, 0, 3);
			// The type and blackField are checked first, so a wrong first line is reported before
			// any numeric parse errors.
			if (recordType != "000")
				throw new ChangeRecordsReaderCB.FormatException(FileLocalizer.Default.Localize("Første CPR linie indholder ikke RecordType 000. Fandt RecordType: {0}", recordType), lineno);


			blackField = Substring(line, lineno, 3, 10);
			if (blackField != "0000000000")
				throw new ChangeRecordsReaderCB.FormatException(FileLocalizer.Default.Localize("Første CPR linie indholder ikke BlackField 0000000000. Fandt BlackField: {0}", blackField), lineno);

			taskNumber = ParseFieldAsLong(line, lineno, 13, 6, "TaskNumber");
			// The production date stays an unparsed string, while the last production date must be
			// numeric.
			productionDate = Substring(line, lineno, 19, 8);
			lastProductionDate = ParseFieldAsLong(line, lineno, 27, 8, "LastProduktionDate");
		}
		
		private ChangeRecord000(Int64 taskNumber, String productionDate, Int64 lastProductionDate)
		{
			recordType = "000";
			blackField = "0000000000";
			this.taskNumber = taskNumber;
			this.productionDate = productionDate;
			this.lastProductionDate = lastProductionDate;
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
		
		
		public Int64 TaskNumber 
		{
		    get { return taskNumber; }
		    set { taskNumber = value; }
		}
		
		
		public String ProductionDate 
		{
		    get { return productionDate; }
		    set { productionDate = value; }
		}
		
		
		public Int64 LastProdutionDate 
		{
		    get { return lastProductionDate; }
		    set { lastProductionDate = value; }
		}
		
	}
}
