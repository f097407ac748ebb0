/*
 * Runs dossier searches and returns results in several shapes: list entries, raw tables, selected
 * columns, full dossiers with approval processes, filtered id lists, and per-case listings that
 * flag which dossiers match. Most paths first normalise the caller's F2DossierSearchArguments in
 * place through PrepareSearchArguments. That step turns SearchType into bin and parent
 * restrictions. The SQL is then built with BuildSearchSql or BuildSearchListSql and run on a fresh
 * DBHandler command. DossierListSearch can try cSearch first and falls back to SQL on any
 * exception. The file also holds two helpers that clear or record the failed-send state of a
 * dossier.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using PrivaVia.Cabinet.Server.Log.PerformanceLog;
using PrivaVia.Cabinet.Server.Server.ApprovalProcess;
using PrivaVia.Cabinet.Server.Server.Dossier;
using PrivaVia.Cabinet.Server.Server.Dossier.DomainEvents;
using PrivaVia.Cabinet.Server.Server.Extensions;
using static PrivaVia.Cabinet.Server.Server.Extensions.ExtensionSearchDataHandler;
using PrivaVia.Cabinet.Server.Server.Members;
using PrivaVia.Cabinet.Server.Server.NodeInfo;
using PrivaVia.Cabinet.Server.Server.Signatures;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.DBAppSettings;
using PrivaVia.F2;
using PrivaVia.Localization;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.ApprovalProcess;
using PrivaVia.Utility;
using static PrivaVia.Cabinet.Server.Log.LogDB;

namespace PrivaVia.Cabinet.Server.Server.F2
{
    public partial class F2DossierHandler : EsdhDossierBaseHandler
    {
        public List<F2DossierListEntry> DossierListSearch(F2DossierSearchArguments searchArguments, int maxResults, LogRequestType logRequest)
        {
            var stopwatch = Stopwatch.StartNew();
            // Private searches are never logged, and other searches are logged only when the
            // caller asks for logging in the database.
            if (searchArguments.SearchType != SearchTypes.Private && logRequest == LogRequestType.LogRequestInDB)
                Cabinet.Server.Log.LogDB.WriteArchiveSearchArguments(
                        searchArguments.LogDescription(
                            SearchDataMapping.GetTransportObject()),
                            CurrentUserInfo);

            // Any exception from cSearch is only logged as a warning, and control falls through to
            // the SQL search. PrepareSearchArguments has not run yet at this point, so cSearch
            // receives the arguments unnormalised.
            if (ShouldUseCSearchForArchiveSearches(searchArguments, maxResults))
            {
                try
                {
                    var searchType = searchArguments.StandardSearch == StandardSearch.ArchiveForMe ? "my-archive" : "archive";
                    logger.Debug("Attempting " + searchType + "-search with cSearch");
                    return ConductCSearch(searchArguments, maxResults, stopwatch);
                }
                catch (Exception ex)
                {
                    logger.Warn($"Searcing with cSearch communication resulted in the error: '{ex.Message}'. Conducting regular 'SearchListSql' instead", ex);
                }
            }

            // This mutates the caller's object, for example setting InBin or ParentId from
            // SearchType.
            PrepareSearchArguments(searchArguments);

            return ConductSearchListSqlSearch(searchArguments, maxResults, stopwatch);
        }

        /// <summary>
        /// Does not call PrepareSearchArguments, so callers must normalise the arguments first. The
        /// stopwatch is supplied by the caller, so the logged time includes everything done before
        /// this call, such as a failed cSearch attempt.
        /// </summary>
        public List<F2DossierListEntry> ConductSearchListSqlSearch(F2DossierSearchArguments searchArguments, int maxResults, Stopwatch w)
        {
            DBHandler handler = new DBHandler();
            SqlCommand command = handler.NewCommand();
            // No extra select fields are passed. Each row is only read for Id, SortDate and
            // LastModified.
            BuildSearchListSql(command, true, searchArguments, new List<ExtraSelectField>(), maxResults);
            DataTable tblListEntries = handler.SqlQuery(command).Tables[0];

            List<F2DossierListEntry> lstEntries = new List<F2DossierListEntry>();
            foreach (DataRow row in tblListEntries.Rows)
            {
                lstEntries.Add(new F2DossierListEntry()
                {
                    NodeId = (long)row["Id"],
                    ListDate = (DateTime)row["SortDate"],
                    LastModified = (DateTime)row["LastModified"]
                });
            }
            // Performance is logged only when info level is enabled; the entries are returned
            // either way.
            if (performanceLogger.IsInfoEnabled)
                performanceLogger.Info(CurrentUserInfo, "Search", w.ElapsedMilliseconds, searchArguments.DisplayName);
            return lstEntries;
        }

        public DataTable DataTableSearch(F2DossierSearchArguments searchArguments, int maxResults)
        {
          PrepareSearchArguments(searchArguments);
            DBHandler handler = new DBHandler();
            SqlCommand command = handler.NewCommand();
            this.BuildSearchSql(command, true, string.Empty, searchArguments, maxResults);
            return handler.SqlQuery(command).Tables[0];
        }

        public F2DossierSearchResult GetListOfDossiers(List<long> dossierIdList)
        {
          // Wraps each id in a list entry carrying only NodeId, and keeps serializeDossiers at its
          // default of false.
          return GetListOfDossiers(dossierIdList.Select(i => new F2DossierListEntry{ NodeId = i}).ToList());
        }

        public F2DossierSearchResult GetListOfDossiers(List<F2DossierListEntry> dossierIdList, bool serializeDossiers = false)
        {
          const string listOfIdsDataTable = "DossierListDataSet";
          // A null or empty list returns an empty result without touching the database.
          if (dossierIdList == null || dossierIdList.Any() == false)
            return new F2DossierSearchResult();

          var dataTable = new DataTable("dossierList");
          dataTable.Columns.Add(new DataColumn("id", typeof(Int64)));

          foreach (var id in dossierIdList)
          {
            dataTable.Rows.Add(id.NodeId);
          }

          var ds = new DataSet(listOfIdsDataTable);
          var sb = new StringBuilder();
          var stringwriter = new StringWriter(sb);
          // The DataSet is named DossierListDataSet, which becomes the XML root. The table is
          // renamed DossierListTable. Together these match the OPENXML path
          // '/DossierListDataSet/DossierListTable' used below.
          ds.Merge(dataTable, true, MissingSchemaAction.AddWithKey);
          ds.Tables[0].TableName = "DossierListTable";

          // Writing columns as attributes matches OPENXML flag 1, which reads attribute-centric
          // XML, so each row becomes an element with an id attribute.
          foreach (DataColumn col in ds.Tables[0].Columns)
          {
              col.ColumnMapping = MappingType.Attribute;
          }
          ds.Tables[0].WriteXml(stringwriter, XmlWriteMode.WriteSchema);
          var xmlDataSet = sb.ToString();

          // TOP is 1000 when the count is from 6 to 1000; otherwise it is the count itself. For
          // example, 3 ids give TOP 3, 50 ids give TOP 1000, and 2500 ids give TOP 2500. The join
          // is passed in the order-by slot of GenerateSearchSql so that only the listed ids are
          // kept.
          string orderBy = "\r\nJOIN (SELECT TOP " + (dossierIdList.Count <= 1000 && dossierIdList.Count > 5 ? "1000" : dossierIdList.Count.ToString()) +
                 $" id\r\n    FROM OPENXML (@xmlHandle, '/{listOfIdsDataTable}/DossierListTable',1) \r\n        WITH ([id] BigInt\r\n             )) q on q.Id = node.id\r\n";
          string whereStatement = "";
          // Prepares the XML document handle that the OPENXML join reads; @DossierListAsXML is
          // supplied as a parameter below.
          string preSearchSql = @"
DECLARE @xmlHandle INT 
EXEC sp_xml_preparedocument @xmlHandle output, @DossierListAsXML
";

          Dictionary<string, object> sqlParameters;

          // The where clause is empty, so the id join is the only restriction added here. Result
          // order follows the generated query, not the order of the input list.
          var searchSql = dossierHandler.GenerateSearchSql(null, typeof (F2Dossier), "", "", 0, whereStatement, out sqlParameters, preSearchSql, orderBy, false, out string ignored, "", false, false);
          
          var handler = new DBHandler();
          SqlCommand command = handler.NewCommand();
          command = handler.NewCommand();
          command.CommandText = searchSql;
          var param = new SqlParameter("@DossierListAsXML", SqlDbType.NText)
                            {
                                Value = xmlDataSet
                            };

          command.Parameters.Add(param);
          // Parameters produced by GenerateSearchSql are added with a leading '@' when the key
          // does not already have one.
          foreach (KeyValuePair<string, object> keyPair in sqlParameters)
          {
            var prefix = keyPair.Key.StartsWith("@") ? "" : "@";
            command.Parameters.AddWithValue(prefix + keyPair.Key, keyPair.Value);
          }
          var dossiers = new List<F2Dossier>();
          foreach (DataRow row in handler.SqlQuery(command).Tables[0].Rows)
          {
            var dossier = new F2Dossier();
            GenericHandler<F2Dossier>.AddValuesToObject(dossier, row, "");
            // Each row is mapped onto a new dossier, and FixDossierValues then adjusts it before
            // it is added.
            FixDossierValues(dossier);
            dossiers.Add(dossier);
          }

          // Approval processes are fetched in one batch, and only for dossiers flagged as having
          // one.
          var nodeIds = dossiers.Where(d => d.HasApprovalProcess).Select(d => d.NodeId).ToList();
          if (nodeIds != null && nodeIds.Count > 0)
          {
            var approvalProcesses = ApprovalProcessService.GetDossierApprovalProcesses(new GetDossierApprovalProcessesArgs
            {
                DossierNodeIds = nodeIds
            });
            foreach (var approval in approvalProcesses.ApprovalProcesses)
            {
                // Each approval is attached to the first dossier with the same NodeId; approvals
                // for ids not in the result are ignored.
                var dossier = dossiers.FirstOrDefault(d => d.NodeId == approval.DossierNodeId);
                if (dossier != null) dossier.ApprovalProcess = approval;
            }
          }

          return new F2DossierSearchResult(dossiers, serializeDossiers: serializeDossiers);
        }

        public IEnumerable<DataRow> FewFieldsSearch(string selectionList, F2DossierSearchArguments searchArguments, int maxResults)
        {
          // selectionList replaces the selected columns, so the rows hold only the requested
          // fields.
          PrepareSearchArguments(searchArguments);

          DBHandler handler = new DBHandler();
          SqlCommand command = handler.NewCommand();
          BuildSearchSql(command, true, selectionList, searchArguments, maxResults, false, true);
          return handler.SqlQuery(command).Tables[0].AsEnumerable();
        }

      public List<long> FilterDossiersBySearchCriteria(StandardSearch standardSearch, List<long> dossierNodeIds){
        // A null or empty id list throws instead of returning an empty result.
        if (dossierNodeIds == null || dossierNodeIds.Count == 0) throw new ArgumentException(_("No dossier-nodeids"));

        // Starts from empty arguments set to the given standard search. It is normalised and then
        // has "me" and "my unit" resolved for the current user, with the node type limited to
        // dossiers.
        var searchArguments = F2DossierSearchArguments.ConstructEmpty(standardSearch);

        PrepareSearchArguments(searchArguments);

        var userId = CurrentUserInformation.CurrentUserId;
        ResolveMeAndMyUnit(searchArguments, true, userId);

        var handler = new DBHandler();
        var command = handler.NewCommand();

        var fromStatement = dossierHandler.GenerateFromListSql(null, typeof (F2Dossier), false, null, out Dictionary<string, object> sqlParameters);
        // Users who are not document administrators never see nodes whose deleted column is set.
        var whereStatement = (CurrentUserInfo.IsDocumentAdministrator ? "" : "node.deleted is null\n and ") + searchArguments.WhereExpression(command, CurrentUserInfo, CurrentUserInformation.CurrentUserId);
        
        // A single id is bound as a parameter. Several ids are joined into an IN list of numbers
        // in the SQL text.
        if (dossierNodeIds.Count == 1){
            whereStatement += " and f2dossier.nodeid = @filterNodeId";
            sqlParameters["@filterNodeId"] = dossierNodeIds[0];
        }else{
            var inStatement = new StringBuilder();
            inStatement.Append(" and f2dossier.nodeId in (");
            inStatement.Append(StringUtility.Utility.Join(",", dossierNodeIds));
            inStatement.Append(")");

            whereStatement += inStatement.ToString();
        }

        // Any PreSelect SQL from the arguments is placed before the select, on its own line.
        command.CommandText = (string.IsNullOrEmpty(searchArguments.PreSelect) ? "" : searchArguments.PreSelect + "\n") + $"select f2dossier.nodeId {fromStatement} where {whereStatement}";
        AddSearchParameters(command, searchArguments, sqlParameters);

        var res = new List<long>();

        foreach (DataRow row in handler.SqlQuery(command).Tables[0].Rows){
            // The result is the subset of the given ids that satisfy the standard search; ids that
            // do not match are simply absent.
            res.Add((long) row["nodeId"]);
        }
        return res;
      }

      /// <summary>
      /// Turns SearchType into restrictions on the arguments. Binned limits to the bin, AnyExceptBinned
      /// excludes it, and Any clears the bin restriction. Other types leave the arguments
      /// unchanged.
      /// </summary>
      private void PrepareSearchArguments(F2DossierSearchArguments searchArguments)
      {
        switch (searchArguments.SearchType)
        {
            case SearchTypes.Binned:
                searchArguments.InBin = true;
                break;
            // Restricts the search to the registry folder under the registration organisation
            // folder of the user's organisation. OrganizationId.Value throws if the user has no
            // organisation.
            case SearchTypes.InOwnReg:
                searchArguments.ParentId = NodeHandler.GetFolderNodeIdOfType(EsdhOrganization.GetRegistrationOrganizationFolderNodeId(CurrentUserInfo.OrganizationId.Value), NodeTypes.Registry);
                break;
            // Restricts the search to the user's personal folder.
            case SearchTypes.Private:
                searchArguments.ParentId = CurrentUserInfo.PersonalFolderNodeId;
                break;
            case SearchTypes.Any:
                searchArguments.InBin = null;
                break;
            case SearchTypes.AnyExceptBinned:
                searchArguments.InBin = false;
                break;
        }
      }

      /// <summary>
      /// Uses reflection over the public properties of the arguments. Only properties whose type is
      /// exactly one of the four party types are handled; any other property is skipped.
      /// </summary>
      private void ResolveMeAndMyUnit(F2DossierSearchArguments searchArguments, bool addNodeTypeRestriction, int userId)
      {
        if (addNodeTypeRestriction) searchArguments.NodeType = NodeTypes.EsdhDossier;

        // find alle attributes med typen PartySearchArgument
        foreach (var propertyInfo in searchArguments.GetType().GetProperties())
        {
          if (propertyInfo.PropertyType == typeof(F2DossierSearchArguments.PersonOrUnit))
          {
            var party = (F2DossierSearchArguments.PersonOrUnit)propertyInfo.GetValue(searchArguments, null);
            ReplaceMeOrMyUnit(party, userId);
          }
          else if (propertyInfo.PropertyType == typeof(F2DossierSearchArguments.CaseWorkerOrMe))
          {
            var party = (F2DossierSearchArguments.CaseWorkerOrMe)propertyInfo.GetValue(searchArguments, null);
            ReplaceMeOrMyUnit(party, userId);
          }
          else if (propertyInfo.PropertyType == typeof(List<F2DossierSearchArguments.PersonOrUnit>))
          {
            var parties = (List<F2DossierSearchArguments.PersonOrUnit>)propertyInfo.GetValue(searchArguments, null);
            ReplaceMeOrMyUnit(parties, userId);
          }
          else if (propertyInfo.PropertyType == typeof(List<F2DossierSearchArguments.CaseWorkerOrMe>))
          {
            var parties = (List<F2DossierSearchArguments.CaseWorkerOrMe>)propertyInfo.GetValue(searchArguments, null);
            ReplaceMeOrMyUnit(parties, userId);
          }
        }
      }

      private void ReplaceMeOrMyUnit(List<F2DossierSearchArguments.PersonOrUnit> parties, int userId)
      {
        parties?.ForEach(p => ReplaceMeOrMyUnit(p, userId ));
      }

      private void ReplaceMeOrMyUnit(List<F2DossierSearchArguments.CaseWorkerOrMe> parties, int userId)
      {
        parties?.ForEach(p => ReplaceMeOrMyUnit(p, userId));
      }

      private void ReplaceMeOrMyUnit(F2DossierSearchArguments.PersonOrUnit party, int userId)
      {
        if (party != null)
        {
          // IsMe is checked first, so a party marked as both resolves to the user id.
          if (party.IsMe)
          {
            party.DocId = userId;
          }
          else if (party.IsMyUnit)
          {
            // "My unit" resolves to the current user's organisation id.
            party.DocId = CurrentUserInfo.OrganizationId.Value;
          }
        }
      }

      private void ReplaceMeOrMyUnit(F2DossierSearchArguments.CaseWorkerOrMe party, int userId)
      {
        // CaseWorkerOrMe has no unit option; only IsMe is replaced.
        if (party != null && party.IsMe) party.DocId = userId;
      }

      public F2DossierSearchResult FolderSearch(F2DossierSearchArguments searchArguments, int maxResults)
      {
          // Unlike DossierListSearch, this has no logging switch: every non-private folder search
          // is logged.
          if (searchArguments.SearchType != SearchTypes.Private) 
            Cabinet.Server.Log.LogDB.WriteArchiveSearchArguments(searchArguments.LogDescription(SearchDataMapping.GetTransportObject()), CurrentUserInfo);
          return Search(searchArguments, maxResults);
      }

      public List<F2Dossier> GetF2CaseDossiers(long esdhCaseNodeId, F2DossierSearchArguments searchArguments, int maxResults)
      {
          // Without arguments, the method simply lists all dossiers under the case.
          if (searchArguments != null)
          {
              DBHandler handler = new DBHandler();
              SqlCommand command = handler.NewCommand();
              var dossierSearchDummy = F2DossierSearchArguments.Empty();
              searchArguments.ParentId = dossierSearchDummy.ParentId = esdhCaseNodeId;
              // The base search uses empty arguments limited to the case, so it returns every
              // dossier in the case. A matchesSearch column is added whose subquery applies the
              // caller's where expression. The $matchsearchlocationsql$ marker is replaced further
              // down.
              BuildSearchSql(command, true, "(cast(ISNULL((SELECT 1 WHERE (1=1) $matchsearchlocationsql$ AND " + searchArguments.WhereExpression(command, CurrentUserInfo, CurrentUserInformation.CurrentUserId) + "), 0) as bit)) matchesSearch ", dossierSearchDummy, maxResults);
              SqlCommand actualCommand = handler.NewCommand();
              // This command is built only to gather the parameters and the search location of the
              // real search; its own text is never executed.
              BuildSearchSql(actualCommand, false, null, searchArguments, maxResults);

              if (!string.IsNullOrEmpty(searchArguments.PreSelect))
                 command.CommandText = searchArguments.PreSelect + command.CommandText;

              // The location the caller's search would use is read from the gathered parameters
              // and then drives the location clause inside matchesSearch.
              int? matchSearchLocation = (int?)actualCommand.Parameters["@SearchLocation"].Value;
              command.CommandText = PatchF2CaseDossiersSQLWithSearchLocation(command.CommandText, matchSearchLocation);

              SqlCommand commandWithSearchLocation = handler.BuildCommand(command.CommandText);
              commandWithSearchLocation.Parameters.AddWithValue("NodeType", (int)NodeTypes.EsdhDossier);
              foreach (SqlParameter param in actualCommand.Parameters)
                  commandWithSearchLocation.Parameters.AddWithValue(param.ParameterName, param.Value);

              // The outer query runs with @SearchLocation set to -1. Any location match is applied
              // only through @MatchSearchlocation inside the matchesSearch subquery.
              commandWithSearchLocation.Parameters["@SearchLocation"].Value = -1;
              if (matchSearchLocation != null)
                 commandWithSearchLocation.Parameters.Add("@MatchSearchlocation", SqlDbType.Int).Value = matchSearchLocation;

              List<F2Dossier> lstObjects = new List<F2Dossier>();
              DataTable tblObjects = handler.SqlQuery(commandWithSearchLocation).Tables[0];

              foreach (DataRow row in tblObjects.Rows)
              {
                  F2Dossier f2Dossier = new F2Dossier();
                  // matchesSearch is set before the generic mapping fills the rest of the dossier
                  // from the row.
                  f2Dossier.MatchesSearch = (bool)row["matchesSearch"];
                  GenericHandler<F2Dossier>.AddValuesToObject(f2Dossier, row, "");
                  lstObjects.Add(f2Dossier);
              }
              return lstObjects;
          }
          else
          {
              F2DossierSearchArguments searchArguments2 = F2DossierSearchArguments.Empty();
              searchArguments2.ParentId = esdhCaseNodeId;
              return Search(searchArguments2, maxResults).Dossiers;
          }
      }

      public List<F2CaseSearchDossierListEntry> GetF2CaseSearchDossierList(long esdhCaseNodeId, F2DossierSearchArguments searchArguments, int maxResults)
      {
          // With no arguments, the empty arguments restricted to the case make the match subquery
          // unconditional for that case.
          if (searchArguments == null)
          {
              searchArguments = F2DossierSearchArguments.Empty();
              searchArguments.ParentId = esdhCaseNodeId;
          }

          DBHandler handler = new DBHandler();
          SqlCommand command = handler.NewCommand();
          var searchArgumentsEmpty = F2DossierSearchArguments.Empty();

          searchArguments.ParentId = searchArgumentsEmpty.ParentId = esdhCaseNodeId;
          // Read access to all dossiers is carried over only when the user is a document
          // administrator and the caller asked for it.
          searchArgumentsEmpty.UtilizeReadAccessToAllDossiers = CurrentUserInfo.IsDocumentAdministrator && searchArguments.UtilizeReadAccessToAllDossiers;


          var extraFields = new List<ExtraSelectField>();
          extraFields.Add(new ExtraSelectField
          {
              FieldName = "matchesSearch",
              DatabaseTypeName = "Bit",
              SelectListText = "(cast(ISNULL((SELECT 1 WHERE (1=1) $matchsearchlocationsql$ AND " + searchArguments.WhereExpression(command, CurrentUserInfo, CurrentUserInformation.CurrentUserId) + "), 0) as bit))"
          });

          // Same pattern as GetF2CaseDossiers, but it yields list entries: Id, SortDate,
          // LastModified and the matchesSearch flag.
          BuildSearchListSql(command, true, searchArgumentsEmpty, extraFields, maxResults);
          
          SqlCommand actualCommand = handler.NewCommand();
          BuildSearchSql(actualCommand, false, null, searchArguments, maxResults);

          if (!string.IsNullOrEmpty(searchArguments.PreSelect))
              command.CommandText = searchArguments.PreSelect + command.CommandText;

          int? matchSearchLocation = (int?)actualCommand.Parameters["@SearchLocation"].Value;
          command.CommandText = PatchF2CaseDossiersSQLWithSearchLocation(command.CommandText, matchSearchLocation);

          SqlCommand commandWithSearchLocation = handler.BuildCommand(command.CommandText);
          commandWithSearchLocation.Parameters.AddWithValue("NodeType", (int)NodeTypes.EsdhDossier);
          foreach (SqlParameter param in actualCommand.Parameters)
              commandWithSearchLocation.Parameters.AddWithValue(param.ParameterName, param.Value);
          
          commandWithSearchLocation.Parameters["@SearchLocation"].Value = -1;
          if (matchSearchLocation != null)
              commandWithSearchLocation.Parameters.Add("@MatchSearchlocation", SqlDbType.Int).Value = matchSearchLocation;

          List<F2CaseSearchDossierListEntry> lstObjects = new List<F2CaseSearchDossierListEntry>();
          DataTable tblObjects = handler.SqlQuery(commandWithSearchLocation).Tables[0];

          foreach (DataRow row in tblObjects.Rows)
          {
              F2CaseSearchDossierListEntry f2CaseSearchDossierListEntry = new F2CaseSearchDossierListEntry();
              f2CaseSearchDossierListEntry.NodeId = (long)row["Id"];
              f2CaseSearchDossierListEntry.ListDate = (DateTime)row["SortDate"];
              f2CaseSearchDossierListEntry.LastModified = (DateTime)row["LastModified"];
              f2CaseSearchDossierListEntry.MatchesSearch = (bool)row["matchesSearch"];
              lstObjects.Add(f2CaseSearchDossierListEntry);
          }
          
          return lstObjects;
            
      }

      public List<F2DossierListEntry> GetCaseDossierList(long caseNodeId, int maxResult)
      {
          var searchArguments = F2DossierSearchArguments.Empty();
          searchArguments.ParentId = caseNodeId;
          // Case dossier lists always go through DossierListSearch with logging to the database.
          return DossierListSearch(searchArguments, maxResult, LogRequestType.LogRequestInDB);
      }

      private string PatchF2CaseDossiersSQLWithSearchLocation(string sql, int? matchSearchLocation) 
      {
          string matchSearchLocationSQL = "";
          // -1 leaves the marker empty. Any other value, including null, inserts the dossier
          // location clause.
          if (matchSearchLocation != -1)
          {
              matchSearchLocationSQL =
                      @"AND EXISTS(SELECT 1 FROM dossierlocation
                                                WHERE     dossierlocation.docId = @LocationDocid
                                                      AND dossierlocation.location = @MatchSearchlocation
                                                      AND dossierlocation.nodeId = Node.id)";
          }

          // Replace substitutes every occurrence of the marker; SQL without the marker comes back
          // unchanged.
          return sql.Replace("$matchsearchlocationsql$", matchSearchLocationSQL);
      }

      public bool ResendDossier(long dossierNodeId, EsdhUserInfo userInfo)
      {
          // The failed-send note is removed first, even when nothing in the mail queue is cleared
          // afterwards.
          new F2NodeInfoHandler(userInfo).DeleteNodeInfoForNode(dossierNodeId, null, NodeInfoTypes.SendDossierFailed);

          var result = MailOutQueueHandler.ClearErrorResult(dossierNodeId);
          // Only a positive count of cleared queue entries writes the resend log entry and raises
          // the modified event; the same condition is returned.
          if (result > 0)
          {
              Cabinet.Server.Log.LogDB.WriteResendDossier(userInfo, dossierNodeId);
              PrivaVia.Utility.DomainEvents.Raise(new DossierModifiedDomainEvent(userInfo, dossierNodeId));
          }

          return result > 0;
      }

      /// <summary>
      /// Records the failed send on the dossier for the current user. infoFrom is stored as the source
      /// text.
      /// </summary>
      public void AddNodeInfoForSendDossier(long dossierNodeId, LazyLocalizedString description, string infoFrom)
      {
          // The note is written for the current user, not for a user passed in; ResendDossier
          // deletes notes of this same type.
          var info = new F2NodeInfo(dossierNodeId, CurrentUserInformation.CurrentUserId, NodeInfoTypes.SendDossierFailed, infoFrom, description, null);
          new F2NodeInfoHandler().CreateNewNodeInfo(info);
      }
  }
}
