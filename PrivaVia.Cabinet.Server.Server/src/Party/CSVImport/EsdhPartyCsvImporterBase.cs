/*
 * Turns CSV rows into external-party organizations keyed by synchronization key. The abstract base
 * is built with a user, a fresh DB handler and the external party type name, and offers key-to-id
 * lookups. The derived importer sends each line through a CsvLineRunner, and any failure is logged
 * and rethrown as a one-line CsvException. A line with an unknown key (column 0) is created under
 * the given parent; a known key loads the party, overwrites it from the line, updates it and
 * clears its DB07Code links. Only then are the starred codes in columns 21 to 30 linked, so each
 * import replaces the set rather than adding to it.
 */
#nullable disable
namespace PrivaVia.Cabinet.Server.Server.Party.CSVImport {
  using System;
  using System.Collections;
  using System.Data;
  using System.Collections.Generic;
  using System.Linq;
  using CSV;
  using PrivaVia.ErrorHandling;
  using Database;
  using StringUtility;
  using PrivaVia.Product.F2.Common;
  using log4net;
  using Members;
  using Organization;
  using EnumType;

  public abstract class EsdhPartyCsvImporterBase {

    protected EsdhUserInfo _uinf;
    protected DBHandler _db;

    /// <summary>
    /// Looked up once in the constructor and set as OrganizationType on every party the subclasses
    /// save.
    /// </summary>
    protected string _externalPartyType;

    public EsdhPartyCsvImporterBase(EsdhUserInfo uinf) {
      _uinf = uinf;
      _db = new DBHandler();

      _externalPartyType = OrganizationTypeHandler.GetExternalPartyTypeName();
    }

    /// <summary>
    /// Gets the DOC ID for the parent org containing the ext org, based on a sync key.
    /// If the ext org's ID is blank, the top ext org's doc ID is returned.
    /// </summary>
    /// <param name="parentSyncKey">The parent's synchronization key, may be blank</param>
    /// <exception cref="CsvException">If no parent has the requested sync key</exception>
    protected int GetParentOrgDocIdFromSyncKey(string parentSyncKey) {
      // A null or empty parent key falls back to the external top organization, so a row without a
      // parent lands at the top.
      if (string.IsNullOrEmpty(parentSyncKey))
        return EsdhOrganization.GetIdForExternalTopOrganization();

      var id = EsdhOrganization.GetDocIdBySyncKey(parentSyncKey);
      // An unknown parent key is an error rather than a fallback to the top organization.
      if (!id.HasValue)
        throw new CsvException("Parent party with external id '{0}' not found", parentSyncKey);

      return id.Value;
    }

    /// <summary>
    /// Gets a Esdh party from synchronization id, returns a new party if synchronization id is not found
    /// </summary>
    /// <param name="synchronizationKey">synchronization id</param>
    /// <returns></returns>
    protected EsdhParty GetPartyFromSynchronizationKey(string synchronizationKey) {
      var party = EsdhPartyHandler.GetPartyFromSynchronizationKey(synchronizationKey, _uinf);

      // Callers get an empty, unsaved EsdhParty instead of null when the key is unknown.
      return party ?? new EsdhParty();
    }

    protected int? GetPartyDocIdFromSyncKey(string synchronizationKey) {
      // TOP 1 picks a single row if several organizations share the key.
      const string SQL = "SELECT TOP 1 organizationId FROM OrganizationDetails WHERE synchronizationKey = @param1";

      // A null scalar casts to a null int?, which callers read as no organization with this key.
      return (int?)_db.ExecuteScalar(SQL, synchronizationKey);
    }
  }

  public class EsdhPartyCsvVEMN14905Importer : EsdhPartyCsvImporterBase {
    private static ILog logger = LogManager.GetLogger(typeof(EsdhPartyCsvVEMN14905Importer));

    public EsdhPartyCsvVEMN14905Importer(EsdhUserInfo uinf) : base(uinf) {
    }

    public string[] ImportParties(IEnumerable<string> lines, int parentOrgDocId, bool emailDomainMatching) {
      ICsvRunner runner = new CsvLineRunner(
        lines.ToList(),
        line => this.HandleLine(line, parentOrgDocId, emailDomainMatching),
        null, null, "", true, false, 31
      );
      // The runner's result strings are returned to the caller as an array.
      return runner.Run().ToArray();
    }

    private void HandleLine(CsvLine line, int parentOrgDocId, bool emailDomainMatching) {
      this.TryHandleLine(
        () => HandleLineAsVEMN_14905(line, parentOrgDocId, emailDomainMatching)
      );
    }

    private void TryHandleLine(Action a) {
      try {
        a();
      }
      catch (Exception e) {
        logger.Warn("Unable to handle line from CSV data", e);
        // Newlines are replaced with spaces so the message stays on one line in the runner's
        // output; the full exception goes to the warning log.
        throw new CsvException(e.Message.Replace("\r\n", " ").Replace("\n", " "));
      }
    }

