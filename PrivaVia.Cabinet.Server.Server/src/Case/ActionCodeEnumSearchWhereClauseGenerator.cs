using PrivaVia.Cabinet.Server.Server.EnumType;
using PrivaVia.Database;
using PrivaVia.Product.F2.Common.EnumType;
using log4net;
using System.Linq;
using System.Text;

namespace PrivaVia.Cabinet.Server.Server.Case;
/// <summary>
/// Enum search clause builder that can also restrict action codes to those required by the selected
/// journal plan, including the codes beneath them.
/// </summary>
internal class ActionCodeEnumSearchWhereClauseGenerator : EnumSearchWhereClauseGenerator
{
    protected ActionCodeEnumSearchArguments ActionCodeSearchArguments { get; private set; }

    public ActionCodeEnumSearchWhereClauseGenerator(ActionCodeEnumSearchArguments searchArguments, int maxResults)
        : base(searchArguments, maxResults)
    {
        ActionCodeSearchArguments = searchArguments;
    }

    protected override IntermidiateSqlQueryParts GetParametersAndClauses()
    {
        // Base parts come first; the requirement filter is then ANDed onto them and its temp
        // tables are prepended.
        var sqlParts = base.GetParametersAndClauses();
        ActionCodeRequirementsWhere(sqlParts);
        return sqlParts;
    }
    
    /// <summary>
    /// When searching for actioncodes when having selected a number journalplan code, you can limit the search to the 
    /// actioncodes required for the JournalPlanCode.
    /// </summary>
    /// <param name="sqlParts"></param>
    private void ActionCodeRequirementsWhere(IntermidiateSqlQueryParts sqlParts)
    {
        // Both the flag and a selected plan are needed; without either the search is left
        // unrestricted.
        if (ActionCodeSearchArguments.LimitToRequirementsBySelectedJournalPlan && ActionCodeSearchArguments.SelectedJournalPlan.HasValue)
        {
            // With no requirements the IN list would be empty and match nothing, so the search
            // stays unrestricted instead.
            if (NoRequirementsForJournalPlan()) { return; }

            //Preselect for using temp table to hold the actioncodes required for this journal plan. 
            //We keep this static during the search, so we don't generate a where clause with alot of (1,2,3,4,5,6)
            //all with the hope, that we can reuse the query plans in the DBMS.
            //Gather actioncodecategories by collecting what those the (possibly inherited) actioncoderequirements has specified.

            //Generate where statement for retrieving requirement for journalplan, and query parameters to complement it
            string whereClause = new ActionCodeRequirementHandler()
                                     .GetWhereClauseForAllRequirements(
                                         ActionCodeSearchArguments.SelectedJournalPlan.Value,
                                         sqlParts.Parameters);

            // preSelect builds the temp tables; actionCodeWhereStatement is the IN clause that
            // reads from them.
            var preSelect = new StringBuilder();
            var actionCodeWhereStatement = new StringBuilder();
            
            actionCodeWhereStatement.AppendLine("EnumTypeItems.id in (");
                      
            //Use a sql server temporary table with indexing to allow for efficiency. A common temp table is better, but there is usually less than 10 rows per session
            //so it is not neccasary to change the code to support common temp table.
            preSelect.AppendLine(DBHandler.DropTempTableIfExistsSQL("#actionCodeTree"));
            // Each required category is expanded to its whole subtree, so any code beneath a
            // required category matches. The id primary key rejects duplicates, so ids are made
            // distinct first, as categories may have overlapping subtrees.
            preSelect.AppendFormat(@"
          create table #actionCodeTree (id BigInt PRIMARY KEY)
          insert into #actionCodeTree
            select distinct subtree.id
            from EnumTypeItems
            cross apply ( select id from dbo.EnumTypeItemChildren(EnumTypeItems.id, 1) ) subtree
            where EnumTypeItems.id in
            (
              select actioncodeenumtypeitemid from actioncoderequirement where {0}            
            )", whereClause).AppendLine();
            // The IN clause only names the temp table, so its text is the same for every plan.
            actionCodeWhereStatement.AppendLine("  select id from #actionCodeTree");
            
            // Parent rows are added so the client can show the path from the root down to each
            // matching code.
            if (ActionCodeSearchArguments.IncludeParentPath)
            {
                /* When resturning actioncode path, collect the parents of the requirements too! */

                actionCodeWhereStatement.AppendLine("union");
                actionCodeWhereStatement.AppendLine("  select id from #actionCodeTreeWithParents");

                preSelect.AppendLine(DBHandler.DropTempTableIfExistsSQL("#actionCodeTreeWithParents"));
                // Walks each required category up to the root; shared ancestors are made distinct
                // before the insert, as the primary key rejects repeated ids.
                preSelect.AppendFormat(@"
          create table #actionCodeTreeWithParents (id BigInt PRIMARY KEY)
          insert into #actionCodeTreeWithParents
            select distinct parentpath.enumTypeItemId
              from EnumTypeItems
             cross apply ( select enumTypeItemId from dbo.pathtoenumtypeitem(EnumTypeItems.id, 0) ) parentpath
             where EnumTypeItems.id in
             (
               select actioncodeenumtypeitemid from actioncoderequirement where {0}
             )", whereClause).AppendLine();
            
            }
            // Closes the IN list opened above.
            actionCodeWhereStatement.AppendLine(")");

            sqlParts.AndClauses.Add(actionCodeWhereStatement.ToString());
            // Appended, not assigned, so temp-table setup from the base generator is kept.
            sqlParts.PreSelect += preSelect.ToString();
        }
    }

    /// <summary>
    /// Runs the same requirement query the filter uses, so both agree on inherited and inactive
    /// requirements.
    /// </summary>
    private bool NoRequirementsForJournalPlan()
    {
        var actionCodeRequirementHandler = new ActionCodeRequirementHandler();
        var journalPlanCode = ActionCodeSearchArguments.SelectedJournalPlan.Value;
        return !actionCodeRequirementHandler.GetAllRequirementsForJournalPlanCode(journalPlanCode).Any();
    }


}
