#nullable disable
namespace PrivaVia.Cabinet.Server.Server.Party.CSVImport {
  using System;
  using System.Collections.Generic;
  using System.Data;
  using System.Data.SqlClient;
  using System.Diagnostics;
  using System.IO;
  using System.Linq;
  using System.Text;
  using CSV;
  using PrivaVia.ErrorHandling;
  using PrivaVia.Product.F2.Common;
  using Database;
  using FieldData;
  using CsvHelper;
  using CsvHelper.Configuration;
  using CsvHelper.TypeConversion;
  using log4net;
  using Members;
  using Organization;
  using MissingFieldException = CsvHelper.MissingFieldException;
  using ValidationException = PrivaVia.ErrorHandling.ValidationException;

  /// <summary>
  /// Imports external parties from a CSV file with a header row. Mapped columns fill the party, and
  /// unmapped columns are stored as custom field data. Each failing row is copied, with its error
  /// message, to the output file.
  /// </summary>
  public class EsdhPartyCSVImporter : EsdhPartyCsvImporterBase {
    private string[] ExtraColumns;

    private CsvReader CsvReader;
    private string BadDataRecord;
    private CsvWriter CsvWriter;

    private FieldDataHandler FieldDataHandler;
    private IEsdhOrganizationHandler OrganizationHandler;

    private DataTable FieldDataTable;

    private Stopwatch TotalTimeStopWatch;
    // The total number of lines in the file
    private int TotalNumberOfLines;
    // The time of latest import progress update
    private DateTime TimeOfLastProgressUpdate;
    // The time of last info message sent to the log file
    private DateTime TimeOfLastProgressInLogFile;

    public bool TransactionPerLine { get; set; }
    public bool IgnoreActiveFlag { get; set; }
    public string Customer { get; set; }

    public const string InvalidQuotesMessage =
      "Invalid use of quotes. In order to use quotes in a field value, the field must be enclosed in quotes, " +
      "and the quote itself escaped by another quote";

    public event CsvRunProgressedHandler ImportProgressed;

    public int NumberOfLinesHandled { get; private set; }
    public int NumberOfErrors { get; private set; }

    /// <summary>
    /// Resolved on first use, so the top organization is only looked up when a party is created
    /// without a parent sync key.
    /// </summary>
    private Lazy<DataRow> ExternalTopOrganization = new Lazy<DataRow>(() => {
      var id = EsdhOrganization.GetIdForExternalTopOrganization();
      return new OrganizationAPI().Get(id);
    });

    public EsdhPartyCSVImporter(
      EsdhUserInfo uinf, 
      bool transactionPerLine = true, 
      bool ignoreActiveFlag = false,
      string customer = null
    ) : base(uinf) {
      TransactionPerLine = transactionPerLine;
      IgnoreActiveFlag = ignoreActiveFlag;
      Customer = customer;

      FieldDataHandler = new FieldDataHandler(uinf);
      OrganizationHandler = Castle.ObjectContainer.Instance.Resolve<IEsdhOrganizationHandler>();

      // Built once and reused for every line. GenerateFieldDataBulk clears it before refilling it.
      FieldDataTable = CreateDataTableForFieldDataBulkImport();
    }

    private void InitializeImport() {
      NumberOfLinesHandled = 0;
      NumberOfErrors = 0;
      TotalTimeStopWatch = Stopwatch.StartNew();

      // Must run before GetExtraColumns, because it reads the header that HeaderRecord and the
      // auto map are compared against.
      ValidateHeader();
      ExtraColumns = GetExtraColumns();
    }

    /// <summary>
    /// Counts physical lines, so a quoted field spanning several lines makes the total larger than
    /// the record count. Progress then never reaches exactly 100% and isCompleted stays false.
    /// </summary>
    private int CountLinesInFile(string file, Encoding encoding) {
      var totalNumberOfLines = 0;
      using (var reader = new StreamReader(file, encoding ?? Encoding.UTF8))
        while (reader.ReadLine() != null)
          totalNumberOfLines++;
      return totalNumberOfLines;
    }

