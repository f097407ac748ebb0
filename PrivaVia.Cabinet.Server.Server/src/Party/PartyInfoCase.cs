/*
 * Reads the cases connected to a party through a generic handler over PartyInfoCase, a case view
 * that adds the case's task-guide key through a subquery. GetCaseList gathers the nodes the party
 * is actively linked to, plus the parents of those nodes, optionally narrowed by task-guide keys
 * and party types. It then passes this set with a row limit and an ordering to Handler.Read.
 */
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Party;

namespace PrivaVia.Cabinet.Server.Server.Party;

/// <summary>
/// This is a helper class for fetching cases for a party
/// </summary>
[Relation("F2Case", BaseTypeRelationColumn = "nodeId")]
[Serializable]
public class PartyInfoCase : SimpleCaseBase
{
  [Mapping(ColumnName = "NodeId")]
  public long? F2CaseId { get; set; }
  public string F2CaseNumber { get; set; }

  [Mapping(Field.Derived, Sql = "select TaskGuideInstance.TaskGuideKey from TaskGuideInstance where CaseNodeId = F2Case.nodeId")]
  public string TaskGuideKey { get; set; }
}

public class PartyInfoCaseHandler : NodeBaseHandler
{
  protected GenericHandler<PartyInfoCase> Handler;

  /// <summary>
  /// The logger is named after the F2Case relation, not PartyInfoCase.
  /// </summary>
  public PartyInfoCaseHandler()
  {
    var relationName = GenericHandler<F2Case>.GetRelationName(typeof(F2Case));
    Handler = new GenericHandler<PartyInfoCase>(this,
      LoggingProvider.LoggingProviderFactory.Construct(relationName, uinf: CurrentUserInfo));
  }

  public List<PartyInfoCase> GetCaseList(GetCaseListArgs arg)
  {
    var caseWhereClause = "";
    var taskWhereClause = "";
    if (arg.TaskGuideKeys != null && arg.TaskGuideKeys.Length > 0)
    {
      // Each key is trimmed, sanitized and quoted before joining; for plain keys, " a " and "b"
      // become 'a','b'.
      var tgks = StringUtility.Utility.Join(",", arg.TaskGuideKeys.Select(k => k == null ? null : "'" + Database.Utility.Sanitize(k.Trim()) + "'").AsEnumerable());
      caseWhereClause = string.Format("and p.nodeId in (select CaseNodeId from TaskGuideInstance g where g.TaskGuideKey in ({0}))", tgks);
      taskWhereClause = string.Format("and Node.parentid in (select CaseNodeId from TaskGuideInstance g where g.TaskGuideKey in ({0}))", tgks);
    }
    var partyPartiesTypeClause = "";
    if (arg.PartyRelations != null && arg.PartyRelations.Length > 0)
    {
      var relationsIdsStrings = arg.PartyRelations.Select(rel => GetPartyTypeIdFromName(rel));
      partyPartiesTypeClause = string.Format(" and p.PartyType in ({0})",string.Join(",",relationsIdsStrings));
    }
    // The first half receives {0}, which keeps linked nodes that are cases with a matching
    // task-guide key. The second half receives {1}, which keeps parent nodes that are such cases.
    // {2}, the party-type filter, applies to both halves.
    String whereClause = @"
select p.nodeId from NodeParty p 
where p.docId = @partyDocId and p.active = 1
 {0}{2}

union all

select Node.parentid 
from NodeParty p 
join Node
  on Node.id = p.nodeId
where p.docId = @partyDocId and p.active = 1
 {1}{2}";

    var where = "F2Case.nodeId in (" + string.Format(whereClause, caseWhereClause, taskWhereClause, partyPartiesTypeClause) + ")";

    // A MaxCount of 0 or less falls back to 10 rows.
    var maxCount = arg.MaxCount > 0 ? arg.MaxCount : 10;


    var sortKey = !string.IsNullOrEmpty(arg.SortKey) ? Database.Utility.SanitizeVariable(arg.SortKey) : "F2Case.nodeId";
    // Any direction other than "desc", in any letter case and including null, becomes "asc".
    var sortDir = arg.SortDir?.ToLower() == "desc" ? "desc" : "asc";
    var partition = "ROW_NUMBER() over (partition by status order by createddate) rowIndex";
    // Sort by rownumber so each case comes first and then sort the rest by the given sort key
    var order = $@"
CASE WHEN 
  (ROW_NUMBER() over (partition by (select TaskGuideKey from TaskGuideInstance g where g.CaseNodeId = F2Case.nodeId) order by {sortKey} {sortDir})) = 1
  THEN 0
  ELSE 1
END, 
{sortKey} {sortDir}";
    // Example of the ordering: cases A and B with key X and case C with key Y, sorted by nodeId
    // asc, come back as A, C, B. Cases without a task-guide instance share one partition.
    return Handler.Read(where, new { partyDocId = arg.PartyDocId }, maxCount, order, partition);
  }

  /// <summary>
  /// Enum.Parse is case-sensitive here and throws ArgumentException for an unknown name. Only the
  /// resulting integer ids reach the SQL, and a numeric string also parses.
  /// </summary>
  private int GetPartyTypeIdFromName(string type)
  {
    return (int)Enum.Parse(typeof(PartyType), type);
  }
}