    private void HandleLineAsVEMN_14905(CsvLine line, int parentOrgDocId, bool emailDomainMatching) {
      var extraColumns = new Hashtable();
      // Collected before the create/update branch so both the Update and Create calls receive the
      // dates as extra columns.
      SetDates(line, extraColumns);

      var synchronizationKey = line.GetRequiredString(0);
      var docId = GetPartyDocIdFromSyncKey(synchronizationKey);

      // For a new party the line is applied here; an existing party is loaded from the registry
      // first and gets the line in the update branch below.
      var party = docId == null
        ? UpdatePartyFromLineAsVEMN_14905(line, new EsdhParty()) 
        : EsdhPartyHandler.GetPartyFromPartyRegistry(
          docId.Value, null, _uinf, false, false
        );

      party.EmailDomainMatching = emailDomainMatching;
      party.SynchronizationKey = synchronizationKey;

      if (docId != null) {
        UpdatePartyFromLineAsVEMN_14905(line, party);
        EsdhOrganization.Update(party, _uinf, false, null, extraColumns);
        // Old links are removed after the update so SetEnumTypeItems below rebuilds the code set
        // from this line alone.
        ClearDB07Codes(party.DocId.Value);
      }
      else {
        // The returned party is kept because SetEnumTypeItems needs its DocId.
        party = EsdhOrganization.Create(
          parentOrgDocId, party, _uinf, false, extraColumns,
          false, true, false, true, null, true, null);
      }

      SetEnumTypeItems(line, party);
    }

    private void SetEnumTypeItems(CsvLine line, EsdhParty party) {
      const int LOW = 21, HIGH = 30;
      var enumHandler = new EnumTypeItemsHandler();

      for (var i = LOW; i <= HIGH; i++) {
        var item = line.GetOptionalString(i);

        // Only values whose first character is a star count; empty cells and unstarred values are
        // skipped.
        if (string.IsNullOrEmpty(item) || item.Substring(0, 1) != "*")
          continue;

        item = PrivaVia.StringUtility.Utility.InsertGroupMarks(item.Substring(1), ".", 2);
        // The star is stripped before the group marks are inserted, and the formatted title is
        // looked up; a missing item is inserted as active so later rows reuse it.
        var existingItem = enumHandler.GetItem("DB07Code", item);

        if (existingItem == null) {
          existingItem = new EnumTypeItem("DB07Code", item) { Active = true };
          new EnumTypeItemsService().Insert(existingItem, true);
        }

        SetDB07Code(party.DocId.Value, existingItem);
      }
    }

    private void SetDates(CsvLine line, Hashtable extraColumns) {
      DateTime? createDate = line.GetOptionalValue<DateTime>(19);
      DateTime? editDate = line.GetOptionalValue<DateTime>(20);

      if (createDate.HasValue)
        extraColumns["docCreatedDate"] = createDate.Value;

      if (editDate.HasValue)
        extraColumns["docEditedDate"] = editDate.Value;
    }

    private EsdhParty UpdatePartyFromLineAsVEMN_14905(CsvLine line, EsdhParty party) {
      party.Name = StringUtility.Utility.SmartConcat(line.GetRequiredString(2), " ", line.GetOptionalString(3));
      // A line value wins, then the party's current value, then an empty string, so a new party
      // never keeps null in these fields.
      party.ContactPerson = line.GetOptionalString(5) ?? party.ContactPerson ?? String.Empty;
      // Built only from columns 6 and 7 with no fallback, so an existing Address1 is overwritten
      // even when both are blank.
      party.Address1 = StringUtility.Utility.SmartConcat(line.GetOptionalString(6), ", ", line.GetOptionalString(7));
      party.PostalCode = line.GetOptionalString(8) ?? party.PostalCode ?? String.Empty;
      party.City = line.GetOptionalString(9) ?? party.City ?? String.Empty;
      party.CountryCode = line.GetOptionalString(10) ?? party.CountryCode ?? String.Empty;

      party.Phone = line.GetOptionalString(12) ?? party.Phone ?? String.Empty;
      // Column 13 fills both MobilePhone and Telefax; without it both take the current MobilePhone
      // value.
      party.MobilePhone = party.Telefax = line.GetOptionalString(13) ?? party.MobilePhone ?? String.Empty;

      party.PostageGroup = line.GetOptionalString(14) ?? party.PostageGroup ?? String.Empty;
      party.EMail = line.GetOptionalString(15) ?? party.EMail ?? String.Empty;
      party.Web = line.GetOptionalString(16) ?? party.Web ?? String.Empty;
      party.CVRCPR = line.GetOptionalString(17) ?? party.CVRCPR ?? String.Empty;
      party.CVR_P = line.GetOptionalString(18) ?? party.CVR_P ?? String.Empty;

      party.OrganizationType = _externalPartyType;

      return party;
    }

    /// <summary>
    /// Returns the titles of the DB07Code items linked to the party, sorted by title.
    /// </summary>
    public List<string> GetDB07Codes(int partyDocId) {
      var dt = _db.SqlQuery(
        @"SELECT title FROM EnumTypeItems 
                    INNER JOIN OrganizationStatisticalClassification AS osc
                    ON osc.EnumTypeItemId = EnumTypeItems.id
                    WHERE osc.OrganizationId = @param1
                    ORDER BY title", partyDocId
      ).Tables[0];

      var titles = new List<string>(dt.Rows.Count);

      foreach (DataRow row in dt.Rows)
        titles.Add((string)row["title"]);

      return titles;
    }

    private void ClearDB07Codes(int partyDocId) {
      _db.ExecuteNonQuery(
        "DELETE FROM OrganizationStatisticalClassification WHERE OrganizationId = @param1",
        partyDocId
      );
    }

    private void SetDB07Code(int partyDocId, EnumTypeItem code) {
      _db.ExecuteNonQuery(
        "INSERT INTO OrganizationStatisticalClassification (OrganizationId, EnumTypeItemId) VALUES (@param1, @param2)",
        partyDocId, code.Id
      );
    }
  }
}