    private DataTable CreateDataTableForFieldDataBulkImport() {
      var correlationIdColumn = new DataColumn("CorrelationId", typeof(string)) { AllowDBNull = false };
      var keyColumn = new DataColumn("Key", typeof(string)) { AllowDBNull = false };
      var valueColumn = new DataColumn("Value", typeof(string));

      var fieldDataTable = new DataTable("FieldData");
      fieldDataTable.Columns.Add(correlationIdColumn);
      fieldDataTable.Columns.Add(keyColumn);
      fieldDataTable.Columns.Add(valueColumn);
      
      return fieldDataTable;
    }

    /// <summary>
    /// Imports parties from CSV file.
    /// </summary>
    /// 
    /// <param name="inputFile">Input file</param>
    /// <param name="outputFile">For output with error messages for data validation errors.</param>
    /// <param name="encoding">File encoding, use default if null</param>
    /// 
    /// <returns>True if no errors encountered</returns>
    public bool ImportParties(string inputFile, string outputFile = null, Encoding encoding = null) {
      // Count lines before import to show progress
      TotalNumberOfLines = CountLinesInFile(inputFile, encoding) - 1; // -1 for header

      logger.Info($"Importing external parties from {inputFile} - {TotalNumberOfLines} lines");

      // Import
      using (var reader = new StreamReader(inputFile, encoding ?? Encoding.UTF8))
      using (CsvReader = GetCsvReader(reader)) {
        // The reader must exist first, because InitializeImport reads the header through it. The
        // writer is opened afterwards, so it can copy the delimiter that the reader detected from
        // the header.
        InitializeImport();

        // The output file is always created and overwritten, even when no row fails. With a null
        // outputFile, failing rows are counted but not written anywhere.
        using (var writer = outputFile != null
          ? new StreamWriter(outputFile, false, encoding ?? Encoding.UTF8)
          : new StreamWriter(Stream.Null, encoding ?? Encoding.UTF8))
        using (CsvWriter = GetCsvWriter(writer)) {

          while (CsvReader.Read())
            TryHandleLine();
        }
      }

      return NumberOfErrors == 0;
    }

    /// <summary>
    /// Every failure here is recorded for its line and never stops the import. The finally block
    /// counts the line and reports progress whether it succeeded, failed, or had bad quotes.
    /// </summary>
    private void TryHandleLine() {
      try {
        var record = TryReadRecord();
        if (record == null) 
          return;

        var customFields = GetCustomFieldValues();

        // The custom fields are read before this call, while the reader is still on the same
        // record. When TransactionPerLine is false, the line is not given a transaction of its
        // own.
        _db.ExecuteInTransaction(
          () => HandleLine(record, customFields), false, TransactionPerLine, null, null
        );
      }
      catch (TypeConverterException e) {
        var fieldName = e.Context.Reader.HeaderRecord?[e.Context.Reader.CurrentIndex];
        var errorMsg = "Invalid value '" + e.Text + "' for field " + fieldName;

        RecordError(errorMsg);
      }
      catch (CsvHelperException e) {
        // Keeps only the first line of CsvHelper's message and drops its context dump. If the
        // message has no newline, IndexOf returns -1 and Substring throws out of this catch.
        RecordError(e.Message.Substring(0, e.Message.IndexOf(Environment.NewLine)));
      }
      catch (Exception e) {
        RecordError(e.Message.Replace("\r\n", " ").Replace("\n", " "));
      }
      finally {
        NumberOfLinesHandled++;
        DoImportProgressed();
      }
    }

