/*
 * Builds and runs parameterized SQL for dossier searches for the current user. The SQL builders
 * share one sequence: resolve "me" and "my unit" in the arguments, build a WHERE clause that drops
 * deleted nodes and adds the search expression, optionally limit parent ids to a search template's
 * condition, generate the SQL through dossierHandler, then bind parameters through
 * AddSearchParameters. HandleReadAccessToAllDossiersOnSearch wraps SQL generation or execution and
 * decides whether the full access-dimension check is applied. Search runs the query and maps its
 * rows to dossiers, and SearchForNewMails counts matching mail tasks missing from a given id list.
 * The CSearch helpers send a text search to the CSearch service and then reload the hits by node
 * id through SQL.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.ServiceModel;
using PrivaVia.Authenticate.Client;
using PrivaVia.Cabinet.Server.Log.PerformanceLog;
using PrivaVia.Cabinet.Server.Server.Case;
using PrivaVia.Cabinet.Server.Server.Node;
using PrivaVia.Cabinet.Server.Server.Organization;
using PrivaVia.Cabinet.Server.Server.SearchTemplates.SearchTemplatesParsing;
using PrivaVia.CMail;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Log;
using PrivaVia.Product.F2.Common;
using PrivaVia.Tasks;
using PrivaVia.Utility;
using PrivaVia.Cabinet.Server.Server.Dossier;
using PrivaVia.Cabinet.Server.Server.Search;
using CuttingEdge.Conditions;
using PrivaVia.F2.CSearch.Client;
using PrivaVia.F2.CSearch.Common;
using PrivaVia.Cabinet.Server.Server.F2;
using sys = System;
using PrivaVia.F2.Messages;
using PrivaVia.Rebus;
using OutputManager.Messages;


namespace PrivaVia.Cabinet.Server.Server.F2
{
    public partial class F2DossierHandler : EsdhDossierBaseHandler
    {
        private void SetBindVariables(SqlCommand cmd, StandardSearch standardSearch, int userId, int organizationId)
        {
            // Any value without a case here, NoStandardSearch included, adds no parameters.
            switch (standardSearch)
            {
                case StandardSearch.MyCases:
                    cmd.Parameters["@SearchLocation"].Value = 1;
                    cmd.Parameters["@LocationDocid"].Value = userId;
                    break;
                case StandardSearch.OtherEmployeesCases:
                    cmd.Parameters["@SearchLocation"].Value = 1;
                    cmd.Parameters["@LocationDocid"].Value = organizationId;
                    break;
                case StandardSearch.MyTasks:
                    // The in-progress flag is bound as 0 for each task search that uses it.
                    cmd.Parameters.AddWithValue("@standardSearch_InProgress", 0);
                    cmd.Parameters.AddWithValue("@standardSearch_userDocId", userId);
                    cmd.Parameters.AddWithValue("@standardSearch_receiverRegistration", (int)PartyType.ReceiverRegistration);
                    break;
                case StandardSearch.OtherEmployeesTasks:
                    cmd.Parameters.AddWithValue("@standardSearch_InProgress", 0);
                    cmd.Parameters.AddWithValue("@standardSearch_organizationDocId", organizationId);
                    cmd.Parameters.AddWithValue("@standardSearch_userDocId", userId);
                    cmd.Parameters.AddWithValue("@standardSearch_receiverRegistration", (int)PartyType.ReceiverRegistration);
                    cmd.Parameters.AddWithValue("@standardSearch_responsibleUnit", (int)PartyType.ResponsibleUnit);
                    cmd.Parameters.AddWithValue("@standardSearch_unitAccess", (int)F2Dossier.AccessTypes.Unit);
                    cmd.Parameters.AddWithValue("@standardSearch_allAccess", (int)F2Dossier.AccessTypes.All);
                    break;
                case StandardSearch.MyTasksToday:
                    cmd.Parameters.AddWithValue("@standardSearch_userDocId", userId);
                    // The value is the last second of the day after today: today's midnight plus
                    // one day plus 23:59:59.
                    cmd.Parameters.AddWithValue("@standardSearch_tomorrow", DateTime.Today.AddDays(1) + new TimeSpan(23, 59, 59));
                    cmd.Parameters.AddWithValue("@standardSearch_receiverRegistration", PartyType.ReceiverRegistration);
                    cmd.Parameters.AddWithValue("@standardSearch_InProgress", 0);
                    break;
                case StandardSearch.OtherEmployeesTasksToday:
                    cmd.Parameters.AddWithValue("@standardSearch_userDocId", userId);
                    cmd.Parameters.AddWithValue("@standardSearch_tomorrow", DateTime.Today.AddDays(1) + new TimeSpan(23, 59, 59));
                    cmd.Parameters.AddWithValue("@standardSearch_organizationDocId", organizationId);
                    cmd.Parameters.AddWithValue("@standardSearch_receiverRegistration", PartyType.ReceiverRegistration);
                    cmd.Parameters.AddWithValue("@standardSearch_InProgress", 0);
                    break;
                case StandardSearch.ResponsibleMe:
                    cmd.Parameters.AddWithValue("@standardSearch_organizationDocId", organizationId);
                    break;
                case StandardSearch.ResponsibleMyOrganization:
                    cmd.Parameters.AddWithValue("@standardSearch_organizationDocId", organizationId);
                    break;
                case StandardSearch.ResponsibleOtherOrganizations:
                    cmd.Parameters.AddWithValue("@standardSearch_organizationDocId", organizationId);
                    break;
                case StandardSearch.ResponsibleMeDue:
                    cmd.Parameters.AddWithValue("@standardSearch_organizationDocId", organizationId);
                    // The cut-off is two days before today for the "Due" searches and seven days
                    // for the "VeryDue" searches below.
                    cmd.Parameters.AddWithValue("@DossierReadFromDate", DateTime.Today.AddDays(-2));
                    break;
                case StandardSearch.ResponsibleMeVeryDue:
                    cmd.Parameters.AddWithValue("@standardSearch_organizationDocId", organizationId);
                    cmd.Parameters.AddWithValue("@DossierReadFromDate", DateTime.Today.AddDays(-7));
                    break;
                case StandardSearch.CaseWorkerMeDue:
                    cmd.Parameters.AddWithValue("@standardSearch_userDocId", userId);
                    cmd.Parameters.AddWithValue("@DossierReadFromDate", DateTime.Today.AddDays(-2));
                    break;
                case StandardSearch.CaseWorkerMeVeryDue:
                    cmd.Parameters.AddWithValue("@standardSearch_userDocId", userId);
                    cmd.Parameters.AddWithValue("@DossierReadFromDate", DateTime.Today.AddDays(-7));
                    break;
                case StandardSearch.MyDocuments:
                    // Location code 2 goes with the document searches, 3 with the draft searches
                    // and 4 with the attached-files search, while 1 is used for the case searches
                    // above.
                    cmd.Parameters["@SearchLocation"].Value = 2;
                    cmd.Parameters["@LocationDocid"].Value = userId;
                    break;
                case StandardSearch.MyDraftDocuments:
                    cmd.Parameters["@SearchLocation"].Value = 3;
                    cmd.Parameters["@LocationDocid"].Value = userId;
                    break;
                case StandardSearch.AttachedFilesSearch:
                    cmd.Parameters["@SearchLocation"].Value = 4;
                    cmd.Parameters["@LocationDocid"].Value = userId;
                    break;
                case StandardSearch.OtherEmployeesDocuments:
                    cmd.Parameters["@SearchLocation"].Value = 2;
                    cmd.Parameters["@LocationDocid"].Value = organizationId;
                    break;
                case StandardSearch.OtherEmployeesDraftDocuments:
                    cmd.Parameters["@SearchLocation"].Value = 3;
                    cmd.Parameters["@LocationDocid"].Value = organizationId;
                    break;
                // Binds the same values as OtherEmployeesTasks except @standardSearch_userDocId.
                case StandardSearch.MyUnfinishedTasks:
                    cmd.Parameters.AddWithValue("@standardSearch_InProgress", 0);
                    cmd.Parameters.AddWithValue("@standardSearch_organizationDocId", organizationId);
                    cmd.Parameters.AddWithValue("@standardSearch_receiverRegistration", (int)PartyType.ReceiverRegistration);
                    cmd.Parameters.AddWithValue("@standardSearch_responsibleUnit", (int)PartyType.ResponsibleUnit);
                    cmd.Parameters.AddWithValue("@standardSearch_unitAccess", (int)F2Dossier.AccessTypes.Unit);
                    cmd.Parameters.AddWithValue("@standardSearch_allAccess", (int)F2Dossier.AccessTypes.All);
                    break;
                case StandardSearch.PreviousEmployee_TaskToday:
                    cmd.Parameters.AddWithValue("@standardSearch_organizationDocId", organizationId);
                    break;
                case StandardSearch.PreviousEmployee_Tasks:
                    cmd.Parameters.AddWithValue("@standardSearch_organizationDocId", organizationId);
                    break;
            }
        }

        /// <summary>
        /// Runs the action `a` directly when the user may read all dossiers, so only access
        /// dimension zero applies; otherwise runs it through ExecuteWithFullAccessDimensionCheck.
        /// Callers pass SQL generation or query execution as `a`, so the chosen mode is in force
        /// while that code runs.
        /// </summary>
        protected void HandleReadAccessToAllDossiersOnSearch(F2DossierSearchArguments searchArguments, Action a)
        {
            // Requires both the document-administrator role and the caller's request in the
            // arguments; either one alone is not enough.
            bool searchingReadAccessToAllDossiersBehavior =
                CurrentUserInfo.IsDocumentAdministrator && searchArguments.UtilizeReadAccessToAllDossiers;

            // By De Morgan this is true when there is no standard search, when the type is
            // FinishedDossiers, or when it is AnyExceptBinned. For example, MyCases with any other
            // search type yields false.
            bool isArchiveSearch = 
                !(searchArguments.StandardSearch != StandardSearch.NoStandardSearch 
                && searchArguments.SearchType != SearchTypes.FinishedDossiers) 
                || searchArguments.SearchType == SearchTypes.AnyExceptBinned;

            // When the setting limits this behaviour to archive searches, a non-archive search
            // falls through to the full check even for an administrator.
            if (searchingReadAccessToAllDossiersBehavior && (!(bool)DossierAppSettings.ReadAccessAllDossiersOnlyOnArchive || isArchiveSearch))
            {
                logger.Info($"Searching with only access dimension zero for user {CurrentUserInfo.UserDescription} ({CurrentUserInfo.LoginDescription})");
                a();
                return;
            }

            // Every case not handled above uses the full access-dimension check.
            ExecuteWithFullAccessDimensionCheck(a);
        }

        /// <summary>
        /// Creates an sql command to handle a customers search.
        /// </summary>
        public void BuildSearchSql(SqlCommand cmd, bool addNodeTypeRestriction, F2DossierSearchArguments searchArguments, int maxResults)
        {
            // Forwards with no extra select list.
            BuildSearchSql(cmd, addNodeTypeRestriction, null, searchArguments, maxResults);
        }

        public void BuildSearchSql(SqlCommand cmd, bool addNodeTypeRestriction, string extraSelectList, F2DossierSearchArguments searchArguments, int maxResults)
        {
            // Forwards as an outer (non-inner) select that keeps the standard select list.
            BuildSearchSql(cmd, addNodeTypeRestriction, extraSelectList, searchArguments, maxResults, isInnerSelect: false, doNotIncludeStandardSelectList: false);
        }

        /// <summary>
        /// generate sql used for `DossierList` DossierList query
        /// </summary>
        public string BuildSearchListForDossierQuery(F2DossierSearchArguments searchArguments, bool addNodeTypeRestriction, int maxResults, out Dictionary<string, object> parameters, SearchTemplateDefinition searchTemplateDefinition = null, bool caseRequired = false)
        {
            // Unlike the BuildSearchSql overloads, this returns the SQL text and outputs its
            // parameters as a dictionary. The local SqlCommand only gathers the parameters that
            // WhereExpression and AddSearchParameters bind, which are then copied into that
            // dictionary.
            int userId = CurrentUserInformation.CurrentUserId;

            ResolveMeAndMyUnit(searchArguments, addNodeTypeRestriction, userId);

            SqlCommand cmd = new SqlCommand();
            // With caseRequired the WHERE also requires the parent node's type to be 13.
            // WhereExpression receives cmd, so any parameters it creates are placed on that
            // command.
            string where = (caseRequired ? " parentNode.nodetype = 13 AND " : "") + (this.EnforceNodeAccessOnRead ?
                $"node.deleted is null\n and "
                : " node.deleted is null AND ") + searchArguments.WhereExpression(cmd, CurrentUserInfo, CurrentUserInformation.CurrentUserId);
            // Storing parameters for user-list from search-template conditions into search_arg. Additional parameters are then retrieved in GenerateSearchSql

            Dictionary<string, object> additionalParameters = new Dictionary<string, object>();
            // The template's SQL limits matches to nodes whose parent id is in its result, and
            // GenerateSQL puts that SQL's parameter values into additionalParameters.
            if (searchTemplateDefinition != null)
            {
                var templateConditionSql = searchTemplateDefinition.GenerateSQL(
                    searchArguments.SearchTemplateSearchArgs.ConditionValues, additionalParameters
                );
                where += " and node.parentid in (" + templateConditionSql + ")";
            }
            
            string sql = "";

            string orderByExpr = "q.sortDate desc";
            string preSelectForOuterSelect = "";

            Dictionary<string, object> tmpParameters = null;
            // Generation runs inside the access handler, so the chosen access mode is in force
            // while GenerateSearchSql builds the query.
            HandleReadAccessToAllDossiersOnSearch(searchArguments, () =>
            {
                sql =
                    dossierHandler.GenerateSearchSql(null, typeof(F2Dossier), null, where, maxResults, orderByExpr, out tmpParameters, SearchListSQL(searchArguments.StandardSearch, new List<ExtraSelectField>()), null, true, out preSelectForOuterSelect, searchArguments.PreSelect, true);
            });
            // A lambda cannot assign an out parameter directly, so the value goes through
            // tmpParameters.
            parameters = tmpParameters;

            // Storing additional parameters in searchlist SqlCommand for later execution
            if (additionalParameters != null)
            {
                // Dictionary.Add throws if a template parameter has the same name as one already
                // produced by GenerateSearchSql.
                foreach (var item in additionalParameters)
                {
                    parameters.Add(item.Key, item.Value);
                }
            }
            
            // The pre-select returned by the generator is put in front, so it runs before the main
            // statement.
            sql = preSelectForOuterSelect + sql;
            var noExtraParameters = new Dictionary<string, object>();

            // These -1 placeholders let SetBindVariables overwrite them for location-based
            // standard searches; for other searches they stay -1.
            cmd.Parameters.AddWithValue("@SearchLocation", -1);
            cmd.Parameters.AddWithValue("@LocationDocid", -1);

            // An empty dictionary is passed, so only the search-expression, standard-search and
            // user bindings are added to cmd.
            AddSearchParameters(cmd, searchArguments, noExtraParameters);

            // The indexer overwrites values already in the dictionary, so the values on cmd win
            // over any entry with the same name.
            foreach (SqlParameter parameter in cmd.Parameters)
                parameters[parameter.ParameterName] = parameter.Value;

            return sql;
        }

        public void BuildSearchSql(SqlCommand cmd, bool addNodeTypeRestriction, string extraSelectList, F2DossierSearchArguments searchArguments, int maxResults, bool isInnerSelect = false, bool doNotIncludeStandardSelectList = false)
        {
            int userId = CurrentUserInformation.CurrentUserId;

            ResolveMeAndMyUnit(searchArguments, addNodeTypeRestriction, userId);

            string where = (this.EnforceNodeAccessOnRead ?
                $"node.deleted is null\n and "
                : "node.deleted is null AND ") + searchArguments.WhereExpression(cmd, CurrentUserInfo, CurrentUserInformation.CurrentUserId);

            // Storing parameters for user-list from search-template conditions into search_args
            // Additional parameters are then retrieved in GenerateSearchSql
            Dictionary<string, object> additionalParameters = new Dictionary<string, object>();
            // Here the template is looked up from the id in the arguments instead of being passed
            // in; with no template id nothing is looked up.
            var templateId = searchArguments.SearchTemplateSearchArgs?.SearchTemplateId;
            var searchTemplateDefinition = templateId != null ? new SearchTemplatesParser().GetElement(templateId, true) : null;
            if (searchTemplateDefinition != null)
            {
                var templateConditionSql = searchTemplateDefinition.GenerateSQL(searchArguments.SearchTemplateSearchArgs.ConditionValues, additionalParameters);
                where += " and node.parentid in (" + templateConditionSql + ")";
            }

            Dictionary<string, object> parameters = null;
            string sql = null;
            if (!isInnerSelect)
            {
                // Rows are matched to the @searchList table variable by node id and ordered by its
                // sortDate.
                string join = "JOIN @searchList q on q.Id = node.id";
                string orderByExpr = "q.sortDate desc";
                string preSelect = "";
                sql = dossierHandler.GenerateSearchSql(null, typeof(F2Dossier), extraSelectList, where, 
                    maxResults, orderByExpr, out parameters, SearchListSQL(searchArguments.StandardSearch, new List<ExtraSelectField>()), 
                    join, false, out preSelect, searchArguments.PreSelect, false, doNotIncludeStandardSelectList);
            }
            else
            {
                string preSelectForOuterSelect = "";
                // The inner select orders by Dossierlocation.sortDate, not by the @searchList
                // alias used on the outer path.
                string orderByExpr = "Dossierlocation.sortDate desc";
                HandleReadAccessToAllDossiersOnSearch(searchArguments, () =>
                {
                    sql = dossierHandler.GenerateReadSql(null, typeof(F2Dossier), extraSelectList, where, maxResults, orderByExpr, out parameters, false, null, out preSelectForOuterSelect, searchArguments.PreSelect, isInnerSelect, false, null, null, true);
                });
                // The pre-select is stored on searchArguments instead of in the returned text, so
                // the caller must emit it before this inner SQL.
                searchArguments.PrependToPreSelect(preSelectForOuterSelect);
            }

            cmd.CommandText = sql;

            // Storing additional parameters in SqlCommand for later execution
            foreach (var item in additionalParameters)
            {
                // Adds the template parameters to the generator's dictionary; a name already
                // present makes Add throw.
                parameters.Add(item.Key, item.Value);
            }

            // Binds the generated and template parameters first, then the search-expression and
            // standard-search values.
            AddSearchParameters(cmd, searchArguments, parameters);
        }

        public void BuildSearchListSql(SqlCommand cmd, bool addNodeTypeRestriction, F2DossierSearchArguments searchArguments, List<ExtraSelectField> ExtraSelectFields, int maxResults)
        {
            var userId = CurrentUserInformation.CurrentUserId;

            ResolveMeAndMyUnit(searchArguments, addNodeTypeRestriction, userId);

            string where = (this.EnforceNodeAccessOnRead ?
                $"node.deleted is null\n and "
                : "node.deleted is null AND ") + searchArguments.WhereExpression(cmd, CurrentUserInfo, CurrentUserInformation.CurrentUserId);

            // Storing parameters for user-list from search-template conditions into search_args
            // Additional parameters are then retrieved in GenerateSearchSql
            Dictionary<string, object> additionalParameters = new Dictionary<string, object> ();
            var templateId = searchArguments.SearchTemplateSearchArgs?.SearchTemplateId;
            var searchTemplateDefinition = templateId != null ? new SearchTemplatesParser().GetElement(templateId, true) : null;
            if (searchTemplateDefinition != null)
            {
                var templateConditionSql = searchTemplateDefinition.GenerateSQL(searchArguments.SearchTemplateSearchArgs.ConditionValues, additionalParameters);
                where += " and node.parentid in (" + templateConditionSql + ")";
            }

            // Starts empty so GetNodeAccesControlWhere can add its parameters through ref.
            Dictionary<string, object> parameters = new Dictionary<string, object>();

            string NodeAccessSQL = "";
            HandleReadAccessToAllDossiersOnSearch(searchArguments, () =>
            {
                // Runs inside the access handler, so the access mode it chooses decides which
                // node-access fragment and parameters come back.
                GetNodeAccesControlWhere(ref NodeAccessSQL, ref parameters, "node.Id");
            });

            // An empty fragment means no node-access condition is added.
            if (!string.IsNullOrEmpty(NodeAccessSQL))
                where = where + " AND " + NodeAccessSQL;

            // TOP is used only for a positive limit; zero or a negative value means no row limit.
            // For example, maxResults 50 gives "TOP (@maxResults) " with @maxResults bound to 50.
            var maxResultsStatement = maxResults > 0 ? $"TOP (@maxResults) " : "";
            // SearchListSQL is used as a composite format string: {0} receives the TOP clause and
            // {1} the full WHERE clause.
            var sql = string.Format(SearchListSQL(searchArguments.StandardSearch, ExtraSelectFields), maxResultsStatement, "WHERE " + where);
            if (maxResults > 0)
                parameters.Add("@maxResults", maxResults);
            // The indexer overwrites any value with the same name that the access-control step may
            // have added.
            parameters["@userDocId"] = CurrentUserInformation.CurrentUserId;
            // A user without an organization is bound as organization 0.
            parameters["@orgDocId"] = !CurrentUserInfo.OrganizationId.HasValue ? 0 : CurrentUserInfo.OrganizationId.Value;
            parameters["@caseWorkerPartyType"] = PartyType.CaseWorker;
            parameters["@senderPartyType"] = PartyType.Sender;
            parameters["@responsibleUnitPartyType"] = PartyType.ResponsibleUnit;
            parameters["@receiverRegPartyType"] = PartyType.ReceiverRegistration;
            // Placeholders that SetBindVariables can overwrite for location-based standard
            // searches.
            parameters["@SearchLocation"] = -1;
            parameters["@LocationDocid"] = -1;

            // The batch order is pre-select, fill of @searchList, then the final sorted read of
            // @searchList.
            cmd.CommandText = searchArguments.PreSelect + "\n" + sql + @"
         SELECT * from @searchList order by sortDate desc";

            // Storing additional parameters in SqlCommand for later execution
            foreach (var item in additionalParameters)
            {
                // Add throws if a template parameter has a name already set above, such as
                // @userDocId.
                parameters.Add(item.Key, item.Value);
            }

            AddSearchParameters(cmd, searchArguments, parameters);
        }

        private void AddSearchParameters(SqlCommand cmd, F2DossierSearchArguments searchArguments, Dictionary<string, object> parameters)
        {
            if (parameters != null)
            {
                foreach (var param in parameters)
                {
                    // Keys without a leading @ get one, so "maxResults" is bound as "@maxResults".
                    var prefix = param.Key.StartsWith("@") ? "" : "@";
                    cmd.Parameters.AddWithValue(prefix + param.Key, param.Value);
                }
            }


            // Bind variables for search expression params
            ApplyParametersToCommand(searchArguments, cmd);

            // Bind variables for access control parameters
            var userId = CurrentUserInformation.CurrentUserId;
            // Standard-search values are bound only when there is a standard search and the user
            // has an organization. An OrgId in the arguments replaces the user's own organization.
            if (searchArguments.StandardSearch != StandardSearch.NoStandardSearch && CurrentUserInfo.OrganizationId.HasValue)
                SetBindVariables(cmd, searchArguments.StandardSearch, userId, searchArguments.OrgId.HasValue ? searchArguments.OrgId.Value : CurrentUserInfo.OrganizationId.Value);
            cmd.Parameters.AddWithValue("@userId", userId);
            cmd.Parameters.AddWithValue("@standardSearch_staffId", CurrentUserInformation.CurrentUserInfo.StaffId);
            // @organizationId is added only when the user has an organization; an OrgId in the
            // arguments again takes its place.
            if (CurrentUserInfo.OrganizationId.HasValue)
                cmd.Parameters.AddWithValue("@organizationId", searchArguments.OrgId.HasValue ? searchArguments.OrgId.Value : CurrentUserInfo.OrganizationId.Value);
            if (CurrentUserInfo.AuthorityId.HasValue)
                cmd.Parameters.AddWithValue("@authorityId", CurrentUserInfo.AuthorityId.Value);
        }

        /// <summary>
        /// Catches only a FormatException from binding the search expression and throws a new
        /// FormatException. Its localized message adds the original message and a short guide to
        /// the search syntax. Other exceptions pass through unchanged.
        /// </summary>
        private void ApplyParametersToCommand(F2DossierSearchArguments searchArguments, SqlCommand cmd)
        {
            try
            {
                searchArguments.SetBindVariables(cmd, CurrentUserInfo, CurrentUserInformation.CurrentUserId);
            }
            catch (FormatException ex)
            {
                string formatExceptionMessage =
                    _("Syntax error in search field") + "\n\n" +
                    _(ex.Message) + "\n\n" +
                    _("A searchexpression can be built using:") + "\n" +
                    _("- Valid keywords: AND, OR, NOT\r\n- (Curved brackets) can be used to group expressions\r\n- 'Quotation marks' allow sentences");

                throw new FormatException(formatExceptionMessage);
            }
        }

        /// <summary>
        /// Searches for dossiers which has updates on mails
        /// </summary>
        /// <param name="nodeIds">The node ids, as retrieved in DossierListForCustomer</param>
        public int SearchForNewMails(List<long> nodeIds, F2DossierSearchArguments searchArguments, int maxResults)
        {
            var unseenCount = 0;
            DBHandler db = new DBHandler();
            SqlCommand checkcmd = db.NewCommand();

            searchArguments.NodeType = NodeTypes.MailTask;
            string where = "node.deleted is null\n and " + searchArguments.WhereExpression(checkcmd, CurrentUserInfo, CurrentUserInformation.CurrentUserId);
            var userId = CurrentUserInformation.CurrentUserId;
            ResolveMeAndMyUnit(searchArguments, false, userId);
            Dictionary<string, object>
            parameters,
            parameters2;
            // Selects only the dossier node id, using the FROM list and WHERE clause produced by
            // dossierHandler; parameters from the WHERE generation are bound below.
            checkcmd.CommandText = $"SELECT f2Dossier.NodeId {dossierHandler.GenerateFromListSql(null, typeof(F2Dossier), false, null, out parameters)}" + dossierHandler.GenerateWhereSql(null, typeof(F2Dossier), where, out parameters2);

            if (parameters2 != null)
            {
                foreach (var param in parameters2)
                {
                    // Keys without a leading @ get one, as in AddSearchParameters.
                    var prefix = param.Key.StartsWith("@") ? "" : "@";
                    checkcmd.Parameters.AddWithValue(prefix + param.Key, param.Value);
                }
            }
            ApplyParametersToCommand(searchArguments, checkcmd);
            // No NoStandardSearch check is made here; that value matches no case in
            // SetBindVariables, so nothing is added for it.
            if (CurrentUserInfo.OrganizationId.HasValue)
                SetBindVariables(checkcmd, searchArguments.StandardSearch, userId, searchArguments.OrgId.HasValue ? searchArguments.OrgId.Value : CurrentUserInfo.OrganizationId.Value);
            checkcmd.Parameters.AddWithValue("@userId", userId);
            checkcmd.Parameters.AddWithValue("@standardSearch_staffId", CurrentUserInformation.CurrentUserInfo.StaffId);
            if (CurrentUserInfo.OrganizationId.HasValue)
                checkcmd.Parameters.AddWithValue("@organizationId", CurrentUserInfo.OrganizationId.Value);
            if (CurrentUserInfo.AuthorityId.HasValue)
                checkcmd.Parameters.AddWithValue("@authorityId", CurrentUserInfo.AuthorityId.Value);

            // Each returned row whose NodeId is not in nodeIds adds one. For example, rows 5, 7
            // and 9 with nodeIds {5} give 2. List.Contains scans the list for every row.
            foreach (DataRow row in db.SqlQuery(checkcmd).Tables[0].Rows)
            {
                if (!nodeIds.Contains((long)row["NodeId"]))
                    unseenCount++;
            }
            return unseenCount;

        }

        /// <summary>
        /// Runs DataTableSearch under the access handler and maps each row onto a new F2Dossier
        /// with an empty column prefix. The stopwatch is never reset, so each debug log shows time
        /// elapsed since the start. The result is always built with status Ok.
        /// </summary>
        public F2DossierSearchResult Search(F2DossierSearchArguments searchArguments, int maxResults)
        {
            var w = new Stopwatch();
            w.Start();
            DataTable dt = null;
            HandleReadAccessToAllDossiersOnSearch(searchArguments, () =>
            {
                dt = DataTableSearch(searchArguments, maxResults);
            });

            logger.DebugFormat("milliseconds used before converting the table {0}", w.ElapsedMilliseconds);

            List<F2Dossier> list = new List<F2Dossier>();

            foreach (DataRow row in dt.Rows)
            {
                F2Dossier d = new F2Dossier();
                GenericHandler<F2Dossier>.AddValuesToObject(d, row, "");
                list.Add(d);
            }

            logger.DebugFormat("milliseconds used after converting the table {0}", w.ElapsedMilliseconds);

            F2DossierSearchResult results = new F2DossierSearchResult(list, null, F2DossierSearchResultStatusCode.Ok, false);

            logger.DebugFormat("milliseconds used after zipping the result {0}", w.ElapsedMilliseconds);

            // The performance entry is written only when info logging is enabled for that logger.
            if (performanceLogger.IsInfoEnabled)
            {
                performanceLogger.Info(CurrentUserInfo, "Search", w.ElapsedMilliseconds, searchArguments.DisplayName);
            }

            return results;
        }

        /// <summary>
        /// CSearch is used only when all of these hold: the user has a session guid, the app
        /// setting is on, CSearch is licensed and the user lacks the RigGeneral privilege. The
        /// result must also lie in 1..10001 with valid arguments. These limits match the
        /// preconditions of FindDossierNodeIdsUsingCSearch, so a call made after this check passes
        /// them.
        /// </summary>
        private bool ShouldUseCSearchForArchiveSearches(F2DossierSearchArguments searchArguments, int maxResults)
        {
            var useCSearch = CurrentUserInfo.SessionGuid.HasValue
                && (bool)SearchAppSettings.UseCSearchForArchiveAndMyArchiveSearches
                && (new PrivaVia.Cabinet.Server.Server.License.LicenseService()).LicenseInformation.CSearchLicensed
                && !CurrentUserInfo.HasUserPrivilege(PrivaVia.Product.F2.Common.RolePrivilege.PrivilegeTypeType.RigGeneral);

            return useCSearch
                && maxResults > 0
                && maxResults <= 10001
                && searchArguments.IsValidCSearchArgument();
        }

        /// <summary>
        /// The Condition checks throw an argument exception when searchText is null or empty or
        /// when maxResults is outside 1..10001.
        /// </summary>
        private List<long> FindDossierNodeIdsUsingCSearch(string searchText, int maxResults)
        {
            Condition.Requires(searchText, "searchText").IsNotEmpty();
            Condition.Requires(maxResults, "maxResults").IsLessOrEqual(10001);
            Condition.Requires(maxResults, "maxResults").IsGreaterThan(0);

            var cSearchArgs = new ExtractDossierNodeIdsArgs
            { 
                Max = maxResults
            };
            cSearchArgs.EnableSynonyms = false;
            cSearchArgs.SortOrder = BaseSearchArgs.SortOrderType.Priority;
            cSearchArgs.SearchString = searchText;
            cSearchArgs.Mode = ExtractDossierNodeIdsArgs.ExtractMode.ExtractFromTopSearcHits;
            // SessionGuid.Value needs a session guid, which ShouldUseCSearchForArchiveSearches
            // checks. ExecuteSingleThreaded waits for the async service call and returns its
            // result.
            return TaskUtils.ExecuteSingleThreaded(() => CSearchServiceClient.ExtractDossierNodeIdsAsync(CurrentUserInfo.SessionGuid.Value, cSearchArgs)).Dossiers;
        }

        /// <summary>
        /// Runs a search in two stages: CSearch returns matching dossier node ids, then a
        /// search-list SQL query loads those dossiers. With no hits it returns an empty list and
        /// runs no SQL.
        /// </summary>
        private List<F2DossierListEntry> ConductCSearch(F2DossierSearchArguments searchArguments, int maxResults, Stopwatch w)
        {
            var tempwatch = Stopwatch.StartNew();
            var nodeIds = FindDossierNodeIdsUsingCSearch(searchArguments.ToCSearchSearchString(), maxResults);
            tempwatch.Stop();
            logger.Debug($"FindDossierNodeIdsUsingCSearch return {nodeIds.Count} nodeids in {tempwatch.ElapsedMilliseconds} milliseconds");
            if (nodeIds.Count == 0)
                return new List<F2DossierListEntry>();
            // The new arguments keep only the standard search and the node ids, so the SQL step
            // loads the CSearch hits without applying the original criteria again.
            var args = F2DossierSearchArguments.ConstructEmpty(searchArguments.StandardSearch);
            args.DossierNodeIds = nodeIds;
           
            tempwatch.Restart();
            var res = ConductSearchListSqlSearch(args, maxResults, w);
            tempwatch.Stop();
            logger.Debug($"DossierListSearch returns {nodeIds.Count} F2DossierListEntry in {tempwatch.ElapsedMilliseconds} milliseconds");
            return res;
        }
    }
}
