/*
 * Builds the pieces of a SQL Server query that searches enum type items: AND-joined conditions,
 * named parameters, a pre-select batch, an extra rank column, an ORDER BY and a row cap.
 * BuildWhereClause has GetParametersAndClauses run each filter step against one shared
 * IntermidiateSqlQueryParts, then joins the clauses. When GetFromIndex is above zero, it wraps
 * them in a ROW_NUMBER window. Text search fills a table variable @mytmp with ids and summed ranks
 * in the pre-select, and both the rank column and the paging query read from that table. The
 * caller gets the result as a SqlQueryParts to run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using PrivaVia.Cabinet.Server.Server.Case;
using PrivaVia.Product.F2.Common.EnumType;
using PrivaVia.Product.F2.Common;
using PrivaVia.StringUtility;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.EnumType
{
    /// <summary>
    /// Used to generate search criteria for enums query on DB, the criteria is formatted in sql query capulatrd pardes object by
    /// <c>SqlQueryParts</c>
    /// </summary>
    public  class EnumSearchWhereClauseGenerator
    {
        /// <summary>
        /// Decides whether search text is treated as a journal plan number prefix. Null or empty
        /// text never is. Text starting with a digit is when the
        /// PrefixSearchIfJournalPlanStartsWithDigit setting is on. Otherwise only text made wholly
        /// of digits and dots counts, so "12.3" matches but "12a" or "12 3" does not.
        /// </summary>
        private bool IsSearchTextJournalPlanPrefix(string SearchText)
        {
            if (string.IsNullOrEmpty(SearchText)) return false;
            else if ((bool)EnumAppSettings.PrefixSearchIfJournalPlanStartsWithDigit && char.IsDigit(SearchText[0]))
                return true;
            else return Regex.IsMatch(SearchText, @"^[\d\.]+$", RegexOptions.Compiled);
        }
        /// <summary>
        /// Every filter step reads these arguments and assumes they are not null. The constructor
        /// does not check them; a null value only makes BuildWhereClause return null.
        /// </summary>
        public EnumSearchArguments SearchArguments { get; private set; }

        /// <summary>
        /// Row cap for a plain search; in an index search it is the width of the row window
        /// instead.
        /// </summary>
        protected int MaxResults { get; private set; }

        /// <summary>
        /// Only a GetFromIndex above zero pages. A value of 0 is not an index search, so
        /// BuildWhereClause keeps MaxResults for it.
        /// </summary>
        public bool IsIndexSearch { get { return SearchArguments.GetFromIndex.HasValue && SearchArguments.GetFromIndex.Value > 0; } }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="searchArguments">search criteria</param>
        /// <param name="maxResults"> limit for results</param>
        public EnumSearchWhereClauseGenerator(EnumSearchArguments searchArguments, int maxResults)
        {
            SearchArguments = searchArguments;
            MaxResults = maxResults;
        }

        /// <summary>generate parts
        /// </summary>
        /// <returns></returns>
        protected virtual IntermidiateSqlQueryParts GetParametersAndClauses()
        {
            // Every step adds to the same parts object. Order matters for PreSelect:
            // ContainsTextWhere assigns it and always declares @mytmp, then LimitToOrganization
            // appends to it. Running them the other way round would lose the organization temp
            // table. The rank column and the paging join both need @mytmp even when there is no
            // search text.
            var sqlParts = new IntermidiateSqlQueryParts();
            TypeIdWhere(sqlParts);
            IdWhere(sqlParts);
            ContainsTextWhere(sqlParts);
            ParentIdWhere(sqlParts);
            FirstLevelWhere(sqlParts);
            ActiveWhere(sqlParts);
            ExternalIdWhere(sqlParts);
            AbbreviationWhere(sqlParts);
            ApplicableWhere(sqlParts);
            LimitToOrganization(sqlParts);
            return sqlParts;
        }

        /// <summary>
        /// Generates and returns a object that holds information of DB querry 
        /// </summary>
        /// <returns></returns>
        public SqlQueryParts BuildWhereClause()
        {
            if (SearchArguments == null)
                return null;

            var sqlParts = GetParametersAndClauses();
            var whereClause = StringUtility.Utility.Join(" AND ", sqlParts.AndClauses);
            // Computed before paging because the ROW_NUMBER window must sort the same way as the
            // final query. An unknown SortOrderType throws here and fails the whole build.
            var orderByString = GetOrderByString();
            if (IsIndexSearch)
            {
                // The window is inclusive at both ends and starts one past GetFromIndex. With
                // GetFromIndex 20 and MaxResults 10, from is 21 and to is 30, giving ten rows.
                var to = SearchArguments.GetFromIndex.Value + MaxResults;
                // Joins @mytmp so the numbering subquery can see its rank column, which the Rank
                // sort orders use.
                var from = " enumtypeitems \r\n\t       left join @mytmp mytmp on enumtypeitems.id= mytmp.id";
                // The collected conditions move inside the numbered subquery, and the WHERE clause
                // becomes only an id membership test against the rows in the window.
                whereClause = GenerateIndexClause(
                    "EnumTypeItems.Id",
                    orderByString, from, 
                    whereClause, 
                    SearchArguments.GetFromIndex.Value + 1,
                    to,
                    sqlParts.Parameters);
            }
            // In an index search the row window does the limiting, so MaxResults is passed as -1.
            return new SqlQueryParts
            {
                WhereSql = whereClause,
                Parameters = sqlParts.Parameters,
                ExtraSelectList = sqlParts.ExtraSelectList,
                PreSelect = sqlParts.PreSelect,
                MaxResults = IsIndexSearch ? -1 : MaxResults,
                OrderBy = orderByString,
            };
        }

        
        private void TypeIdWhere(IntermidiateSqlQueryParts sqlParts)
        {
            // An empty TypeId adds no filter, the same as null.
            if (!string.IsNullOrEmpty(SearchArguments.TypeId))
            {
                sqlParts.AndClauses.Add("typeId = @typeId");
                sqlParts.Parameters["@typeId"] = SearchArguments.TypeId;
            }
        }

        private void IdWhere(IntermidiateSqlQueryParts sqlParts)
        {
            if (SearchArguments.Ids == null)
                return;

            // Zero ids add no filter. A single id is sent as a parameter. Two or more are written
            // into the SQL text as their string forms joined by commas.
            switch (SearchArguments.Ids.Length)
            {
                case 0:
                    break;
                case 1:
                    sqlParts.AndClauses.Add("Id = @Id");
                    sqlParts.Parameters["@Id"] = SearchArguments.Ids[0];
                    break;
                default:
                    sqlParts.AndClauses.Add("Id IN (" + string.Join(", ", SearchArguments.Ids) + ")");
                    break;
            }
        }

        private void ContainsTextWhere(IntermidiateSqlQueryParts sqlParts)
        {
			// Set on every search, not only text searches, so the rank column is always selected.
			// It is null for items with no row in @mytmp.
			sqlParts.ExtraSelectList = "(select [rank] from @mytmp where id = enumtypeitems.id) rank";
            var preSelect = new System.Text.StringBuilder(@"declare @mytmp table (id int primary key, [rank] int)");
			if (!string.IsNullOrEmpty(SearchArguments.ContainsText))
			{
                var sql = new List<string>();
                bool isJournalPlanPrefix = false;
                var SearchText = SearchArguments.ContainsText;
                var SearchContext = SearchArguments.ContainsTextContext;
                // Prefix mode needs all three: journal plans not switched off, the search limited
                // to the journal plan enum type, and text that looks like a plan number. It then
                // searches titles only with LIKE. When AutoInsertDotsInJournalPlanNumberSearch is
                // on, it uses ExpandedContainsText instead of the raw text.
                if (CaseHandler.UseJournalPlan != UseJournalPlanEnum.False
                    && SearchArguments.TypeId == EnumTypeConstants.JournalPlanEnumTypeId
                    && IsSearchTextJournalPlanPrefix(SearchText))
                {
                   if((bool)EnumAppSettings.AutoInsertDotsInJournalPlanNumberSearch)
                       SearchText = SearchArguments.ExpandedContainsText;
                   SearchContext = EnumSearchArguments.ContainsContextType.Title;
                    isJournalPlanPrefix = true;
                }

                // If preparing the expression throws FormatException, the text filter is dropped.
                // No clause is added, and PreSelect keeps only the @mytmp declaration, so the
                // search runs as if no text was given.
                try
                {
                    string searchExpressionWithoutWildcard = FullTextSearch.FixSearchStringForFullTextQuery(
                        SearchText, false);
                    string searchExpressionWithWildcard = FullTextSearch.FixSearchStringForFullTextQuery(
                        SearchText, true);
                    // The prefix case goes ahead even when full-text cleanup leaves nothing,
                    // because it uses LIKE rather than containstable.
                    if (!string.IsNullOrEmpty(searchExpressionWithWildcard) || isJournalPlanPrefix)
                    {
                        // Each matching source adds rows with a fixed weight: title 4, help text
                        // 2, keyword index 1. union all keeps duplicates and group by sums them.
                        // An item found by both title and help text gets rank 6, which the Rank
                        // desc orders put first.
                        preSelect.Append(@"insert into @mytmp 
                        select id, sum([rank]) [rank]
                        from
                        (");
                        sqlParts.Parameters["@searchExpressionWithWildcard"] = searchExpressionWithWildcard;
                        sqlParts.Parameters["@searchExpressionWithoutWildcard"] = searchExpressionWithoutWildcard;
                        // Only the title search uses the wildcard form of the expression; the help
                        // text and keyword index searches use the form without it.
                        if (SearchContext.HasFlag(EnumSearchArguments.ContainsContextType.Title))
                        {
                            if (isJournalPlanPrefix)
                            {
                                sql.Add(
                                    @"SELECT id, 4 rank from EnumTypeItems where title like @searchExpressionWithPercentWildcard");
                                // "12.3" becomes "12.3%", which matches every title that begins
                                // with "12.3".
                                sqlParts.Parameters["@searchExpressionWithPercentWildcard"] = SearchText + "%";
                            }
                            else
                                sql.Add(
                                @"SELECT EnumTypeItems.id, 4 rank FROM EnumTypeItems WHERE id in (select [key] from containstable(EnumTypeItems, *, @searchExpressionWithWildcard))");
                        }
                        if (SearchContext.HasFlag(EnumSearchArguments.ContainsContextType.HelpText))
                        {
                            sql.Add(
                                @"SELECT EnumTypeItems.id, 2 rank FROM EnumTypeItems WHERE id in (select [key] from containstable(EnumTypeItemDetails, *, @searchExpressionWithoutWildcard))");
                        }
                        if (SearchContext.HasFlag(EnumSearchArguments.ContainsContextType.KeywordIndexText))
                        {
                            sql.Add(
                                @"SELECT EnumTypeItems.id, 1 rank FROM EnumTypeItems WHERE id in (select keywordId from keywordIndex where id in (select [key] from containstable(KeywordIndex, *, @searchExpressionWithoutWildcard)))");

                        }

                        preSelect.AppendLine(StringUtility.Utility.Join(" union all ", sql));
                        preSelect.AppendLine(") x group by id");
                        // Keeps only the ids the text search put into @mytmp.
                        sqlParts.AndClauses.Add(
                            "EnumTypeItems.id in (select id from @mytmp)");
                    }

                }
                catch (FormatException)
                {
                }
            }
            // Assigned unconditionally, so it replaces any earlier PreSelect; steps that add to
            // PreSelect must run after this one.
            sqlParts.PreSelect = preSelect.ToString();
  

        }

        private void FirstLevelWhere(IntermidiateSqlQueryParts sqlParts)
        {
            // A null FirstLevel counts as false.
            if (SearchArguments.FirstLevel.GetValueOrDefault())
            {
                sqlParts.AndClauses.Add("parentId is null");
            }
        }

        private void ParentIdWhere(IntermidiateSqlQueryParts sqlParts)
        {
            if (SearchArguments.ParentId.HasValue)
            {
                sqlParts.AndClauses.Add("parentId = @parentId");
                sqlParts.Parameters["@parentId"] = SearchArguments.ParentId.Value;
            }
        }

        private void ActiveWhere(IntermidiateSqlQueryParts sqlParts)
        {
            // The item must be flagged active, and the current server time must lie between its
            // dates, both ends inclusive. A null date leaves that side open. Any other Active
            // value adds no filter.
            if (SearchArguments.Active == EnumSearchArguments.ActiveType.ActiveOnly)
                sqlParts.AndClauses.Add(
                    "active = 1 and (activeFromDate is null or getdate() >= activeFromDate) and (activeToDate is null or getdate() <= activeToDate)");

        }

        private void ExternalIdWhere(IntermidiateSqlQueryParts sqlParts)
        {
            if (!string.IsNullOrEmpty(SearchArguments.ExternalId))
            {
                sqlParts.AndClauses.Add("externalId = @externalId");
                sqlParts.Parameters["@externalId"] = SearchArguments.ExternalId;
            }
        }

        private void AbbreviationWhere(IntermidiateSqlQueryParts sqlParts)
        {
            if (!string.IsNullOrEmpty(SearchArguments.Abbreviation))
            {
                sqlParts.AndClauses.Add("abbreviation = @abbreviation");
                sqlParts.Parameters["@abbreviation"] = SearchArguments.Abbreviation;
            }
        }

        private void ApplicableWhere(IntermidiateSqlQueryParts sqlParts)
        {
            if (SearchArguments.Applicable == EnumSearchArguments.ApplicableType.ApplicableOnly)
                sqlParts.AndClauses.Add("applicable = 1");
        }

        private void LimitToOrganization(IntermidiateSqlQueryParts sqlParts)
        {
            // Needs both the flag and an organization id. The handler writes its own parameters
            // into the shared dictionary, and its temp table goes after the @mytmp declaration.
            if (SearchArguments.LimitToOrganization && SearchArguments.OrganizationId.HasValue)
            {
                var requirementHandler = new OrganizationEnumTypeRequirementHandler();
                sqlParts.PreSelect = sqlParts.PreSelect + "\n\r" + requirementHandler.GetTempTable();
                sqlParts.AndClauses.Add(
                    requirementHandler.GetWhereClauseForAllRequirements(
                        SearchArguments.OrganizationId.Value,
                        sqlParts.Parameters));
            }
        }

        /// <summary>
        /// Wraps whereString in a subquery over fromString that numbers rows by orderBy. It keeps
        /// ids numbered fromIndex to toIndex, inclusive. The bounds go into the shared parameters
        /// so they are sent with the rest of the query.
        /// </summary>
        private string GenerateIndexClause(string idString, string orderBy, string fromString, string whereString, int fromIndex, int toIndex, Dictionary<string, object> parameters)
        {
            string returnString = idString;
            returnString += " in ( select  tmp.[id] from \r\n\t(\r\n\tselect ";
            returnString += idString;
            returnString += ", ROW_NUMBER() OVER(order by ";
            returnString += orderBy;
            returnString += "  ) AS [rownum] FROM ";
            returnString += fromString;
            returnString += " WHERE ";
            returnString += whereString;
            returnString += " ) tmp where tmp.rownum >= @fromIndex and tmp.rownum <= @toIndex";
            returnString += " )";

            parameters["@fromIndex"] = fromIndex;
            parameters["@toIndex"] = toIndex;

            return returnString;
        }

        private string GetOrderByString()
        {
            // The Rank orders depend on the rank column that ContainsTextWhere adds to every
            // search.
            switch(SearchArguments.OrderBy)
            {
                case global::PrivaVia.Product.F2.Common.EnumType.EnumSearchArguments.SortOrderType.Priority:
                    return "Priority";
                case global::PrivaVia.Product.F2.Common.EnumType.EnumSearchArguments.SortOrderType.RankThenSortKeyThenTitle:
                    return "Rank desc, SortKey, Title";
                case global::PrivaVia.Product.F2.Common.EnumType.EnumSearchArguments.SortOrderType.RankThenTitle:
                    return "Rank desc, Title";
                default:
                    throw new NotImplementedException("Unknown value for EnumSearchArguments.SortOrderType");
            }
        }

        /// <summary>
        /// Finished pieces handed back to the caller, with the separate conditions already joined
        /// into WhereSql.
        /// </summary>
        public class SqlQueryParts
        {
            public string ExtraSelectList { get; set; }
            public string PreSelect { get; set; }
            public string WhereSql { get; set; }
            public Dictionary<string, Object> Parameters { get; set; }
            public int MaxResults { get; set; }
            public string OrderBy { get; set; }
        }

        /// <summary>
        /// Working state shared by the filter steps. AndClauses and Parameters are created once in
        /// the constructor and only added to, so each step builds on what earlier steps wrote.
        /// </summary>
        protected class IntermidiateSqlQueryParts
        {
            public string ExtraSelectList { get; set; }
            public string PreSelect { get; set; }
            public List<string> AndClauses { get; private set; }
            public Dictionary<string, Object> Parameters { get; private set; }

            public IntermidiateSqlQueryParts()
            {
                AndClauses = new List<string>();
                Parameters = new Dictionary<string, object>();
            }
        }
    }
}