    /// <summary>
    /// Tries reading a record from the CSV file.
    /// 
    /// In case of bad data, the record is null, and NumberOfErrors is incremented.
    /// </summary>
    /// 
    /// <returns>null in case of bad data</returns>
    private CSVPartyRecord TryReadRecord() {
      // Reset before every read, because the BadDataFound callback only sets this field and never
      // clears it.
      BadDataRecord = null;
      var record = CsvReader.GetRecord<CSVPartyRecord>();

      if (BadDataRecord != null) {
        RecordError(InvalidQuotesMessage);
        return null;
      }

      return record;
    }

    /// <summary>
    /// Prints the error message, increments error count, and writes the header and line that generated the error to the output file
    /// (if it is the first error).
    /// </summary>
    /// 
    /// <param name="error"></param>
    private void RecordError(string error) {
      // Write header to output file if this is the first error
      if (NumberOfErrors == 0)
        WriteHeaderToOutput();

      WriteRecordAndErrorMsgToOutput(error);

      // Incremented after writing, so the header check above sees zero only on the first error.
      NumberOfErrors++;
    }

    private void HandleLine(CSVPartyRecord record, List<StringsKeyValuePair> customFields) {
      if (string.IsNullOrEmpty(record.SynchronizationKey))
        throw new ValidationException("Missing value for column SynchronizationKey");

      if (string.IsNullOrEmpty(record.Name))
        throw new ValidationException("Missing value for column Name");

      // With IgnoreActiveFlag set, every row counts as active. Existing parties are then
      // reactivated and new parties are always created.
      bool? activeFlag = IgnoreActiveFlag ? true : record.Active;

      var originalParty = GetPartyFromSynchronizationKeyIfExist(record.SynchronizationKey);
      // Edits a copy, so the untouched original can be passed to Update for comparison.
      var party = originalParty != null ? new EsdhParty(originalParty) : new EsdhParty();

      party.Name = record.Name;
      party.SynchronizationKey = record.SynchronizationKey;

      // A null column value means "leave unchanged" for existing parties. An empty string
      // overwrites the current value.
      if (record.Email != null)
        party.EMail = record.Email;

      if (record.CVRCPR != null)
        party.CVRCPR = record.CVRCPR;

      // For customer "as", a non-empty CompanyName takes Address1. The first non-empty of Address1
      // and Address2 moves into Address2. For example, CompanyName "X", Address1 "", Address2 "Y"
      // gives Address1 "X" and Address2 "Y".
      if (Customer?.ToLower() == "as" && !string.IsNullOrEmpty(record.CompanyName)) {
        party.Address1 = record.CompanyName;
        party.Address2 = string.IsNullOrEmpty(record.Address1) ? record.Address2 : record.Address1;
      }
      else {
        if (record.Address1 != null)
          party.Address1 = record.Address1;
        if (record.Address2 != null)
          party.Address2 = record.Address2;
      }

      if (record.PostalCode != null)
        party.PostalCode = record.PostalCode;

      if (record.City != null)
        party.City = record.City;

      if (record.CountryCode != null)
        party.CountryCode = record.CountryCode;

      if (record.ContactPerson != null)
        party.ContactPerson = record.ContactPerson;

      if (record.Phone != null)
        party.Phone = record.Phone;

      if (record.LocalNumber != null)
        party.Local = record.LocalNumber;

      if (record.MobilePhone != null)
        party.MobilePhone = record.MobilePhone;

      if (record.Telefax != null)
        party.Telefax = record.Telefax;

      if (record.Web != null)
        party.Web = record.Web;

      if (record.PostageGroup != null)
        party.PostageGroup = record.PostageGroup;

      if (record.CVR_P != null)
        party.CVR_P = record.CVR_P;

      party.OrganizationType = _externalPartyType;

      CreateOrUpdateParty(record.ParentSynchronizationKey, party, activeFlag, originalParty);

      // DocId is only set once the party has been created or updated. A new row with Active=false
      // creates nothing, so its custom fields are skipped as well.
      if (party.DocId.HasValue && customFields.Any())
        FieldDataHandler.SaveBulk(GenerateFieldDataBulk(party.DocId.Value, customFields));
    }

    /// <summary>
    /// Creates or updates a party depending on if a party with the external system id is already present in the database.
    /// </summary>
    /// <param name="parentSynchronizationKey"></param>
    /// <param name="party"></param>
    /// <param name="active">true for create or movement in structure, false for deactivation, null for no constraint</param>
    private void CreateOrUpdateParty(string parentSynchronizationKey, EsdhParty party, bool? active, EsdhParty originalParty) {
      try {
        if (originalParty != null) {
          var parentOrgDocId = GetParentOrgDocIdFromSyncKey(parentSynchronizationKey);
          UpdateParty(parentSynchronizationKey, party, active, parentOrgDocId, originalParty);
        }
        else {
          // A new party flagged inactive is silently skipped. It does not count as an error.
          if (active != false) // true or null
          {
            var parentOrg = GetParentOrgBySyncKey(parentSynchronizationKey);
            CreateParty(party, parentOrg);
          }
        }
      }
      catch (UniqueEmailOnInactivePartyValidationException e) {
        // This catch must come before the ValidationException catch, which would otherwise take
        // this exception first.
        throw new CsvException("UniqueEmailOnInactivePartyValidationException: '{0}'", e.Message);
      }
      catch (ValidationException e) {
        throw new CsvException("ValidationException: '{0}'", e.Message);
      }
      catch (SqlException e) {
        // SQL Server error 8152 means string or binary data would be truncated. Other SQL errors
        // are rethrown unchanged.
        if (e.Errors.Cast<SqlError>().Any(error => error.Number == 8152)) // Felt for langt
          throw new CsvException("Et felt er for langt", e.Message);
        throw;
      }
    }

    /// <summary>
    /// Get parent org by parentSyncKey
    /// </summary>
    /// <param name="parentSyncKey"></param>
    /// <returns></returns>
    protected DataRow GetParentOrgBySyncKey(string parentSyncKey) {
      // An empty parent key places the party under the external top organization. If several rows
      // share a sync key, the first one is used.
      if (string.IsNullOrEmpty(parentSyncKey)) return ExternalTopOrganization.Value;

      var parents = new OrganizationAPI().GetSubset("synchronizationKey = @param1", null, parentSyncKey);
      if (parents.Rows.Count == 0)
        throw new CsvException("Parent party with synchronization key '{0}' not found", parentSyncKey);

      return parents.Rows[0];
    }

    /// <summary>
    /// Creates a new party
    /// </summary>
    /// <param name="party"></param>
    /// <param name="parentOrg"></param>
    private void CreateParty(EsdhParty party, DataRow parentOrg) {
      OrganizationHandler.Create((int)parentOrg["OrganizationId"], party, _uinf, false, null, false, true, false, true, null, false, parentOrg, null, false);
    }

    /// <summary>
    /// Updates an existing party
    /// </summary>
    /// <param name="parentSynchronizationKey"></param>
    /// <param name="party"></param>
    /// <param name="active"></param>
    /// <param name="parentOrgDocId"></param>
    /// <param name="originalParty"></param>
    private void UpdateParty(string parentSynchronizationKey, EsdhParty party, bool? active, int parentOrgDocId, EsdhParty originalParty) {
      // Read from the edited copy before Update. This gives the active state as loaded, which the
      // requested flag is compared against.
      var originalActive = party.PartyActive;

      OrganizationHandler.Update(party, _uinf, false, originalParty, null);

      // A blank parent key never moves an existing party, even though GetParentOrgDocIdFromSyncKey
      // resolves it to the top organization.
      if (!string.IsNullOrEmpty(parentSynchronizationKey) &&
          parentOrgDocId != EsdhOrganization.GetParentOrgId(originalParty.DocId.Value))
        EsdhOrganization.MoveOrganization(party.DocId.Value, parentOrgDocId, _uinf);

      // Active null leaves the state as it is. Otherwise the handlers are only called when the
      // state actually changes.
      if (active != null && originalActive != active.Value) {
        if (active == false)
          EsdhOrganization.DeleteOrDeactivate(party, _uinf, false);
        else
          EsdhOrganization.UnDeleteOrReactivate(party, false, _uinf);
      }
    }

    private DataTable GenerateFieldDataBulk(int docId, List<StringsKeyValuePair> customFields) {
      var correlationId = EsdhParty.CreateCorrelationId(docId);
      // Clearing keeps the shared table from sending the previous line's fields along again.
      FieldDataTable.Clear();
      
      foreach (var customField in customFields) {
        var row = FieldDataTable.NewRow();
        row["CorrelationId"] = correlationId;
        row["Key"] = customField.Key;
        row["Value"] = customField.Value;
        FieldDataTable.Rows.Add(row);
      }

      return FieldDataTable;
    }

    private CsvReader GetCsvReader(StreamReader reader) {
      var configuration = new CsvConfiguration(System.Globalization.CultureInfo.InvariantCulture) {
        MissingFieldFound = args => {
          var fieldName = args.Context.Reader.HeaderRecord?[args.Index];
          var msg = fieldName != null
            ? "Missing value for field " + fieldName
            : $"Missing value for field at index {args.Index}";

          throw new MissingFieldException(args.Context, msg);
        },
        DetectDelimiter = true,
        PrepareHeaderForMatch = args => args.Header.ToLowerInvariant(),

        /* 
         * This handler is required to detect bad data created by escape quotes not escaping themselves for example.
         * Such cases does not generate exceptions, but will behave differently from what the user expects, so
         * we raise an exception to let the user know that the input data is invalid.
         * 
         * I.e. "Harry ""Disturb lane 2""" will be interpreted as "Harry "Distrub lane 2"", which is not the same thing.
         * This handler is a small hack used to check if the record as found in the CSV file is raw-different from the
         * saved record as handled by the CSV handler.
         */
        BadDataFound = context => { BadDataRecord = context.RawRecord; }
      };

      return new CsvReader(reader, configuration);
    }

    private CsvWriter GetCsvWriter(StreamWriter writer) {
      // The writer reuses the reader's culture and detected delimiter, so the error file uses the
      // same delimiter as the input.
      var configuration = new CsvConfiguration(CsvReader.Configuration.CultureInfo) { Delimiter = CsvReader.Parser.Delimiter };
      return new CsvWriter(writer, configuration);
    }

    private void ValidateHeader() {
      CsvReader.Read();
      CsvReader.ReadHeader();

      try {
        CsvReader.ValidateHeader<CSVPartyRecord>();
      }
      catch (HeaderValidationException ex) {
        // Only the first missing column is reported, and nothing is imported.
        throw new ValidationException(
          "Import not started. Invalid header: column " + ex.InvalidHeaders.First().Names.First() + " missing"
        );
      }
    }

    private List<StringsKeyValuePair> GetCustomFieldValues() {
      var customFields = new List<StringsKeyValuePair>();

      if (ExtraColumns.Any()) {
        foreach (var customHeader in ExtraColumns) {
          customFields.Add(new StringsKeyValuePair(customHeader, CsvReader.GetField(customHeader)));
        }
      }

      return customFields;
    }

    private void WriteHeaderToOutput() {
      foreach (var name in CsvReader.HeaderRecord)
        CsvWriter.WriteField(name);

      CsvWriter.NextRecord();
    }

    private void WriteRecordAndErrorMsgToOutput(string errorMsg) {
      foreach (var value in CsvReader.Parser.Record)
        CsvWriter.WriteField(value);

      // Add empty field at ExtraColumns position, in case a header column is missing
      if (CsvReader.HeaderRecord.Length > CsvReader.Parser.Record.Length)
        CsvWriter.WriteField("");

      CsvWriter.WriteField(errorMsg);
      CsvWriter.NextRecord();
      // Flushed after each error, so the output file holds the failed rows written so far even if
      // the import stops.
      CsvWriter.Flush();
    }

    /// <summary>
    /// Finds all header fields that read from the input CSV that are not mapped to a field in <see cref="CSVPartyRecord"/>.
    /// </summary>
    /// <returns></returns>
    private string[] GetExtraColumns() {
      var map = CsvReader.Context.AutoMap<CSVPartyRecord>();
      // Compares header names after PrepareHeaderForMatch, so a case difference does not turn a
      // mapped column into a custom field.
      return CsvReader.HeaderRecord.Where((h, i) => !IsHeaderMapped(h, i, map)).ToArray();
    }

    private bool IsHeaderMapped(string header, int index, ClassMap map) {
      var headerName = ResolveHeaderName(header, index);
      return map.MemberMaps.SelectMany(m => m.Data.Names).Any(name => headerName == ResolveHeaderName(name, index));
    }

    private string ResolveHeaderName(string header, int index) => CsvReader.Configuration.PrepareHeaderForMatch(new PrepareHeaderForMatchArgs(header, index));

    private static ILog logger = LogManager.GetLogger(typeof(EsdhPartyCSVImporter));

    private void DoImportProgressed() {
      // Progress is always reported on the last counted line, regardless of the one-second
      // throttle.
      var isCompleted = NumberOfLinesHandled == TotalNumberOfLines;
      bool isTimeToProgress = (DateTime.Now - TimeOfLastProgressUpdate) > TimeSpan.FromSeconds(1) || isCompleted;
      if (isTimeToProgress) {
        var progressInfo = GetProgressInfo();

        if (ImportProgressed != null)
          ImportProgressed(NumberOfLinesHandled, NumberOfErrors, TotalTimeStopWatch.Elapsed, progressInfo);

        TimeOfLastProgressUpdate = DateTime.Now;

        bool isTimeToWriteToLog = (DateTime.Now - TimeOfLastProgressInLogFile) > TimeSpan.FromMinutes(1) || isCompleted;
        if (isTimeToWriteToLog) {
          logger.Debug(progressInfo);
          TimeOfLastProgressInLogFile = DateTime.Now;
        }

      }
    }

    private string GetProgressInfo() {
      var percentCompleted = TotalNumberOfLines > 0 ? NumberOfLinesHandled * 100.0 / TotalNumberOfLines : 100;
      // Never divides by zero, because the only caller increments NumberOfLinesHandled first.
      var milliSecToProcessOneLine = TotalTimeStopWatch.Elapsed.TotalMilliseconds / NumberOfLinesHandled;
      var estimatedTimeRemaining = TimeSpan.FromMilliseconds((TotalNumberOfLines - NumberOfLinesHandled) * milliSecToProcessOneLine);

      return $@"
Progress:                 {NumberOfLinesHandled:n0} / {TotalNumberOfLines:n0} lines ({percentCompleted:0.##}%)
Average speed:            {milliSecToProcessOneLine:0} ms per line
Elapsed time:             {TotalTimeStopWatch.Elapsed:d\.hh\:mm\:ss}
Estimated time remaining: {estimatedTimeRemaining:d\.hh\:mm\:ss}
Number of errors:         {NumberOfErrors:n0}";
    }

    /// <summary>
    /// Gets a Esdh party from synchronization id, returns null if synchronization id is not found
    /// </summary>
    /// <param name="synchronizationKey">synchronization id</param>
    /// <returns></returns>
    protected EsdhParty GetPartyFromSynchronizationKeyIfExist(string synchronizationKey) =>
      GetPartyDocIdFromSyncKey(synchronizationKey).HasValue
        ? EsdhPartyHandler.GetPartyFromSynchronizationKey(synchronizationKey, _uinf)
        : null;
  }
}
