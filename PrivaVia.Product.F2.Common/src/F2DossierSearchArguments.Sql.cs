/*
 * Turns the dossier search criteria held by this partial class into T-SQL. WhereExpression starts
 * from the base class's WHERE text and appends one " and ..." term for each criterion that is
 * filled in. Statements the main query reads from, such as table variables, temp tables and XML id
 * lists, are collected in PreSelect and must run ahead of the query in the same batch. Parameter
 * values are gathered in two ways: the Bind helpers record them in _bindValues while the text is
 * written, and SetBindVariables binds fixed party types, values it reads from the criteria, and
 * finally everything in _bindValues, so WhereExpression must run before SetBindVariables on the
 * same instance. F2RequisitonWhereSql builds requisition criteria separately and binds them
 * straight onto the command, and the last members describe the search for the log and decide
 * whether the full-text service can answer it alone.
 */
using System;
using System.Linq;
using System.Text;
using PrivaVia.Database;
using System.Collections.Generic;
using PrivaVia.Utility;
using PrivaVia.Office;
using PrivaVia.F2.CSearch.Common;
using System.Xml.Serialization;
using System.Data.SqlClient;
using PrivaVia.Product.F2.Common.ApprovalProcess.Secretariat;
using PrivaVia.Product.F2.Common.SearchTemplates.Utility;
using PrivaVia.Product.F2.Common.ApprovalProcess;
using PrivaVia.Castle;
using Castle.MicroKernel.Registration;
using PrivaVia.F2.UIRules;
using PrivaVia.Product.F2.Common.ApprovalProcess.Versions;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace PrivaVia.Product.F2.Common
{
  public partial class F2DossierSearchArguments : NodeSearchArguments, ISearchArguments, PrivaVia.Product.F2.Common.SearchTemplates.Utility.ISearchTemplateArgs
  {
    #region Environnement
    /// <summary>
    /// Criteria narrow the result because each one adds its own AND term. Alternatives inside one
    /// criterion are or-ed within parentheses, such as an undefined choice plus listed values, or
    /// the dossier plus its case. The SQL text, PreSelect and the bound values all come from the
    /// latest call, so they belong together as one set.
    /// </summary>
    public override string WhereExpression(SqlCommand cmd, UserInfoBasic uinf, Nullable<int> currentUserId)
    {
      // Resets the per-call output first. AllFieldsDocumentNumber is set again only when the free
      // text parses as a number, and PreSelect is rebuilt by the += below, since concatenating to
      // a null string acts like an empty one. Clearing _bindValues keeps values from an earlier
      // call from being bound with this call's SQL.
      this.AllFieldsDocumentNumber = null;
      this.PreSelect = null; 
      _bindValues.Clear();
      
      // AclFilter collects conditions on the ApprovalProcess table. It starts as the literal "1=1"
      // so that every addition can begin with AND. After all approval criteria, comparing it with
      // "1=1" shows whether anything was added, and only then is the ApprovalProcess subquery
      // appended.
      string AclFilter;
      AclFilter = "";
      AclFilter += "1=1";
      
      // The base conditions come first, and every fragment below is appended after them as an AND
      // term.
      string where = base.WhereExpression(cmd, uinf, currentUserId);
      
      where += "\r\n" + "-- StandardSearch: " + this.StandardSearch + "\r\n" + "-- Authority: " + uinf.AuthorityId + "\r\n             ";
      // The SQL comment lines written just above end in a line break. This matters because
      // anything appended on the same line after "--" would be commented out. Each standard search
      // adds its own restriction, and a StandardSearch value not listed here adds none.
      switch (this.StandardSearch)
      {
        case StandardSearch.InboxForMe:
          where += this.InboxForMeSql();
          break;
        case StandardSearch.InboxForMyUnit:
          where += this.InboxForMyUnitSql();
          break;
        case StandardSearch.InProgressForMe:
          where += this.InProgressForMeSql();
          break;
        case StandardSearch.InProgressForMyUnit:
          where += this.InProgressForMyUnitSql();
          break;
        case StandardSearch.DeadlineTomorrowForMe:
          where += this.DeadlineTomorrowForMeSql();
          break;
        case StandardSearch.DeadlineTomorrowForMyUnit:
          where += this.DeadlineTomorrowForMyUnitSql();
          break;
        case StandardSearch.RequistionFromMyUnit:
          where += this.RequisitionFromMyUnitSql();
          break;
        case StandardSearch.RequistionToMyUnit:
          where += this.RequisitionToMyUnitSql();
          break;
        case StandardSearch.NoResposibleUnits:
          where += this.NoResponsibleUnitSql();
          break;
        case StandardSearch.NoResposibleInUnit:
          where += this.NoResponsibleInUnitSql();
          break;
        // The week variants append exactly the same condition as the plain unit and personal
        // mail-folder searches.
        case StandardSearch.F2MailFolderUnit:
          where += F2MailFolderUnitSql();
          break;
        case StandardSearch.F2MailFolderUnitWeek:
          where += F2MailFolderUnitSql();
          break;
        case StandardSearch.F2MailFolderForMe:
          where += F2MailFolderForMeSql();
          break;
        case StandardSearch.F2MailFolderForMeWeek:
          where += F2MailFolderForMeSql();
          break;
        case StandardSearch.DesktopForMe:
          where += this.DesktopForMeSql();
          break;
        case StandardSearch.ArchiveForMe:
          where += this.ArchiveForMeSql();
          break;
				case StandardSearch.DesktopForMyUnit:
					where += this.DesktopForMyUnitSql();
				break;
				case StandardSearch.ArchiveForMyUnit:
					where += this.ArchiveForMyUnitSql();
					break;
				case StandardSearch.DossiersForMyUnitToBePlaced:
					where += this.DossiersForMyUnitToBePlacedSql();
					break; 
        case StandardSearch.SendDossiersByMe:
					where += SendDossiersByMeSql();
					break;
        case StandardSearch.F2RequistionFromMyUnit:
          where += this.F2RequisitionFromMyUnitSql();
          break;
        case StandardSearch.F2RequistionToMyUnit:
          where += this.F2RequisitionToMyUnitSql();
          break;
        case StandardSearch.OutboxForMe:
          where += this.OutboxForMeSql();
          break;
        case StandardSearch.DossiersChattedByMe:
          where += this.DossiersChattedByMeSql();
          break;
      }
      // Free text over all fields is applied only when the parsed ExtendedSearchExpression leaves
      // a non-empty search string, so text that parses to nothing adds no condition.
      if (!String.IsNullOrEmpty(this.AllFields) && new PrivaVia.Database.ExtendedSearchExpression(this.AllFields).SearchString.Length > 0)
      {
        where += this.GenerateAllFieldsExpression();
      }
      if (!String.IsNullOrEmpty(this.Content) && new PrivaVia.Database.ExtendedSearchExpression(this.Content).SearchString.Length > 0)
      {
        // The content function runs once in PreSelect into a keyed table variable, and the main
        // query only reads ids from it. A table variable exists only within its batch, so
        // PreSelect and the query must be sent together. SetBindVariables binds @ContainsExpr
        // under the same non-empty test.
        this.PreSelect += @"
DECLARE  @ContentSearchTmpTable TABLE (id BigINT PRIMARY KEY)
INSERT INTO @ContentSearchTmpTable
select * from " + this.ContentFieldsSearchFunction + "( @ContainsExpr, @UserDocId)\r\n";
        where += " and F2dossier.nodeId in \r\n" +
                  "                  (\r\n" +
                  "                    select id from @ContentSearchTmpTable\r\n" +
                  "                   )";
      }
      // A trimmed title equal to the localized word for "Undefined" asks for dossiers with no
      // title, either null or empty. Any other title goes to full text. SetBindVariables skips
      // @title in the first case, which keeps the two in step.
      if (!String.IsNullOrEmpty(this.Title) && this.Title.Trim().Equals(_("Undefined")))
        where += " and (EsdhDossierBase.title is null or EsdhDossierBase.title = '')";
      else
      if (!String.IsNullOrEmpty(this.Title) && new PrivaVia.Database.ExtendedSearchExpression(this.Title).SearchString.Length > 0)
      {
        where += " and (F2dossier.nodeId in( select nodeid from @titleSearchTable))";
        // Matching node ids go into @titleSearchTable, which is declared in PreSelect, and the
        // WHERE text only reads from it. The select parts appended next must therefore complete
        // one valid INSERT ... select statement.
        PreSelect += "        \r\n" +
                     "        DECLARE @titleSearchTable TABLE (nodeid INT PRIMARY KEY)\r\n" +
                     "        insert into @titleSearchTable ";
        // TitleTypeSearch picks the sources. Dossiers searches title and OriginalTitle, Cases
        // searches the parent case's title, and DossiersAndCases appends the first select, then
        // "union", then the second select, in that order.
        if (this.TitleTypeSearch == TitleTypesSearch.Dossiers || this.TitleTypeSearch == TitleTypesSearch.DossiersAndCases)
        {
          this.PreSelect += " select x0.[key] from containstable([EsdhDossierBase], (title, OriginalTitle) , @title) x0\r\n" +
                            "                        ";
        }
        if (this.TitleTypeSearch == TitleTypesSearch.DossiersAndCases)
          this.PreSelect += " union " +
                          " \n";
        // Case titles reach dossiers through the node tree. Full text runs on esdhcasebase, and
        // the result is the non-deleted dossier nodes whose parent has a matching key and nodetype
        // 13.
        if (this.TitleTypeSearch == TitleTypesSearch.DossiersAndCases || this.TitleTypeSearch == TitleTypesSearch.Cases)
          this.PreSelect += "select dossiernode.id \r\n " +
                              "                           from node dossiernode \r\n " +
                              "                           join node casenode on casenode.id= dossiernode.parentid and casenode.nodetype=13 and dossiernode.deleted is null\r\n" +
                              "                           where dossiernode.parentid in( select x0.[key] from containstable([esdhcasebase], title, @title) x0)\r\n" +
                              "                        ";
        // CurrentDossiers searches only the title column and leaves OriginalTitle out.
        if (this.TitleTypeSearch == TitleTypesSearch.CurrentDossiers)
          this.PreSelect += " select x0.[key] from containstable([EsdhDossierBase], (title) , @title) x0";
      }

      where = this.AppendDeadlineSQL(where);
      // This expression gives the dossier's closing date. It is ClosedDate when that is set;
      // otherwise it is the lastupdated of the dossier's active EsdhDossierBase row if that row's
      // Status is Closed. An open dossier with no ClosedDate gives null. The status is inlined as
      // an integer and needs no parameter.
      string closedDatePropertyName = "ISNULL(ClosedDate,(select lastupdated from EsdhDossierBase where EsdhDossierBase.nodeId=F2Dossier.nodeId and Activeversion=1 AND Status=" + (int)DossierStatusTypes.Closed + "))";
      // This correlated subquery gives the closedDate of the current F2Dossier row's parent node
      // of nodetype 13. It is null when the parent has another type or the dossier node is
      // deleted.
      string caseClosedDatePropertyName =
  @"(select EsdhCaseBase.closedDate
  from node dossiernode
  join node casenode on dossiernode.id=F2Dossier.nodeid and casenode.id = dossiernode.parentid and casenode.nodetype = 13 and dossiernode.deleted is null
  join esdhcasebase on esdhcasebase.nodeid = casenode.id)";

      // A from or to bound given as the named "undefined" date turns the range into a search for
      // dossiers with no letter date at all: no DossierDate, no received date and no sent date.
      // The other bound is then ignored.
      if ((this.LetterDateFrom != null && this.LetterDateFrom.NamedDate is UndefinedDate) ||
          (this.LetterDateTo != null && this.LetterDateTo.NamedDate is UndefinedDate))
      {
        where += " and EsdhDossierBase.mailreceiveddate is null and EsdhDossierBase.mailsenddate is null and f2Dossier.DossierDate is null";
      }
      else
      {
        Nullable<DateTime> letterDateFrom = null;
        Nullable<DateTime> letterDateTo = null;
        if (this.LetterDateFrom != null)
          letterDateFrom = this.LetterDateFrom.DisplayValue;
        if (this.LetterDateTo != null)
          letterDateTo = this.LetterDateTo.DisplayValue;
        // The letter date is the first non-null of DossierDate, MailReceivedDate and MailSendDate.
        // For example, a dossier with no DossierDate that was received and later sent is compared
        // by its received date. The names @letterDateFrom and @letterDateTo are bound by
        // SetBindVariables from the same DisplayValues, and an empty result adds nothing.
        string letterDateCond = PrivaVia.Database.Utility.CreateDateRangeCheck("letterDateFrom", letterDateFrom, "letterDateTo", letterDateTo, "isnull(f2Dossier.DossierDate, isnull(EsdhDossierBase.mailreceiveddate, EsdhDossierBase.mailsenddate) )");
        if (letterDateCond.Length > 0)
          where += " and " + letterDateCond;
      }

      // Filters by status on the dossier, on its parent case, or on either through a union.
      // @status is bound by SetBindVariables as the integer of Status.
      if (this.Status != StatusTypesSearch.DontCare)
      {
        var sb = new StringBuilder();
        sb.AppendLine(" and F2Dossier.nodeid in (");
        // Each chosen part adds one select to the IN list opened above, and the closing
        // parenthesis is appended after them.
        if (this.StatusTypeSearch == BaseDocumentTypesSearch.Dossiers || this.StatusTypeSearch == BaseDocumentTypesSearch.DossiersAndCases)
          {
            sb.AppendLine("select nodeid from f2dossier where status = @status");
          }
          if (this.StatusTypeSearch == BaseDocumentTypesSearch.DossiersAndCases)
            sb.AppendLine("union"); 
          if (this.StatusTypeSearch == BaseDocumentTypesSearch.Cases || this.StatusTypeSearch == BaseDocumentTypesSearch.DossiersAndCases)
          {
            // Dossiers are taken whose parent node of nodetype 13 has the status in esdhcasebase,
            // leaving out deleted dossier nodes.
            sb.AppendLine(@"select dossiernode.id
                            from node dossiernode
                            join node casenode on casenode.id = dossiernode.parentid and casenode.nodetype = 13 and dossiernode.deleted is null
                            join esdhcasebase on esdhcasebase.nodeid = casenode.id
                          where esdhcasebase.status = @status");
          }
        sb.AppendLine(")");
        where += sb.ToString();
      }
      // ClosedDateTypeSearch picks which closing date is tested. Dossiers uses
      // closedDatePropertyName, Cases uses the parent case's closedDate, and any other value tests
      // both.
      if (this.ClosedDateTypeSearch == BaseDocumentTypesSearch.Dossiers)
      {
        // As with letter dates, an "undefined" named bound means "not closed", so the chosen
        // closing-date expression must be null.
        if ((this.ClosedDateFrom != null && this.ClosedDateFrom.NamedDate is UndefinedDate) || (this.ClosedDateTo != null && this.ClosedDateTo.NamedDate is  UndefinedDate))
        {
          where += " and " + closedDatePropertyName + " is null";
        }
        else
        { Nullable<DateTime> closedDateFrom = null;
          Nullable<DateTime> closedDateTo = null;
          if (this.ClosedDateFrom != null)
            closedDateFrom = this.ClosedDateFrom.DisplayValue;
          if (this.ClosedDateTo != null)
            closedDateTo = this.ClosedDateTo.DisplayValue;
          string closedDateCond = PrivaVia.Database.Utility.CreateDateRangeCheck("closedDateFrom", closedDateFrom, "closedDateTo", closedDateTo, closedDatePropertyName);
          if (closedDateCond.Length > 0)
            where += " and " + closedDateCond;
        }
      }
      else if(this.ClosedDateTypeSearch == BaseDocumentTypesSearch.Cases)
      {
        if ((this.ClosedDateFrom != null && this.ClosedDateFrom.NamedDate is UndefinedDate) || (this.ClosedDateTo != null && this.ClosedDateTo.NamedDate is UndefinedDate))
        {
          where += " and " + caseClosedDatePropertyName + " is null";
        }
        else
        {
          Nullable<DateTime> closedDateFrom = null;
          Nullable<DateTime> closedDateTo = null;
          if (this.ClosedDateFrom != null)
            closedDateFrom = this.ClosedDateFrom.DisplayValue;
          if (this.ClosedDateTo != null)
            closedDateTo = this.ClosedDateTo.DisplayValue;
          string closedDateCond = PrivaVia.Database.Utility.CreateDateRangeCheck("closedDateFrom", closedDateFrom, "closedDateTo", closedDateTo, caseClosedDatePropertyName);
          if (closedDateCond.Length > 0)
            where += " and " + closedDateCond;
        }
      }
      else
      {
        // Both expressions must be null here, so the dossier and its parent case are both open.
        if ((this.ClosedDateFrom != null && this.ClosedDateFrom.NamedDate is UndefinedDate) || (this.ClosedDateTo != null && this.ClosedDateTo.NamedDate is UndefinedDate))
        {
          where += " and " + closedDatePropertyName + " is null and "+caseClosedDatePropertyName+" is null";
        }
        else
        {
          string closedDateCond1 = "";
          Nullable<DateTime> closedDateFrom = null; 
          Nullable<DateTime> closedDateTo = null;
          if (this.ClosedDateFrom != null)
            closedDateFrom = this.ClosedDateFrom.DisplayValue;
          if (this.ClosedDateTo != null)
            closedDateTo = this.ClosedDateTo.DisplayValue;
          // Both ranges use the same @closedDateFrom and @closedDateTo names and values and differ
          // only in the expression tested. A dossier therefore matches when either it or its case
          // closed within the range.
          closedDateCond1 = PrivaVia.Database.Utility.CreateDateRangeCheck("closedDateFrom", closedDateFrom, "closedDateTo", closedDateTo, closedDatePropertyName);
          string closedDateCond2 = "";
          closedDateTo = null;
          closedDateFrom = null;
          if (this.ClosedDateFrom != null)
            closedDateFrom = this.ClosedDateFrom.DisplayValue;
          if (this.ClosedDateTo != null)
            closedDateTo = this.ClosedDateTo.DisplayValue;
          closedDateCond2 = PrivaVia.Database.Utility.CreateDateRangeCheck("closedDateFrom", closedDateFrom, "closedDateTo", closedDateTo, caseClosedDatePropertyName);
          string closedDateCond;
          // When one of the two conditions is empty, the other is used alone so that no dangling
          // "or" is written. For example, with a from bound set and both conditions non-empty, the
          // result is "(dossier range or case range)".
          if (closedDateCond2 == null || closedDateCond2.Length == 0)
            closedDateCond = closedDateCond1;
          else if (closedDateCond1 == null || closedDateCond1.Length == 0)
            closedDateCond = closedDateCond2;
          else
          {
            closedDateCond = "(" + closedDateCond1 + " or " + closedDateCond2 + ")";
          }
          if (closedDateCond.Length > 0)
            where += " and " + closedDateCond;
        }
      }
      
      // DocumentAccessType is compared by value with the ids of two special items. The Undefined
      // item means "no access type set", and the Empty item means "no filter". Any other id is
      // matched through @DocumentAccess.
      if (object.Equals(this.DocumentAccessType, EnumTypeItem.Undefined.Id))
      {
        switch (this.DocumentAccessSearchType)
        {
          case BaseDocumentTypesSearch.Dossiers:
            where += " and F2Dossier.DocumentAccessType is null";
            break;
          // For cases, the dossier's parent must be an F2Case row with a null access type.
          case BaseDocumentTypesSearch.Cases:
            where += " and node.ParentId IN (SELECT NodeId FROM F2Case WHERE DocumentAccessType is null)";
            break;
          // Either side qualifies here: the dossier itself has no access type, or it is a node of
          // type 14 under an F2Case that has none.
          case BaseDocumentTypesSearch.DossiersAndCases:
            where += @" and F2Dossier.nodeId in 
                      (select F2Dossier.nodeId from F2Dossier where F2Dossier.DocumentAccessType is null
                      union
                      select Node.id from Node where Node.nodetype = 14 and node.parentid in (select F2Case.nodeId from F2Case where DocumentAccessType is null))";
            break;
        }
      }
      else if(!object.Equals(this.DocumentAccessType,EnumTypeItem.Empty.Id))
      {
        switch (this.DocumentAccessSearchType)
        {
          case BaseDocumentTypesSearch.Dossiers:
            where += " and F2Dossier.DocumentAccessType = @DocumentAccess";
            break;
          case BaseDocumentTypesSearch.Cases:
            where += " and node.ParentId IN (SELECT NodeId FROM F2Case WHERE DocumentAccessType = @DocumentAccess)";
            break;
          case BaseDocumentTypesSearch.DossiersAndCases:
            where += @" and F2Dossier.nodeId in 
                      (select F2Dossier.nodeId from F2Dossier where F2Dossier.DocumentAccessType = @DocumentAccess
                      union
                      select Node.id from Node where Node.nodetype = 14 and node.parentid in (select F2Case.nodeId from F2Case where DocumentAccessType = @DocumentAccess))";
            break;
        }
      }

      // Sent tests MailSendDate for set or unset, and DontCare adds nothing.
      if (this.Sent == YesNoDontCareType.Yes)
        where += " and EsdhDossierBase.mailSendDate is not null";
      if (this.Sent == YesNoDontCareType.No)
        where += " and EsdhDossierBase.mailSendDate is null";


      // ApprovalProcessResponsible, when it has entries, replaces Responsibles completely.
      // SetBindVariables chooses the list the same way, and the @Responsibles{i} names written
      // below rely on both choosing alike.
      var responsibles = this.ApprovalProcessResponsible != null && this.ApprovalProcessResponsible.Count > 0 ? this.ApprovalProcessResponsible : this.Responsibles;

      // The parentheses opened inside this block hold the or-ed alternatives and are closed only
      // after them.
      if ((this.ApprovalProcessResponsible != null && this.ApprovalProcessResponsible.Count > 0) || (this.Responsibles != null && this.Responsibles.Count > 0)) // Tom lista = inget sök filter. Dokument ska me andra ord ha minst en ansvarig för att visas.
      {
        // Searching by approval-process responsibles forces the dossier-only form and adds " And
        // 1=1" to AclFilter. That makes AclFilter differ from "1=1", so the ApprovalProcess
        // subquery is appended later and only dossiers that have some approval process remain.
        // ResponsibleTypeSearch is changed on the instance itself and stays Dossiers after the
        // call.
        if(this.ApprovalProcessResponsible != null && this.ApprovalProcessResponsible.Count > 0)
        {
          AclFilter += " And 1=1";
          ResponsibleTypeSearch = BaseDocumentTypesSearch.Dossiers;  
        }

        where += " and (";

      // An undefined entry, meaning the "no responsible" choice, matches dossiers, cases or either
      // that have no active responsible-unit party. It is or-ed with the defined entries.
      if (responsibles.Any(u => u.IsUndefined))
      {
        switch (this.ResponsibleTypeSearch)
        {
          case BaseDocumentTypesSearch.Dossiers:
            where += " F2Dossier.nodeId not in (select distinct nodeId" +
                     " from nodeparty where nodeParty.active = 1"+
                     " and  PartyType = @responsibleUnitPartyType)";
            break;
          case BaseDocumentTypesSearch.Cases:
            where += " node.parentId not in (select distinct nodeId" +
                     " from nodeparty where nodeParty.active = 1" +
                     " and  PartyType = @responsibleUnitPartyType)";
            break;
          // For DossiersAndCases, both tests are written and joined by "or" inside the parentheses
          // opened above.
          case BaseDocumentTypesSearch.DossiersAndCases:
            where += " f2Dossier.nodeId not in (select distinct nodeId" +
                     " from nodeparty where nodeParty.active = 1" +
                     " and  PartyType = @responsibleUnitPartyType)";
            where += " or node.parentId not in (select distinct nodeId" +
                     " from nodeparty where nodeParty.active = 1" +
                     " and  PartyType = @responsibleUnitPartyType)";
            break;
        }
        
        // The " or " is written only when defined entries follow, so a search for "no responsible"
        // alone leaves a single alternative in the parentheses.
        if (responsibles.Any(u => !u.IsUndefined))
          where += " or ";
      }
          if (responsibles.Any(u => !u.IsUndefined))
          {
            // The parameter list keeps each entry's index in the original list and skips undefined
            // entries. For example, entries defined, undefined, defined give "(@Responsibles0,
            // @Responsibles2, ". The trailing comma and space are then removed and ")" is added,
            // and SetBindVariables binds exactly these indices.
            string responsibleList = "(";
            for (int i = 0; i < responsibles.Count; i++)
            {
              if (!responsibles[i].IsUndefined)
              {
                responsibleList += String.Format("@Responsibles{0}, ", i);
              }
            }
            // At least one defined entry exists, as checked just above, so the string ends in ", "
            // and removing two characters drops exactly that.
            responsibleList = responsibleList.Remove(responsibleList.Length - 2);
            responsibleList += ")";



            // Matching dossiers go into a temp table created in PreSelect. The table is dropped
            // first if it exists, because CREATE TABLE fails when the session still holds a table
            // of that name.
            if (ResponsibleTypeSearch == BaseDocumentTypesSearch.Dossiers || ResponsibleTypeSearch == BaseDocumentTypesSearch.DossiersAndCases)
            {
              this.PreSelect += PrivaVia.Database.DBHandler.DropTempTableIfExistsSQL(@"#dossierResponsiblesTempTable");
              this.PreSelect += String.Format(@"CREATE TABLE #dossierResponsiblesTempTable (id BigINT PRIMARY KEY)");
              // A listed party counts as responsible for a dossier when it is the active case
              // worker. It also counts when it is the active responsible unit and the dossier has
              // no active case worker at all. Only dossiers with an active F2Dossier row are
              // taken. For example, a dossier with unit U and case worker P matches a search for P
              // but not one for U.
              string whereClauseDossier = @"select distinct nodeId from nodeparty where nodeparty.docId in " + responsibleList + @"
                                                                and nodeParty.active = 1
                                                                and exists (select 1 from F2Dossier where nodeid=NodeParty.NodeId and Active=1)
                                                                and (PartyType = @caseWorkerPartyType OR
                                                                     (PartyType = @responsibleUnitPartyType 
                                                                       and not exists 
                                                                      (select 1 from nodeParty cw 
                                                                         where cw.nodeid=nodeParty.nodeid 
                                                                           and PartyType = @caseWorkerPartyType
                                                                           and cw.active = 1 
                                                                  )))";
              this.PreSelect += String.Format(@"INSERT INTO {0} {1}", "#dossierResponsiblesTempTable", whereClauseDossier);
            }

            if (this.ResponsibleTypeSearch == BaseDocumentTypesSearch.Cases || this.ResponsibleTypeSearch == BaseDocumentTypesSearch.DossiersAndCases)
            {
              this.PreSelect += PrivaVia.Database.DBHandler.DropTempTableIfExistsSQL(@"#caseResponsiblesTempTable");
              this.PreSelect += String.Format(@"CREATE TABLE #caseResponsiblesTempTable (id BigINT PRIMARY KEY)");
              // The same rule is applied to F2Case nodes, so these ids are case ids and are
              // matched later through node.parentId.
              string whereClauseCaseResponsibles = @"select distinct nodeId from nodeparty where nodeparty.docId in " + responsibleList + @"
                                                                and nodeParty.active = 1
                                                                and exists (select 1 from F2Case where nodeid=NodeParty.NodeId)
                                                                and (PartyType = @caseWorkerPartyType OR
                                                                     (PartyType = @responsibleUnitPartyType 
                                                                       and not exists 
                                                                      (select 1 from nodeParty cw 
                                                                         where cw.nodeid=nodeParty.nodeid 
                                                                           and PartyType = @caseWorkerPartyType
                                                                           and cw.active = 1 
                                                                  )))";
              this.PreSelect += String.Format(@"INSERT INTO {0} {1}", "#caseResponsiblesTempTable", whereClauseCaseResponsibles);


            }

            // For DossiersAndCases, the dossier ids are unioned with the nodes of type 14 whose
            // parent is in the case table, so the comparison stays on F2Dossier.nodeId.
            switch (this.ResponsibleTypeSearch)
            {
              case BaseDocumentTypesSearch.Dossiers:
                where += " f2Dossier.nodeId in (select id from #dossierResponsiblesTempTable)";
                break;
              case BaseDocumentTypesSearch.Cases:
                where += " node.parentId  in (select id from #caseResponsiblesTempTable)";
                break;
              case BaseDocumentTypesSearch.DossiersAndCases:
                where += @" F2Dossier.nodeId in (select id from #dossierResponsiblesTempTable";
                where += @"                      union
                                             select node.id from node where nodetype=14 and parentid in ( select id from #caseResponsiblesTempTable))";
                break;
            }
          }

          where += ")";

      }
      // ResponsibleSeen asks whether an active case-worker party on this node has dossierRead = 1.
      // On a node without a case worker, Yes never matches and No always does.
      if (this.ResponsibleSeen == YesNoDontCareType.Yes)
        where += " and exists (select 1 from nodeparty where NodeParty.dossierRead = 1 \r\n" +
                 "                                                        and nodeid=node.id\r\n" +
                    "                                                        and active=1 \r\n" +
                 "                                                        and partyType = @caseWorkerPartyType)";
      else if (this.ResponsibleSeen == YesNoDontCareType.No)
        where += " and NOT exists (select 1 from nodeparty where NodeParty.dossierRead = 1 \r\n" +
                 "                                                        and nodeid=node.id \r\n" +
                 "                                                        and active=1 \r\n" +
                 "                                                        and partyType = @caseWorkerPartyType)";

      // The quality stamp belongs to the parent case, so the test joins F2Case and QualityStamp on
      // the dossier's parentid.
      if (this.QualityStamped == YesNoDontCareType.Yes)
        where += " and exists (select 1 from F2Case join QualityStamp on F2Case.nodeId=QualityStamp.CaseNodeId and F2Case.nodeId=node.parentid)";
      else if (this.QualityStamped == YesNoDontCareType.No)
        where += " and NOT exists (select 1 from F2Case join QualityStamp on F2Case.nodeId=QualityStamp.CaseNodeId and F2Case.nodeId=node.parentid)";

      // Responsible units are bound as @ResponsibleUnits0, @ResponsibleUnits1 and so on through
      // GetUnitsParamList. Unlike the responsibles search above, any active responsible-unit party
      // counts here, whether or not a case worker is set.
      if (this.ResponsibleUnits.Count > 0)
      {
        string responsibleUnitList = this.GetUnitsParamList(this.ResponsibleUnits, ResponsibleUnitsParamName);
        string responsibleUnitQuery = @"select NodeId
                                           from NodeParty 
                                          where Active=1 
                                            and PartyType = @responsibleUnitPartyType
                                            and DocId IN (" + responsibleUnitList + ")";
        switch (this.ResponsibleUnitsSearchType)
        {
          case BaseDocumentTypesSearch.Dossiers:
            where += " and F2Dossier.NodeId in (" + responsibleUnitQuery + ")";
            break;
          case BaseDocumentTypesSearch.Cases:
            where += " and Node.ParentId in (" + responsibleUnitQuery + ")";
            break;
          // Either the dossier itself has the unit, or it is a node of type 14 whose parent has
          // it.
          case BaseDocumentTypesSearch.DossiersAndCases:
            where += @" and F2Dossier.NodeId in
                       (
                         " + responsibleUnitQuery + @"
                         union
                         select Node.Id from Node where Nodetype=14 and ParentId in (" + responsibleUnitQuery + @")
                        )";
            break;
        }




      }
      // DocumentType and AccessType follow one pattern. Undefined asks for a null column, DontCare
      // adds nothing, and any other value compares with a parameter bound from the enum's integer.
      if (this.DocumentType == DocumentTypesSearch.Undefined)
        where += " and DocumentType is null";
      else if (this.DocumentType != DocumentTypesSearch.DontCare)
        where += " and DocumentType = @documentType";

      // Read state comes from the current user's F2DossierUnread rows, found through
      // @dossierUnreadDocId. A dossier with no row for the user matches neither Yes nor No.
      if (this.Read == YesNoDontCareType.Yes)
        where += " and exists (select 1 from F2DossierUnread where dossierId = node.id and docId=@dossierUnreadDocId and unread = 0)";
      else if (this.Read == YesNoDontCareType.No)
        where += " and exists (select 1 from F2DossierUnread where dossierId = node.id and docId=@dossierUnreadDocId and unread = 1)";


      if (this.AccessType == AccessTypesSearch.Undefined)
        where += " and AccessType is null";
      else if (this.AccessType != AccessTypesSearch.DontCare)
        where += " and AccessType = @accessType";

      // Sender criteria are or-ed inside one pair of parentheses: units or persons from From, and
      // raw addresses from FromEmails. A dossier therefore matches any one of them.
      if (this.From.Count > 0 || this.FromEmails.Count > 0)
      {
        where += " and (";
        if (this.From.Count > 0)
        {
          //If the user typed a "-" we want to search for dossiers without unit as From.
          if (From.Any(u => u.IsUndefined))
          {
            where += " (F2Dossier.nodeId not in (select distinct nodeId" +
                     " from nodeparty where nodeParty.active = 1" +
                     " and  PartyType = @senderPartyType))";
            // " or " is written only when more sender alternatives follow, so the parentheses
            // never end in a bare "or".
            if (From.Any(u => !u.IsUndefined) || this.FromEmails.Count > 0)
              where += " or ";
          }
          if (From.Any(u => !u.IsUndefined))
          {
            // From is replaced on the instance by its defined entries, so the @From{i} indices
            // written here follow the filtered list. SetBindVariables loops over From afterwards
            // and binds the same indices, which is why it has to run after this method.
            this.From = this.From.Where(u => !u.IsUndefined).ToList();//These are not used from now on.
            // For example, two entries give "(@From0, @From1 )"; the last entry gets no comma.
            string fromList = "(";
            for (int i = 0; i < this.From.Count; i++)
            {
              if (i == this.From.Count - 1)
                fromList += String.Format("@From{0} ", i);
              else
                fromList += String.Format("@From{0}, ", i);
            }
            fromList += ")";
            this.PreSelect += String.Format(@"DECLARE @fromTempTable TABLE (id BigINT PRIMARY KEY)");
            // A sender matches directly by docId. It also matches through membershipid when the
            // party was registered as a membership of one of the listed units, so choosing a unit
            // also finds mail sent by its members. Both sender party types count.
            string whereClause = @"
                        select nodeParty.nodeId from nodeParty 
                          where (partyType=@senderPartyType or partyType=@specificSenderType)
                            and nodeParty.active = 1
                            and docId in " + fromList + @"
                         union 
                         select nodeParty.nodeId from nodeParty 
                          where (partyType=@senderPartyType or partyType=@specificSenderType)
                            and nodeParty.active = 1 and
                          nodeParty.membershipid in " + EmployeesInOrgList(fromList);
            // @fromTempTable is a table variable declared in PreSelect, so, like the title table,
            // it needs PreSelect to run in the same batch.
            this.PreSelect += String.Format(@"INSERT INTO @{0} {1}", "fromTempTable", whereClause);
            where += " (F2Dossier.nodeId in (select id from @fromTempTable))";
            if (this.FromEmails.Count > 0)
              where += " or ";
          }
        }
        // E-mail senders match nodeParty.eMail against @FromEmails{i}, with one parameter per
        // address.
        if (this.FromEmails.Count > 0)
        {
          string fromList = "(";
          for (int i = 0; i < this.FromEmails.Count; i++)
          {
            if (i == this.FromEmails.Count - 1)
              fromList += String.Format("@FromEmails{0} ", i);
            else
              fromList += String.Format("@FromEmails{0}, ", i);
          }
          fromList += ")";
          where += @" (F2Dossier.nodeid in (
                        select nodeParty.nodeId from nodeParty 
                          where (partyType=@senderPartyType or partyType=@specificSenderType)
                            and nodeParty.active = 1
                            and eMail in " + fromList + "))";
        }
        where += ")";
      }
      // Receivers follow the sender pattern, with three party types: receiver, specific receiver
      // and copy-to. Every entry of To gets its own @To{i} parameter, which SetBindVariables binds
      // from the same list.
      if (this.To.Count > 0 || this.ToEmails.Count > 0)
      {
        where += " and (";
        
        if (this.To.Count > 0)
        {
          string toList = "(";
          for (int i = 0; i < this.To.Count; i++)
          {
            if (i == this.To.Count - 1)
              toList += String.Format("@To{0} ", i);
            else
              toList += String.Format("@To{0}, ", i);
          }
          toList += ")";
          // @toTempTable is the receiver counterpart of @fromTempTable, declared in PreSelect and
          // read by the WHERE text.
          this.PreSelect += String.Format(@"DECLARE @toTempTable TABLE (id BigINT PRIMARY KEY)");
          string whereClause = @"
                        select nodeParty.nodeId from nodeParty 
                          where (   partyType=@receiverPartyType 
                                 or partyType=@specificReceiverType
                                 or partyType=@ccReceiverPartyType)
                            and nodeParty.active = 1
                            and docId in " + toList + @"
                         union 
                         select nodeParty.nodeId from nodeParty 
                          where (   partyType=@receiverPartyType
                                 or partyType=@specificReceiverType
                                 or partyType=@ccReceiverPartyType)
                            and nodeParty.active = 1 and
                          nodeParty.membershipid in " + EmployeesInOrgList(toList);
          this.PreSelect += String.Format(@"INSERT INTO @{0} {1}", "toTempTable", whereClause);
          where += " (f2Dossier.nodeId in (select id from @toTempTable))";
          if (this.ToEmails.Count > 0)
            where += " or ";
        }
        if (this.ToEmails.Count > 0)
        {
          string toList = "(";
          for (int i = 0; i < this.ToEmails.Count; i++)
          {
            if (i == this.ToEmails.Count - 1)
              toList += String.Format("@ToEmails{0} ", i);
            else
              toList += String.Format("@ToEmails{0}, ", i);
          }
          toList += ")";
          where += @" (F2Dossier.nodeid in (
                        select nodeParty.nodeId from nodeParty 
                          where (partyType=@receiverPartyType or partyType=@specificReceiverType or partyType=@ccReceiverPartyType)
                            and nodeParty.active = 1
                            and eMail in " + toList + "))";
        }
        where += ")";
      }
      // CaseNumber may be the localized "Undefined", meaning a parent not of type 13, or
      // "Defined", meaning a parent of type 13. Any other value is a case number matched through
      // @F2CaseNumber, which SetBindVariables binds trimmed.
      if (!string.IsNullOrEmpty(this.CaseNumber))
      {
        if (CaseNumber.Trim().Equals(_("Undefined")))
          where += " and parentNode.nodeType <> 13"; //Documented can either not have aparent, or the parent is a dossier and not a case
        else if (CaseNumber.Trim().Equals(_("Defined")))
          where += " and parentNode.nodeType = 13";
        else
          where += " and node.parentid in (select nodeid from F2Case WHERE F2CaseNumber = @F2CaseNumber)";
      }
      if (this.DocumentNumber.HasValue)
        where += " and DocumentNumber = @documentNumber";
      // DossierNumber can mark itself Undefined, which asks for dossiers with no number. Otherwise
      // its Id is bound as @F2DossierNumber.
      if (this.DossierNumber != null && this.DossierNumber.Undefined)
        where += " and F2DossierNumber is null";
      else if (this.DossierNumber != null)
        where += " and F2DossierNumber = @F2DossierNumber";
      // @archived is bound as true only for Yes, so No searches for Archived = false.
      if (this.Archived != YesNoDontCareType.DontCare)
        where += " and f2dossier.Archived = @archived";

      // For receiver registration, an undefined receiver asks for nodes with no active
      // receiver-registration party. A defined receiver matches directly by docId or through a
      // membership of the unit in @receiverDocId. AddReceiverSeenCriteria narrows each branch of
      // that union on its own dossierRead, so it is applied before the union and again before the
      // closing parenthesis.
      if (this.Receiver != null && this.Receiver.IsUndefined)
        where += " and (not exists\r\n" +
          "                        (select 1 from nodeParty \r\n" +
          "                          where partyType=@receiverRegistrationPartyType and nodeId=node.id\r\n" +
                   "                            and nodeParty.active = 1\r\n" +
          "                         )\r\n" +
          "                       )";
      else if (this.Receiver != null)
      {
        where += @" and F2Dossier.nodeId in 
                        (select nodeParty.nodeId from nodeParty 
                          where partyType=@receiverRegistrationPartyType
                            and nodeParty.active = 1
                            and docId=@receiverDocId
                ";
        where = this.AddReceiverSeenCriteria(where);
        where += @"union
                select nodeParty.nodeId from nodeParty 
                    where partyType=@receiverRegistrationPartyType
                            and nodeParty.active = 1
                            and nodeparty.membershipId in " + EmployeesInOrg("@receiverDocId");
        where = this.AddReceiverSeenCriteria(where);
        where += ")";
      }
      else
      {

        // When no receiver is chosen, ReceiverSeen looks at all active receiver-registration
        // parties of the node. All means at least one and none unread; Some means at least one has
        // read; NotAll means at least one has not read; NoBody means at least one and none has
        // read. A node with no such party matches none of these, and Yes and No apply only
        // together with a receiver.
        if (this.ReceiverSeen == YesNoAllSomeType.All)
          where += " and exists(select 1 from nodeParty \r\n" +
                   "                                where partyType=@receiverRegistrationPartyType and nodeId=node.id\r\n" +
                   "                                  and nodeParty.active = 1) \r\n" +
                   "                    and not exists(select 1 from nodeParty \r\n" +
                   "                                    where partyType=@receiverRegistrationPartyType and (dossierRead=0 or dossierRead is null) and nodeId=node.id\r\n" +
                   "                                      and nodeParty.active = 1)";
        else if (this.ReceiverSeen == YesNoAllSomeType.Some)
          where += " and exists(select 1 from nodeParty \r\n" +
                   "                                where partyType=@receiverRegistrationPartyType and dossierRead=1 and nodeId=node.id\r\n" +
                   "                                  and nodeParty.active = 1)";
        else if (this.ReceiverSeen == YesNoAllSomeType.NotAll)
          where += " and exists(select 1 from nodeParty \r\n" +
                   "                                where partyType=@receiverRegistrationPartyType and (dossierRead is null or dossierRead=0) and nodeId=node.Id\r\n" +
                   "                                  and nodeParty.active = 1)";
        else if (this.ReceiverSeen == YesNoAllSomeType.NoBody)
          where += " and exists(select 1 from nodeParty \r\n" +
                   "                                where partyType=@receiverRegistrationPartyType and nodeId=node.Id\r\n" +
                   "                                  and nodeParty.active = 1)\r\n" +
                   "                    and not exists(select 1 from nodeParty \r\n" +
                   "                                    where partyType=@receiverRegistrationPartyType and dossierRead=1 and nodeId=node.Id\r\n" +
                   "                                      and nodeParty.active = 1)";
      }

      // An endorsement search with no usable text only asks for any Endorsement row. With text, it
      // runs full text over all Endorsement columns through @endorsementText.
      if (this.HasEndorsement)
      {
        if (string.IsNullOrEmpty(this.EndorsementText) || new PrivaVia.Database.ExtendedSearchExpression(this.EndorsementText).SearchString.Length == 0)
          where += " AND F2Dossier.nodeid in (select nodeId from Endorsement)";
        else
          where += " AND F2Dossier.nodeid in (select nodeId from Endorsement WHERE contains(*, @endorsementText))";
      }
      // The chat search narrows a set of chat ids that always starts from chats the current user
      // takes part in, through @userDocId. Optional parts are added by INTERSECT, and the title
      // test is a plain AND on Chat. Only chats whose type is null or 0 are searched.
      if (this.HasChat)
      {
        string chatParticipant = "";
        // A chat participant is used only when defined and with a DocId. SetBindVariables binds
        // @chatParticipantDocId whenever ChatParticipant is not null.
        if (this.ChatParticipant != null && !this.ChatParticipant.IsUndefined && this.ChatParticipant.DocId.HasValue)
        {
          chatParticipant = " INTERSECT\r\n" +
                            "                                  SELECT chatId FROM chatParticipants WHERE userdocid = @chatParticipantDocId ";
        }

        string addedChatTitleExclusion = "";
        if (!String.IsNullOrEmpty(this.ChatTitle) && new PrivaVia.Database.ExtendedSearchExpression(this.ChatTitle).SearchString.Length > 0)
        {
          addedChatTitleExclusion = @"AND CONTAINS(title, @chatTitle) ";
        }

        string chatEntryParticipantIntersects = "";
        // The chat must have entries written by every listed person. The ids are put in a temp
        // table, and GROUP BY with HAVING COUNT(DISTINCT UserDocId) equal to the table's row count
        // keeps only chats where each of them wrote. For example, with participants A and B, a
        // chat where only A wrote has a count of 1, not 2, and is dropped. Any undefined entry
        // turns this part off.
        if (this.ChatEntryParticipants != null && this.ChatEntryParticipants.Count > 0 && ! this.ChatEntryParticipants.Any(p => p.IsUndefined))
        {
          string inList = "";
          // This builds "(@ChatEntryParticipant0), (@ChatEntryParticipant1) " as the row list for
          // the INSERT ... VALUES below, and SetBindVariables binds those names.
          for (int i = 0; i < this.ChatEntryParticipants.Count; i++)
          {
            if (i == this.ChatEntryParticipants.Count - 1)
              inList += string.Format("(@ChatEntryParticipant{0}) ", i);
            else
              inList += string.Format("(@ChatEntryParticipant{0}), ", i);
          }

          // The temp table is dropped first if it exists, because CREATE TABLE fails on a name the
          // session already holds.
          string tableName = "#chatEntryParticipantsTempTable";
          this.PreSelect += DBHandler.DropTempTableIfExistsSQL(tableName);
          this.PreSelect += string.Format("CREATE TABLE {0}(id BigINT PRIMARY KEY)", tableName);
          this.PreSelect += string.Format("INSERT INTO {0} VALUES {1}", tableName, inList); 
          chatEntryParticipantIntersects = 
                 @" INTERSECT
                                        SELECT CE.ChatID
		                                    FROM ChatEntry AS CE, " + tableName + @" as CEPT
		                                    WHERE CE.UserDocId = CEPT.id
		                                    GROUP BY CE.ChatId
		                                    HAVING COUNT(DISTINCT(CE.UserDocId)) = (SELECT COUNT(id) FROM "+tableName+") ";
        }

        // Without usable chat text, only the participant sets are intersected. With text, the chat
        // must also hold an entry that matches @chatText in full text.
        if (string.IsNullOrEmpty(this.ChatText) || new PrivaVia.Database.ExtendedSearchExpression(this.ChatText).SearchString.Length == 0)
          where += @" AND F2Dossier.nodeid in  (select Chat.DossierId 
                                       from Chat
                                      where ([type] is null OR [type]=0) " + addedChatTitleExclusion + @"and Chat.id in (select chatid from chatParticipants where userdocid = @userDocId" + chatParticipant + chatEntryParticipantIntersects + "))";
        else
          where += @" AND F2Dossier.nodeid in  (select Chat.DossierId
                                       from chat
                                       where ([type] is null OR [type]=0) " + addedChatTitleExclusion + @"and Chat.id in (select ChatEntry.chatId from Chatentry where contains(*, @chatText)
                                              intersect
                                              select chatId from chatParticipants where userdocid = @userDocId" + chatParticipant + chatEntryParticipantIntersects + "))";
      }

      // Notes are chats of the note type. Each note criterion adds its own condition through
      // NoteDossierOrCaseSql, so all given criteria must hold, though not necessarily on the same
      // note.
      if (HasNote)
      {
        // The note participant is always searched on the dossier or its case, whatever the other
        // type settings are.
        if (NoteParticipant != null && !NoteParticipant.IsUndefined && NoteParticipant.DocId.HasValue)
        {
          where += GetNoteParticipantSearchSQL();
        }
        if (!String.IsNullOrEmpty(NoteTitle) && new PrivaVia.Database.ExtendedSearchExpression(NoteTitle).SearchString.Length > 0)
        {
          where += GetNoteTitleSearchSQL(this.NoteTitleTypeSearch);
        }

        string chatEntryParticipantIntersect = "";
        string chatEntryParticipantIntersectAlternative = "";
        // This is the same every-participant test as for chats, using a temp table of its own.
        // GetNoteEntryParticipantSearchSQL turns the standalone select into the condition and
        // binds the @noteEntryParticipant{i} names that the INSERT reads.
        if (NoteEntryParticipants != null && NoteEntryParticipants.Count > 0 && !NoteEntryParticipants.Any(p => p.IsUndefined))
        {
          string inList = "";
          for (int i = 0; i < NoteEntryParticipants.Count; i++)
          {
            if (i == NoteEntryParticipants.Count - 1)
              inList += string.Format("(@noteEntryParticipant{0}) ", i);
            else
              inList += string.Format("(@noteEntryParticipant{0}), ", i);
          }

          string tableName = "#noteEntryParticipantsTempTable";
          this.PreSelect += DBHandler.DropTempTableIfExistsSQL(tableName);
          this.PreSelect += string.Format("CREATE TABLE {0}(id BigINT PRIMARY KEY)", tableName);
          this.PreSelect += string.Format("INSERT INTO {0} VALUES {1}", tableName, inList);
          chatEntryParticipantIntersect = @" INTERSECT
                                                SELECT CE.ChatID
		                                            FROM ChatEntry AS CE, " + tableName + @" as CEPT
		                                            WHERE CE.UserDocId = CEPT.id
		                                            GROUP BY CE.ChatId
		                                            HAVING COUNT(DISTINCT(CE.UserDocId)) = (SELECT COUNT(id) FROM "+ tableName + @") ";
          chatEntryParticipantIntersectAlternative = @" SELECT CE.ChatID
		                                        FROM ChatEntry AS CE, " + tableName + @" as CEPT
		                                        WHERE CE.UserDocId = CEPT.id
		                                        GROUP BY CE.ChatId
		                                        HAVING COUNT(DISTINCT(CE.UserDocId)) = (SELECT COUNT(id) FROM " + tableName + @") ";
          where += GetNoteEntryParticipantSearchSQL(this.NoteEntryParticipantsTypeSearch, chatEntryParticipantIntersect, chatEntryParticipantIntersectAlternative);
        }
        if (!String.IsNullOrEmpty(NoteText) && new PrivaVia.Database.ExtendedSearchExpression(NoteText).SearchString.Length > 0)
        {
          where += GetNoteTextSearchSQL(this.NoteTextTypeSearch);
        }
      }

      // Approval-process dates are tested on ApprovalProcess columns. The parameter names match
      // the ones SetBindVariables binds from the same From/To pairs.
      AclFilter = AclFilter.AppendWithAND(PrivaVia.Database.Utility.CreateDateRangeCheck("approvalDeadLineFrom", this.ApprovalProcessDeadLineFrom, "approvalDeadLineTo", this.ApprovalProcessDeadLineTo, "Deadline"));
      AclFilter = AclFilter.AppendWithAND(PrivaVia.Database.Utility.CreateDateRangeCheck("approvalFinishedDateFrom", this.ApprovalProcessFinishedDateFrom, "approvalFinishedDateTo", this.ApprovalProcessFinishedDateTo, "FinishedDate"));
      // The step deadline is tested on the process's current ApprovalStep, so it is wrapped in a
      // subquery on CurrentStepId. An empty range adds nothing.
      string stepDeadlineCond = PrivaVia.Database.Utility.CreateDateRangeCheck("approvalStepDeadlineFrom", this.ApprovalProcessStepDeadLineFrom, "approvalStepDeadlineTo", this.ApprovalProcessStepDeadLineTo, "Deadline");
      if (stepDeadlineCond != "")
        AclFilter = AclFilter.AppendWithAND("ApprovalProcess.CurrentStepId in (select ApprovalStep.Id from ApprovalStep where " + stepDeadlineCond + ")");
      AclFilter = AclFilter.AppendWithAND(PrivaVia.Database.Utility.CreateDateRangeCheck("approvalStartDateFrom", this.ApprovalProcessStartDateFrom, "approvalStartDateTo", this.ApprovalProcessStartDateTo, "StartDate"));

      // Urgent, Started, Finished and Cancelled each map Yes or No to a bit value or a null test
      // on the process row, and DontCare adds nothing.
      if (this.ApprovalProcessUrgent == YesNoDontCareType.Yes)
        AclFilter += " AND Urgent = cast(1 as bit)";
      else if (this.ApprovalProcessUrgent == YesNoDontCareType.No)
        AclFilter += " AND Urgent = cast(0 as bit)";

      if (this.ApprovalProcessStarted == YesNoDontCareType.Yes)
        AclFilter += " AND StartDate is not null";
      else if (this.ApprovalProcessStarted == YesNoDontCareType.No)
        AclFilter += " AND StartDate is null";

      if (this.ApprovalProcessFinished == YesNoDontCareType.Yes)
        AclFilter += " AND FinishedDate is not null";
      else if (this.ApprovalProcessFinished == YesNoDontCareType.No)
        AclFilter += " AND FinishedDate is null";

      if (this.ApprovalProcessCancelled == YesNoDontCareType.Yes)
        AclFilter += " AND CancelledDate is not null";
      else if (this.ApprovalProcessCancelled == YesNoDontCareType.No)
        AclFilter += " AND CancelledDate is null";

      // An approval type of 0 is treated like no value and adds nothing.
      if (this.ApprovalProcessType.HasValue && this.ApprovalProcessType.Value != 0)
        AclFilter += " AND ApprovalType = @approvalProcessType";

      // ApprovalState looks at actors with the revising status, whether they are approvers on a
      // step or the process's responsible. Conditionally approved means such an actor has return
      // progress Next, and returned means progress All or Me. Approved means there is no revising
      // actor at all. SetBindVariables binds the status and progress values as bytes.
      if (this.ApprovalState != ApprovalStateType.DontCare)
      {
        if (this.ApprovalState == ApprovalStateType.ConditionallyApproved)
          AclFilter += @" AND ApprovalProcess.Id in (
select ApprovalStep.ApprovalProcessId ProcessId from ApprovalActor join Approver on Approver.ApprovalActor_Id = ApprovalActor.Id join ApprovalStep on Approver.ApprovalStepId=ApprovalStep.Id where ApprovalActor.ApprovalStatus = @revisingApprovalStatus AND ApprovalActor.ReturnersReturnProgress = @nextReturnProgress
union
select ApprovalResponsible.ApprovalProcess_Id ProcessId from ApprovalActor join ApprovalResponsible on ApprovalResponsible.ApprovalActor_Id = ApprovalActor.Id where ApprovalActor.ApprovalStatus = @revisingApprovalStatus AND ApprovalActor.ReturnersReturnProgress = @nextReturnProgress
)";
        else if (this.ApprovalState == ApprovalStateType.ApprovalReturned)
          AclFilter += @" AND ApprovalProcess.Id in (
select ApprovalStep.ApprovalProcessId ProcessId from ApprovalActor join Approver on Approver.ApprovalActor_Id = ApprovalActor.Id join ApprovalStep on Approver.ApprovalStepId=ApprovalStep.Id where ApprovalActor.ApprovalStatus = @revisingApprovalStatus AND ApprovalActor.ReturnersReturnProgress in (@allReturnProgress,@meReturnProgress)
union
select ApprovalResponsible.ApprovalProcess_Id ProcessId from ApprovalActor join ApprovalResponsible on ApprovalResponsible.ApprovalActor_Id = ApprovalActor.Id where ApprovalActor.ApprovalStatus = @revisingApprovalStatus AND ApprovalActor.ReturnersReturnProgress in (@allReturnProgress,@meReturnProgress)
)";
        else if (this.ApprovalState == ApprovalStateType.Approved)
          AclFilter += @" And ApprovalProcess.Id not in (
select ApprovalStep.ApprovalProcessId ProcessId from ApprovalActor join Approver on Approver.ApprovalActor_Id = ApprovalActor.Id join ApprovalStep on Approver.ApprovalStepId=ApprovalStep.Id where ApprovalActor.ApprovalStatus = @revisingApprovalStatus
union
select ApprovalResponsible.ApprovalProcess_Id ProcessId from ApprovalActor join ApprovalResponsible on ApprovalResponsible.ApprovalActor_Id = ApprovalActor.Id where ApprovalActor.ApprovalStatus = @revisingApprovalStatus 
)";
      }

      // This runs only when some approval condition was added, and then the dossier must own an
      // ApprovalProcess row that meets all of them.
      if(AclFilter != "1=1")
      {
        where +=" AND F2Dossier.nodeid in (select DossierNodeId from ApprovalProcess where " + AclFilter + ")";
      }


      

      // Approvers are passed as one XML parameter rather than one parameter each. PreSelect gets
      // the statements that open the XML, and the returned select reads the ids inside the IN
      // list. The XML string is kept in _approvalProcessApproverIdsAsXml and bound through
      // _bindValues.
      if (this.ApprovalProcessApprover != null)
      {
        if (this.ApprovalProcessApprover.Any(p => !p.IsUndefined && p.DocId.HasValue))
        {
          List<long> allApprovalProcessApproverDocIds = ApprovalProcessApprover.Select(p => p.DocId.HasValue ? p.DocId.Value : 0L).ToList();
          string selectQueryForInputXml;
          string whereStringForInputXml;
          this.GenerateIdListAsXML(allApprovalProcessApproverDocIds, "ApprovalProcessApproverIdList", "@ApprovalProcessApproverIdXMLHandle", "@ApprovalProcessApproverIdsAsXml", out selectQueryForInputXml, out whereStringForInputXml, out _approvalProcessApproverIdsAsXml);
          
          this.PreSelect += selectQueryForInputXml;
          where += @" AND F2Dossier.nodeid in (select NodeId from NodeParty where PartyType=@approverPartyType and Active=1
                                  and docId in (" + whereStringForInputXml + @"))";
        }
      }

      // Info recipients use the same XML approach, with the info-recipient party type.
      if (this.ApprovalProcessInfoRecipients != null && this.ApprovalProcessInfoRecipients.Any(p => !p.IsUndefined && p.DocId.HasValue))
      {
        List<long> allApprovalProcessInfoRecipientDocIds = ApprovalProcessInfoRecipients.Select(p => p.DocId.HasValue ? p.DocId.Value : 0L).ToList();
        string selectQueryForInputXml;
        string whereStringForInputXml;
        this.GenerateIdListAsXML(allApprovalProcessInfoRecipientDocIds, "ApprovalProcessInfoRecipientsIdList", "@ApprovalProcessInfoRecipientsIdXMLHandle", "@ApprovalProcessInfoRecipientsIdsAsXml", out selectQueryForInputXml, out whereStringForInputXml, out _approvalProcessInfoRecipientsIdsAsXml);
        
        this.PreSelect += selectQueryForInputXml;
        where += @" AND F2Dossier.nodeid in (select NodeId from NodeParty where PartyType=@infoRecipientPartyType and Active=1
                                and docId in (" + whereStringForInputXml + @"))";
      }

      // This keeps the user's info-recipient entries that still have an unseen
      // ApprovalInfoRecipient row and were added to the inbox within the sync window. The user is
      // ApprovalProcessInfoRecipientDocId, or else the current user. The window is inlined as a
      // number and added to AddedToInboxDate, which SQL Server counts in days for a datetime. For
      // example, with a window of 30 and an entry added 10 days ago, the sum lies 20 days ahead,
      // is >= GETDATE(), and qualifies.
      if (this.IsApprovalProcessInfoRecipient)
      {
        var syncWindowSize = ObjectContainer.PrivaViaInstance.Resolve<ISharedSettingsService>().InfoRecipientSyncWindowSize;
        
        where += " AND F2Dossier.nodeid in (select NodeId from NodeParty where PartyType=@infoRecipientPartyType and (AddedToInboxDate is not null and AddedToInboxDate + " + syncWindowSize.ToString() + " >= GETDATE()) and Active=1 and docId = @approvalinforecipientUserId and exists (select top 1 1 from approvalinforecipient where approvalinforecipient.recipientnodepartyid=nodeparty.id and approvalinforecipient.seen <> 1))";
      }

      // For chat-oriented approval, the user must be an active chat-participant party of the
      // dossier. The newest Inbox location row of the user for the dossier, plus the window, must
      // also reach the present. With no Inbox row the subquery is null, the comparison is not
      // true, and the dossier is left out.
      if (this.IsApprovalChatOriented)
      {
        var syncWindowSize = ObjectContainer.PrivaViaInstance.Resolve<ISharedSettingsService>().ChatOrientedSyncWindowSize;
        where += $@" AND EXISTS
                    (
                      SELECT 1 
                      FROM nodeparty 
                      WHERE f2dossier.nodeid=nodeparty.nodeid 
                        AND nodeparty.PartyType=@chatParticipantType 
	                    AND active=1 
	                    AND nodeparty.docId=@userDocId
                    )
                    AND
                    (
                      SELECT TOP 1 sortDate 
                      FROM DossierLocation 
                      WHERE location={((int)DossierLocation.Locations.Inbox)} 
                        AND docId = @userDocId 
                        AND nodeId = F2Dossier.nodeId
                      ORDER BY sortDate DESC
                    ) + {syncWindowSize} >= GETDATE()";
      }


      // For approvers on the current step, the approver party must have an Approver row on a step
      // that is some process's CurrentStepId.
      if (this.ApprovalProcessApproverCurrentStep != null)
      {
        if (this.ApprovalProcessApproverCurrentStep.Any(p => !p.IsUndefined && p.DocId.HasValue))
        {
          List<long> allApprovalProcessApproverDocIds = ApprovalProcessApproverCurrentStep.Select(p => p.DocId.HasValue ? p.DocId.Value : 0L).ToList();
          string selectQueryForInputXml;
          string whereStringForInputXml;
          this.GenerateIdListAsXML(allApprovalProcessApproverDocIds, "ApprovalProcessApproverCurrentStepIdList", "@ApprovalProcessApproverCurrentStepIdXMLHandle", "@ApprovalProcessApproverCurrentStepIdsAsXml", out selectQueryForInputXml, out whereStringForInputXml, out _approvalProcessApproverCurrentStepIdsAsXml);
          
          this.PreSelect += selectQueryForInputXml;
          where += @" AND F2Dossier.nodeid in (select np.NodeId from NodeParty np where  np.PartyType=@approverPartyType and np.Active=1
                                    and docId in (" + whereStringForInputXml + @")
                                    and 
                                    exists (select 1 
                                              from  Approver app
                                              join ApprovalProcess on app.ApprovalStepId = ApprovalProcess.CurrentStepId
                                              where ApproverNodePartyId  =np.id))";
        }
      }

      // This keeps approval-process versions created on or after the date by the given staff
      // member. The member may be the creating user's staff id, the impersonator recorded on the
      // version, or the staff of a matching impersonation row. The IN subquery is left open so
      // that the action-type filter can go in before it is closed.
      if (ApprovalProcessSearchFromDate.HasValue && ApprovalProcessSearchStaffId.HasValue)
      {
        where += @" AND F2Dossier.nodeid in (
                  select distinct DossierNodeId 
                    from 
                      ApprovalProcessVersion 
	                  join 
	                    ApprovalProcess on ApprovalProcess_Id = ApprovalProcess.Id
					          join 
					            UserDetails on ApprovalProcessVersion.VersionCreatedActorUserId=userId 
					          left join 
					            impersonation on OnBehalfOfStaffId=UserDetails.StaffId and impersonation.scope = 1
                    where (VersionCreatedDate >= @ApprovalProcessSearchFromDate) and (@ApprovalProcessSearchStaffId=Impersonation.StaffId or @ApprovalProcessSearchStaffId=UserDetails.StaffId or @ApprovalProcessSearchStaffId=VersionCreatedActorImpersonatorStaffId)";

        // Action types are inlined as integers, and the extra parenthesis closes the IN opened
        // above. For example, types 2 and 5 give " AND VersionCreatedActionType in (2,5))".
        // Without types, only the parenthesis is added.
        if (ApprovalProcessSearchVersionActionTypes != null && ApprovalProcessSearchVersionActionTypes.Count > 0)
          where += " AND VersionCreatedActionType in (" + string.Join(",", ApprovalProcessSearchVersionActionTypes.Select(x => (int)x)) + "))";
        else
          where += ")";
      }

      // Approvers on the current step or a later one share their query with the secretariat
      // search, called here without the secretariat restriction.
      if(ApprovalProcessApproverCurrentStepOrAfter != null)
      {
        if (this.ApprovalProcessApproverCurrentStepOrAfter.Any(p => !p.IsUndefined && p.DocId.HasValue))
        {
          where += GetAprovalProcessesWhereUserIsApproverOnCurrentOrLaterStep(ApprovalProcessApproverCurrentStepOrAfter.Select( p => (long)p.DocId.Value).ToList(), false);
        }
      }

      // ShowInactive is a nullable flag, and only true includes inactive versions. Null and false
      // restrict the search to ActiveVersion = 1.
      if(this.ShowInactive != true)
        where += " and ActiveVersion = cast(1 as bit)";

      if (this.ExchangeEntryId != null)          
        where += " and ExchangeEntryId = @exchangeEntryId";


      // The localized "Undefined" asks for dossiers under a node of type 13 that has no task guide
      // instance. Any other key matches the case's TaskGuideInstance through @TaskGuideKey.
      if (!string.IsNullOrWhiteSpace(TaskGuideKey))
      {
        if (TaskGuideKey.Trim().Equals(_("Undefined")))
          where += " and parentNode.nodeType = 13 and not exists (select 1 from TaskGuideInstance where CaseNodeId = node.parentid)";
        else
          where += " and node.parentid in (select nodeid from F2Case join TaskGuideInstance on CaseNodeId = nodeid WHERE TaskGuideKey = @TaskGuideKey)";
      }


       // Process steps apply only together with a task guide key, and their ids are inlined as
       // integers rather than bound.
       if(!string.IsNullOrWhiteSpace(TaskGuideKey) && SelectedProcessSteps != null && SelectedProcessSteps.Any())
       {
         string values = "(" + string.Join(",", SelectedProcessSteps.Select(i => (int)i?.Id).ToArray()) + ")";

         where += " and F2Dossier.ProcessStepId in " + values;
       }


      // A ProgressCode id above 0 matches the case's code through @ProgressCodeId, and an id of 0
      // or below asks for cases with no progress code. For example, Id 0 gives "ProgressCodeId is
      // NULL".
      if (ProgressCode != null && ProgressCode.Id.HasValue)
      {
        if(ProgressCode.Id.Value > 0)
          where += " and node.parentid in (select nodeid from F2Case WHERE ProgressCodeId = @ProgressCodeId)";
        else
          where += " and node.parentid in (select nodeid from F2Case WHERE ProgressCodeId is NULL)";
      }
      where = AddDossierExtensionSearchSql(where, Bool01, "Bool1", "@Bool01");
      where = AddDossierExtensionSearchSql(where, Bool02, "Bool2", "@Bool02");
      where = AddDossierExtensionSearchSql(where, Bool03, "Bool3", "@Bool03");
      where = AddDossierExtensionSearchSql(where, Bool04, "Bool4", "@Bool04");
      where = AddDossierExtensionSearchSql(where, Bool05, "Bool5", "@Bool05");
      where = AddDossierExtensionSearchSql(where, Text01, "Text1", "@Text01");
      where = AddDossierExtensionSearchSql(where, Text02, "Text2", "@Text02");
      where = AddDossierExtensionSearchSql(where, Text03, "Text3", "@Text03");
      where = AddDossierExtensionSearchSql(where, Text04, "Text4", "@Text04");
      where = AddDossierExtensionSearchSql(where, Text05, "Text5", "@Text05");
      where = AddDossierExtensionSearchSql(where, Text06, "Text6", "@Text06");
      where = AddDossierExtensionSearchSql(where, Text07, "Text7", "@Text07");
      where = AddDossierExtensionSearchSql(where, Text08, "Text8", "@Text08");
      where = AddDossierExtensionSearchSql(where, Text09, "Text9", "@Text09");
      where = AddDossierExtensionSearchSql(where, Text10, "Text10", "@Text10");

      where = AddCaseExtensionSearchSql(where, CaseBool01, "Bool1", "@CaseBool01");
      where = AddCaseExtensionSearchSql(where, CaseBool02, "Bool2", "@CaseBool02");
      where = AddCaseExtensionSearchSql(where, CaseBool03, "Bool3", "@CaseBool03");
      where = AddCaseExtensionSearchSql(where, CaseBool04, "Bool4", "@CaseBool04");
      where = AddCaseExtensionSearchSql(where, CaseBool05, "Bool5", "@CaseBool05");
      where = AddCaseExtensionSearchSql(where, CaseText01, "Text1", "@CaseText01");
      where = AddCaseExtensionSearchSql(where, CaseText02, "Text2", "@CaseText02");
      where = AddCaseExtensionSearchSql(where, CaseText03, "Text3", "@CaseText03");
      where = AddCaseExtensionSearchSql(where, CaseText04, "Text4", "@CaseText04");
      where = AddCaseExtensionSearchSql(where, CaseText05, "Text5", "@CaseText05");
      where = AddCaseExtensionSearchSql(where, CaseText06, "Text6", "@CaseText06");
      where = AddCaseExtensionSearchSql(where, CaseText07, "Text7", "@CaseText07");
      where = AddCaseExtensionSearchSql(where, CaseText08, "Text8", "@CaseText08");
      where = AddCaseExtensionSearchSql(where, CaseText09, "Text9", "@CaseText09");
      where = AddCaseExtensionSearchSql(where, CaseText10, "Text10", "@CaseText10");



      where = AddExtensionDataConstituentSearchStrings(where, this.ExtensionDataConstituentDictionaries);

      // SearchType sets where the dossier may sit. Normal leaves out dossiers whose parent is an
      // attached dossier, library folder or personal folder, as well as binned ones. Library and
      // Private ask for that parent type and not binned, AnyExceptBinned drops only binned
      // dossiers, and Any adds nothing.
      switch (this.SearchType)
      {
        case SearchTypes.Normal:
          where += $" AND parentNode.nodeType NOT IN ({(int)NodeTypes.AttachedDossier}, {(int)NodeTypes.LibraryFolder}, {(int)NodeTypes.PersonalFolder}) AND node.binnedDate IS NULL";
          break;
        // Binned covers dossiers the staff member binned themselves, provided they are not deleted
        // and have the dossier node type. It also covers dossiers in the user's Bin location,
        // whoever binned them.
        case SearchTypes.Binned:
          where += $@"
              AND node.id IN (SELECT id
                                FROM [Node]
                               WHERE node.binnedBy = @standardSearch_staffId
                                 AND deleted IS NULL
                                 AND nodetype = {(int)NodeTypes.EsdhDossier}
                              UNION
                              SELECT nodeid 
                                FROM [DossierLocation]
                               WHERE location = {(int)DossierLocation.Locations.Bin}
                                 AND docId = @userDocId)
              ";
          break;
        case SearchTypes.Library:
          where += $" AND parentNode.nodeType = {(int)NodeTypes.LibraryFolder} AND node.binnedDate IS NULL";
          break;
        case SearchTypes.Private:
          where += $" AND parentNode.nodeType = {(int)NodeTypes.PersonalFolder} AND node.binnedDate IS NULL";
          break;
        case SearchTypes.Any:
          break;
        case SearchTypes.AnyExceptBinned:
          where += " AND node.binnedDate IS NULL";
          break;
      }

      if (this.ActiveNodeId.HasValue)                                                                                  
        where += " and activeNodeId  = @ActiveNodeId";

      // An undefined AccessRestriction asks for nodes without an AccessDimension 0 nodeaccess row.
      // For Dossiers, the parent's rows count too, but only when node.inherit = 1 and the parent
      // has type 13. Cases tests only the parent, and DossiersAndCases tests both without the
      // inherit check.
      if (AccessRestriction != null && AccessRestriction.undefined)
      {
        switch (this.AccessRestrictionSearchType)
        {
          case BaseDocumentTypesSearch.Dossiers:
            where += " and not exists\r\n" +
                     "                          (\r\n" +
                     "                            SELECT 1 FROM nodeaccess WHERE nodeid=node.Id and AccessDimension=0\r\n" +
                     "                            UNION\r\n" +
                     "                            SELECT 1 FROM nodeaccess join node casenode on node.inherit = 1 and casenode.id=nodeaccess.nodeid WHERE nodeaccess.nodeid=node.ParentId and casenode.nodetype=13 and AccessDimension=0\r\n" +
                     "                          )";
            break;
          case BaseDocumentTypesSearch.Cases:
            where += " and not exists\r\n" +
                     "                          (\r\n" +
                     "                            SELECT 1 FROM nodeaccess join node casenode on casenode.id=nodeaccess.nodeid WHERE nodeid=node.ParentId and casenode.nodetype=13 and AccessDimension=0\r\n" +
                     "                          )";
            break;
          case BaseDocumentTypesSearch.DossiersAndCases:
            where += " and not exists\r\n" +
                     "                          (\r\n" +
                     "                            SELECT 1 FROM nodeaccess WHERE nodeid=node.Id and AccessDimension=0\r\n" +
                     "                            UNION\r\n" +
                     "                            SELECT 1 FROM nodeaccess join node casenode on casenode.id=nodeaccess.nodeid WHERE nodeaccess.nodeid=node.ParentId and casenode.nodetype=13 and AccessDimension=0\r\n" +
                     "                          )";
            break;
        }
      }
      else if (AccessRestriction != null && !AccessRestriction.undefined)
      {
        // For a defined restriction, @AccessRestrictionDocId is looked up both as an organization,
        // through its access group, and as a user, through its staff id. One parameter therefore
        // serves whether a unit or a person was chosen. Rows must have AccessDimension 0, and the
        // dossier node must not be deleted.
        switch (this.AccessRestrictionSearchType)
        {
          case BaseDocumentTypesSearch.Dossiers:
            where += " and F2Dossier.NodeId in \r\n" +
                     "                        (select node.id \r\n" +
                     "                            from \r\n" +
                     "                              node join \r\n" +
                     "                              nodeaccess on node.id=nodeid\r\n" +
                     "                            where \r\n" +
                     "                              nodetype=14 and \r\n" +
                     "                              GroupId = (select accessGroupId from organization where organizationId=@AccessRestrictionDocId) and \r\n" +
                     "                              AccessDimension=0 and \r\n" +
                     "                              deleted is null\r\n" +
                     "                          union    \r\n" +
                     "                          select \r\n" +
                     "                              node.id \r\n" +
                     "                            from \r\n" +
                     "                              node join \r\n" +
                     "                              nodeaccess on node.id=nodeid\r\n" +
                     "                            where \r\n" +
                     "                              nodetype=14 and \r\n" +
                     "                              StaffId = (select [User].StaffId from [User] where userId=@AccessRestrictionDocId) and\r\n" +
                     "                              AccessDimension=0 and \r\n" +
                     "                              deleted is null)";
            break;
          case BaseDocumentTypesSearch.Cases:
            where += " and F2Dossier.nodeid in\r\n" +
                     "                         (select dossiernode.id \r\n" +
                     "                            from node dossiernode\r\n" +
                     "                            join node casenode on casenode.id = dossiernode.parentid\r\n" +
                     "                            join nodeaccess on casenode.id=nodeid\r\n" +
                     "                              where \r\n" +
                     "                                casenode.nodetype=13 and \r\n" +
                     "                                GroupId = (select accessGroupId from organization where organizationId=@AccessRestrictionDocId) and \r\n" +
                     "                                AccessDimension=0 and \r\n" +
                     "                                dossiernode.deleted is null\r\n" +
                     "                          union    \r\n" +
                     "                          select dossiernode.id \r\n" +
                     "                            from node dossiernode\r\n" +
                     "                            join node casenode on casenode.id = dossiernode.parentid\r\n" +
                     "                            join nodeaccess on casenode.id=nodeid\r\n" +
                     "                            where \r\n" +
                     "                              casenode.nodetype=13 and \r\n" +
                     "                              StaffId = (select [User].StaffId from [User] where userId=@AccessRestrictionDocId) and\r\n" +
                     "                              AccessDimension=0 and \r\n" +
                     "                              dossiernode.deleted is null)";
            break;
          case BaseDocumentTypesSearch.DossiersAndCases:
            where += " and F2Dossier.nodeid in \r\n" +
                     "                        (select node.id \r\n" +
                     "                            from \r\n" +
                     "                              node join \r\n" +
                     "                              nodeaccess on node.id=nodeid\r\n" +
                     "                            where \r\n" +
                     "                              nodetype=14 and \r\n" +
                     "                              GroupId = (select accessGroupId from organization where organizationId=@AccessRestrictionDocId) and \r\n" +
                     "                              AccessDimension=0 and \r\n" +
                     "                              deleted is null\r\n" +
                     "                          union    \r\n" +
                     "                          select \r\n" +
                     "                              node.id \r\n" +
                     "                            from \r\n" +
                     "                              node join \r\n" +
                     "                              nodeaccess on node.id=nodeid\r\n" +
                     "                            where \r\n" +
                     "                              nodetype=14 and \r\n" +
                     "                              StaffId = (select [User].StaffId from [User] where userId=@AccessRestrictionDocId) and\r\n" +
                     "                              AccessDimension=0 and \r\n" +
                     "                              deleted is null\r\n" +
                     "                          union\r\n" +
                     "                          select dossiernode.id \r\n" +
                     "                            from node dossiernode\r\n" +
                     "                            join node casenode on casenode.id = dossiernode.parentid\r\n" +
                     "                            join nodeaccess on casenode.id=nodeid\r\n" +
                     "                              where \r\n" +
                     "                                casenode.nodetype=13 and \r\n" +
                     "                                GroupId = (select accessGroupId from organization where organizationId=@AccessRestrictionDocId) and \r\n" +
                     "                                AccessDimension=0 and \r\n" +
                     "                                dossiernode.deleted is null\r\n" +
                     "                          union    \r\n" +
                     "                          select dossiernode.id \r\n" +
                     "                            from node dossiernode\r\n" +
                     "                            join node casenode on casenode.id = dossiernode.parentid\r\n" +
                     "                            join nodeaccess on casenode.id=nodeid\r\n" +
                     "                            where \r\n" +
                     "                              casenode.nodetype=13 and \r\n" +
                     "                              StaffId = (select [User].StaffId from [User] where userId=@AccessRestrictionDocId) and\r\n" +
                     "                              AccessDimension=0 and \r\n" +
                     "                              dossiernode.deleted is null\r\n" +
                     "                         )";
            break;
        }
      }

      // This finds dossiers linked from a folder: the link node's parent is @FolderNodeId and the
      // dossier is the link's target. LinkCreated, when set, keeps only links created after it.
      if (this.FolderNodeId.HasValue)
      {
        string linkSearchSpec = @"parentid = @FolderNodeId";

        if (LinkCreated.HasValue)
          linkSearchSpec += @" and created > @LinkCreated";

        where += @" and F2Dossier.nodeid in (
                                   SELECT targetid
                                     FROM links JOIN node linknode on linknode.id = links.nodeid
                                    WHERE " + linkSearchSpec + @"
                                  )";
      }
      
      // The comparison is strictly later than @DossierLastUpdated, so a dossier updated exactly at
      // that moment is left out.
      if (this.LastUpdated.HasValue)
        where += " and EsdhDossierBase.LastUpdated > @DossierLastUpdated";

      // This keeps dossiers placed in the meeting bucket @BucketId through MeetingDossier.
      if (this.BucketId.HasValue)
      {
        where += @" And 
        (
            F2dossier.nodeId in 
            (
                  select F2Dossier_NodeId
                  From MeetingDossier
                  where MeetingDossiersBucket_Id=@BucketId
            )
         )
      ";
      }

      // For secretariat searches, approval processes on the way use the shared
      // current-or-later-step query, keeping only approvers that a secretariat handles. Otherwise
      // the secretariat's doc id must match.
      if(SecretariatDocId.HasValue)
      {
        if(SecretariatSearchType == SecretariatSearchEnum.ApprovalProcessesOnTheWay)
        {
          where += GetAprovalProcessesWhereUserIsApproverOnCurrentOrLaterStep(new List<long>() { SecretariatDocId.Value }, true);
        }
        else
        {
          // Unless the type is DontCare, CurrentLocation must also match. SetBindVariables binds
          // @SecretariatLocation as the integer of SecretariatSearchType itself.
          string docIdPart  = SecretariatSearchType != SecretariatSearchEnum.DontCare ? "CurrentLocation = @SecretariatLocation AND "+ " docId = @SecretariatDocId": " docId = @SecretariatDocId";

          // The actor type picks approvers, info recipients, or both through a union. Each branch
          // joins the actor's NodeParty row to reach the dossier's nodeId.
          if (this.SecretariatActorType == SecretariatActorTypeSearchEnum.Both)
          {
            where += @" And 
            (
              F2dossier.nodeId in 
              (
                select nodeId from Approver
                  join ApprovalSecretariat on Approver.SecretariatId = ApprovalSecretariat.Id
                  join NodeParty on NodeParty.id = ApproverNodePartyId
                where " + docIdPart + @"

                union

                select nodeId from ApprovalInfoRecipient
                  join ApprovalSecretariat on ApprovalInfoRecipient.SecretariatId = ApprovalSecretariat.Id
                  join NodeParty on NodeParty.id = RecipientNodePartyId
                where " + docIdPart + @"
              )
            )";
          }
          else if (this.SecretariatActorType == SecretariatActorTypeSearchEnum.Approver)
          {
            where += @" And 
            (
              F2dossier.nodeId in 
              (
                select nodeId from Approver
                  join ApprovalSecretariat on Approver.SecretariatId = ApprovalSecretariat.Id
                  join NodeParty on NodeParty.id = ApproverNodePartyId
                where " + docIdPart + @"
              )
            )";
          }
          else if (this.SecretariatActorType == SecretariatActorTypeSearchEnum.InfoRecipient)
          {
            where += @" And 
            (
              F2dossier.nodeId in 
              (
                select nodeId from ApprovalInfoRecipient
                  join ApprovalSecretariat on ApprovalInfoRecipient.SecretariatId = ApprovalSecretariat.Id
                  join NodeParty on NodeParty.id = RecipientNodePartyId
                where " + docIdPart + @"
              )
            )";
          }
        }
      }

      // This keeps only dossiers the user has in their Archive location, with the location inlined
      // as an integer.
      if (SearchOnlyMyArchive)
      {
        where += @" AND exists(select top 1 1 from DossierLocation where docid=@userId and location=" + ((int)DossierLocation.Locations.Archive).ToString() + " and nodeid = f2dossier.nodeid)\n";
      }
      where += this.SecondaryFieldsWhereExpression(cmd, uinf, currentUserId);

      
      where += this.AddFilterWhereExpression(cmd, uinf, currentUserId);

      // The result is the base text followed by AND terms, and it needs the PreSelect built
      // alongside it to run first.
      return where;
    }
    #endregion

    #region Search SQL pieces
    /// <summary>
    /// This localizer delegate is used to compare input with the localized words "Undefined" and
    /// "Defined".
    /// </summary>
    static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

    /// <summary>
    /// Name of the table-valued SQL function that the content search reads ids from; it takes the
    /// contains expression and the user's doc id.
    /// </summary>
    string ContentFieldsSearchFunction => "dbo.F2ContentFieldsSearch";

    /// <summary>
    /// This is the prefix for the responsible-unit parameters, and GetUnitsParamList appends the
    /// index to it.
    /// </summary>
    const string ResponsibleUnitsParamName = "@ResponsibleUnits";

    /// <summary>
    /// The values of the parameters the WHERE pieces written below name; WhereExpression fills
    /// it and SetBindVariables binds it. The XML id lists go in here too.
    /// </summary>
    private Dictionary<string, object> _bindValues = new Dictionary<string, object>();
    /// <summary>
    /// These fields keep the XML id strings from the latest WhereExpression. GenerateIdListAsXML
    /// also binds each one through _bindValues.
    /// </summary>
    private string _approvalProcessApproverIdsAsXml;
    private string _approvalProcessInfoRecipientsIdsAsXml;
    private string _approvalProcessApproverCurrentStepIdsAsXml;

    /// <summary>
    /// Records the value under the name, where a second bind of the same name replaces the first,
    /// and returns the name so the call can sit inside the SQL string being built.
    /// </summary>
    private string Bind(string name, object value)
    {
      _bindValues[name] = value;
      return name;
    }

    /// <summary>
    /// "@prefix0, @prefix1, ..." with one bound value per item.
    /// </summary>
    private string BindList<T>(string prefix, IEnumerable<T> values) =>
      string.Join(", ", values.Select((v, i) => Bind(prefix + i, v)));

    /// <summary>
    /// Parses the user's text and reformats its search string as a full-text CONTAINS argument. The
    /// result is always bound as a parameter, not inlined.
    /// </summary>
    private static string ContainsArgument(string text) =>
      ExtendedSearchExpression.FormatSearchString(new ExtendedSearchExpression(text).SearchString);

    /// <summary>
    /// The condition on the dossier itself, on its parent case, or on either.
    /// </summary>
    private static string DossierOrCaseSql(BaseDocumentTypesSearch typeSearch, string dossierNodeIds, string caseNodeIds)
    {
      // Any value other than Dossiers or Cases, including DossiersAndCases, gives the "or" form.
      switch (typeSearch)
      {
        case BaseDocumentTypesSearch.Dossiers:
          return " and F2Dossier.nodeId in (" + dossierNodeIds + ")";
        case BaseDocumentTypesSearch.Cases:
          return " and node.parentId in (" + caseNodeIds + ")";
        default:
          return " and (F2Dossier.nodeId in (" + dossierNodeIds + ") or node.parentId in (" + caseNodeIds + "))";
      }
    }

    /// <summary>
    /// partyTypes and docIds are inserted as SQL text. Every caller here passes parameter names,
    /// bound ones or ones that SetBindVariables sets.
    /// </summary>
    private string PartyNodeIds(string partyTypes, string docIds) =>
      "select nodeId from nodeParty where active = 1 and partyType in (" + partyTypes + ") and docId in (" + docIds + ")";

    private string LocationSql(DossierLocation.Locations location, string docIdParam) =>
      " and F2Dossier.nodeId in (select nodeId from DossierLocation where location = " + Bind("@standardSearchLocation", (int)location) + " and docId = " + docIdParam + ")";

    /// <summary>
    /// "In progress" means the InProgress status plus an active party of the given type for the
    /// given doc id.
    /// </summary>
    private string InProgressSql(PartyType partyType, string docIdParam) =>
      " and F2Dossier.Status = " + Bind("@standardSearchInProgress", (int)DossierStatusTypes.InProgress) +
      " and F2Dossier.nodeId in (" + PartyNodeIds(Bind("@standardSearchPartyType", (int)partyType), docIdParam) + ")";

    /// <summary>
    /// DateTime.Today plus two days is midnight at the start of the day after tomorrow. Tomorrow's
    /// deadlines and all earlier ones, overdue ones included, therefore match. A null deadline
    /// fails the comparison.
    /// </summary>
    private string DeadlineTomorrowSql(PartyType partyType, string docIdParam) =>
      InProgressSql(partyType, docIdParam) + " and EsdhDossierBase.DeadLine < " + Bind("@standardSearchDeadline", DateTime.Today.AddDays(2));

    /// <summary>
    /// Keeps dossiers without an active case-worker party.
    /// </summary>
    private string NoCaseWorkerSql() =>
      " and F2Dossier.nodeId not in (select nodeId from nodeParty where active = 1 and partyType = @caseWorkerPartyType)";

    // The standard searches: "me" is @userId and "my unit" is @organizationId, both bound by the
    // server with the search.
    string InboxForMeSql() => LocationSql(DossierLocation.Locations.Inbox, "@userId");
    string InboxForMyUnitSql() => LocationSql(DossierLocation.Locations.Inbox, "@organizationId");
    string InProgressForMeSql() => InProgressSql(PartyType.CaseWorker, "@userId");
    string InProgressForMyUnitSql() => InProgressSql(PartyType.ResponsibleUnit, "@organizationId");
    string DeadlineTomorrowForMeSql() => DeadlineTomorrowSql(PartyType.CaseWorker, "@userId");
    string DeadlineTomorrowForMyUnitSql() => DeadlineTomorrowSql(PartyType.ResponsibleUnit, "@organizationId");
    /// <summary>
    /// Dossiers where the unit is an active requisitioner party.
    /// </summary>
    string RequisitionFromMyUnitSql() => " and F2Dossier.nodeId in (" + PartyNodeIds(Bind("@standardSearchPartyType", (int)PartyType.Requisitioner), "@organizationId") + ")";
    /// <summary>
    /// Dossiers where the unit is an active executor party.
    /// </summary>
    string RequisitionToMyUnitSql() => " and F2Dossier.nodeId in (" + PartyNodeIds(Bind("@standardSearchPartyType", (int)PartyType.Executor), "@organizationId") + ")";
    string NoResponsibleUnitSql() => " and F2Dossier.nodeId not in (select nodeId from nodeParty where active = 1 and partyType = @responsibleUnitPartyType)";
    /// <summary>
    /// Dossiers the unit is responsible for that have no active case worker yet.
    /// </summary>
    string NoResponsibleInUnitSql() => " and F2Dossier.nodeId in (" + PartyNodeIds("@responsibleUnitPartyType", "@organizationId") + ")" + NoCaseWorkerSql();
    /// <summary>
    /// Received mail, meaning MailReceivedDate is set, where the unit is a receiver party.
    /// </summary>
    string F2MailFolderUnitSql() => " and EsdhDossierBase.MailReceivedDate is not null and F2Dossier.nodeId in (" + PartyNodeIds("@receiverPartyType", "@organizationId") + ")";
    string F2MailFolderForMeSql() => " and EsdhDossierBase.MailReceivedDate is not null and F2Dossier.nodeId in (" + PartyNodeIds("@receiverPartyType", "@userId") + ")";
    string DesktopForMeSql() => LocationSql(DossierLocation.Locations.Desktop, "@userId");
    string ArchiveForMeSql() => LocationSql(DossierLocation.Locations.Archive, "@userId");
    string DesktopForMyUnitSql() => LocationSql(DossierLocation.Locations.Desktop, "@organizationId");
    string ArchiveForMyUnitSql() => LocationSql(DossierLocation.Locations.Archive, "@organizationId");
    /// <summary>
    /// A dossier to be placed is in the unit's inbox and has no active case worker.
    /// </summary>
    string DossiersForMyUnitToBePlacedSql() => InboxForMyUnitSql() + NoCaseWorkerSql();
    string SendDossiersByMeSql() => " and EsdhDossierBase.MailSendDate is not null and F2Dossier.nodeId in (" + PartyNodeIds("@senderPartyType", "@userId") + ")";
    /// <summary>
    /// Requisitions the unit created itself, or that were created by a membership of the unit.
    /// </summary>
    string F2RequisitionFromMyUnitSql() => " and F2Dossier.nodeId in (select NodeId from Requisition where CreatedByDocId = @organizationId or CreatedByMembershipId in " + EmployeesInOrg("@organizationId") + ")";
    string F2RequisitionToMyUnitSql() => " and F2Dossier.nodeId in (select NodeId from Requisition where ReceiverDocId = @organizationId)";
    string OutboxForMeSql() => LocationSql(DossierLocation.Locations.Outbox, "@userId");
    string DossiersChattedByMeSql() => " and F2Dossier.nodeId in (select Chat.DossierId from Chat join ChatEntry on ChatEntry.ChatId = Chat.Id where ChatEntry.UserDocId = @userId)";

    /// <summary>
    /// The memberships of the units in the list, e.g. "(@From0, @From1)".
    /// </summary>
    static string EmployeesInOrgList(string orgList) => "(select membership.id from membership where membership.orgId in " + orgList + ")";

    /// <summary>
    /// This is the single-parameter form of EmployeesInOrgList, comparing with one unit instead of
    /// a list.
    /// </summary>
    static string EmployeesInOrg(string orgParam) => "(select membership.id from membership where membership.orgId = " + orgParam + ")";

    string GetUnitsParamList(List<ResponsibleUnitOrMyUnit> units, string paramName) => BindList(paramName, units.Select(u => u.DocId));

    /// <summary>
    /// Free text over the indexed dossier columns; a number also matches the document number.
    /// </summary>
    string GenerateAllFieldsExpression()
    {
      // Runs full text over every indexed column of EsdhDossierBase, with the argument bound as
      // @allFields.
      var sql = " and (F2Dossier.nodeId in (select x0.[key] from containstable([EsdhDossierBase], *, " + Bind("@allFields", ContainsArgument(AllFields)) + ") x0)";
      // A text that parses as a whole number may also be a document number, so an equality test is
      // or-ed in and the trimmed text is kept in AllFieldsDocumentNumber. For example, " 1234 "
      // also matches DocumentNumber 1234, while "12 34" does not parse and uses full text alone.
      if (long.TryParse(AllFields.Trim(), out var documentNumber))
      {
        AllFieldsDocumentNumber = AllFields.Trim();
        sql += " or F2Dossier.DocumentNumber = " + Bind("@allFieldsDocumentNumber", documentNumber);
      }
      return sql + ")";
    }

    string AppendDeadlineSQL(string where)
    {
      string deadline;
      // DeadlineType picks the value compared. It is the parent F2Case deadline, or the dossier
      // deadline falling back to the case's, or by default the dossier deadline alone.
      switch (DeadlineType)
      {
        case DeadlineTypes.CasesDeadline:
          deadline = "(select Deadline from F2Case where F2Case.NodeId = node.parentId)";
          break;
        case DeadlineTypes.DossierAndCasesDeadline:
          deadline = "isnull(EsdhDossierBase.DeadLine, (select Deadline from F2Case where F2Case.NodeId = node.parentId))";
          break;
        default:
          deadline = "EsdhDossierBase.DeadLine";
          break;
      }
      // SetBindVariables binds @deadLineFrom and @deadLineTo from the same properties, and an
      // empty range leaves the text unchanged.
      var cond = PrivaVia.Database.Utility.CreateDateRangeCheck("deadLineFrom", DeadLineFrom, "deadLineTo", DeadLineTo, deadline);
      return cond.Length > 0 ? where + " and " + cond : where;
    }

    /// <summary>
    /// Narrows the receiver registration rows of AddReceiverSeenCriteria's caller by whether
    /// the receiver has seen the dossier.
    /// </summary>
    string AddReceiverSeenCriteria(string where)
    {
      // Only Yes and No act here. All, Some, NotAll and NoBody return the text unchanged, because
      // WhereExpression handles them where no receiver is chosen.
      if (ReceiverSeen == YesNoAllSomeType.Yes)
        return where + " and nodeParty.dossierRead = 1 ";
      if (ReceiverSeen == YesNoAllSomeType.No)
        return where + " and (nodeParty.dossierRead = 0 or nodeParty.dossierRead is null) ";
      return where;
    }

    private string NoteDossierOrCaseSql(BaseDocumentTypesSearch typeSearch, string chatCondition)
    {
      // The same note-id set serves both sides of DossierOrCaseSql, so a note counts when its
      // DossierId is the dossier or the dossier's parent.
      var notes = "select Chat.DossierId from Chat where Chat.[Type] = " + Bind("@noteChatType", (int)F2Chat.F2ChatTypes.Note) + " and " + chatCondition;
      return DossierOrCaseSql(typeSearch, notes, notes);
    }

    /// <summary>
    /// Reads NoteParticipant.DocId, which the caller checks has a value before calling.
    /// </summary>
    string GetNoteParticipantSearchSQL() =>
      NoteDossierOrCaseSql(BaseDocumentTypesSearch.DossiersAndCases, "Chat.id in (select chatId from chatParticipants where userDocId = " + Bind("@noteParticipantDocId", NoteParticipant.DocId) + ")");

    string GetNoteTitleSearchSQL(BaseDocumentTypesSearch typeSearch) =>
      NoteDossierOrCaseSql(typeSearch, "contains(Chat.title, " + Bind("@noteTitle", ContainsArgument(NoteTitle)) + ")");

    /// <summary>
    /// Uses the standalone form: the ids of notes with entries by every listed participant.
    /// </summary>
    string GetNoteEntryParticipantSearchSQL(BaseDocumentTypesSearch typeSearch, string intersect, string standalone)
    {
      // Binds the @noteEntryParticipant{i} names that the temp-table INSERT written by
      // WhereExpression reads. That INSERT does not bind them itself.
      for (int i = 0; i < NoteEntryParticipants.Count; i++)
        Bind("@noteEntryParticipant" + i, NoteEntryParticipants[i].DocId);
      return NoteDossierOrCaseSql(typeSearch, "Chat.id in (" + standalone + ")");
    }

    string GetNoteTextSearchSQL(BaseDocumentTypesSearch typeSearch) =>
      NoteDossierOrCaseSql(typeSearch, "Chat.id in (select ChatEntry.chatId from ChatEntry where contains(*, " + Bind("@noteText", ContainsArgument(NoteText)) + "))");

    /// <summary>
    /// Passes the ids as one XML parameter: preSelect opens it, select reads the ids.
    /// </summary>
    void GenerateIdListAsXML(List<long> ids, string listTableName, string xmlHandleName, string parameterName, out string preSelect, out string select, out string idsAsXml)
    {
      // The XML string returned is bound under parameterName, so the caller's select only needs
      // PreSelect to have run.
      PrivaVia.Database.Utility.GenerateIdListAsXML(ids, listTableName, xmlHandleName, parameterName, 100, out preSelect, out select, out idsAsXml);
      Bind(parameterName, idsAsXml);
    }

    /// <summary>
    /// Processes, neither finished nor cancelled, where one of the parties approves on the
    /// current step or a later one; with secretariat, only approvers that a secretariat handles.
    /// </summary>
    string GetAprovalProcessesWhereUserIsApproverOnCurrentOrLaterStep(List<long> docIds, bool secretariat)
    {
      // Distinct prefixes keep the list, handle and parameter names apart, so one search can use
      // both the approver form and the secretariat form in a batch. For example, the secretariat
      // form binds @SecretariatOnTheWayIdsAsXml.
      var prefix = secretariat ? "SecretariatOnTheWay" : "ApproverCurrentOrLaterStep";
      GenerateIdListAsXML(docIds, prefix + "IdList", "@" + prefix + "IdXMLHandle", "@" + prefix + "IdsAsXml", out var preSelect, out var select, out var idsAsXml);
      PreSelect += preSelect;
      // A step counts when its SequenceNumber is at least that of the process's current step. For
      // example, with step 2 of 4 current, approvers on steps 2, 3 and 4 match, but not those on
      // step 1.
      return @" AND F2Dossier.nodeid in (select ApprovalProcess.DossierNodeId from ApprovalProcess
                                  join ApprovalStep currentStep on currentStep.Id = ApprovalProcess.CurrentStepId
                                  join ApprovalStep on ApprovalStep.ApprovalProcessId = ApprovalProcess.Id and ApprovalStep.SequenceNumber >= currentStep.SequenceNumber
                                  join Approver on Approver.ApprovalStepId = ApprovalStep.Id
                                  join NodeParty on NodeParty.id = Approver.ApproverNodePartyId
                                  where ApprovalProcess.FinishedDate is null and ApprovalProcess.CancelledDate is null
                                    and NodeParty.docId in (" + select + ")" + (secretariat ? " and Approver.SecretariatId is not null" : "") + ")";
    }

    private string ExtensionSearchSql(string where, object value, string column, string parameterName, string nodeColumn)
    {
      // Null and the empty string add nothing, while false and 0 are real values and do filter.
      if (value == null || value is string text && text.Length == 0)
        return where;
      // Strings match anywhere in the column through LIKE with wildcards around the bound value,
      // and other types compare equal. The column name is inlined, and every caller passes a fixed
      // name.
      var cond = value is string ? column + " like '%' + " + Bind(parameterName, value) + " + '%'" : column + " = " + Bind(parameterName, value);
      return where + " and " + nodeColumn + " in (select NodeId from ExtensionSearchData where " + cond + ")";
    }

    string AddDossierExtensionSearchSql(string where, object value, string column, string parameterName) =>
      ExtensionSearchSql(where, value, column, parameterName, "F2Dossier.nodeId");

    string AddCaseExtensionSearchSql(string where, object value, string column, string parameterName) =>
      ExtensionSearchSql(where, value, column, parameterName, "node.parentId");

    /// <summary>
    /// The constituents grouped by Index: one dictionary of key and value per searched element.
    /// </summary>
    private IEnumerable<Dictionary<string, string>> ExtensionDataConstituentDictionaries =>
      (ExtensionDataConstituent ?? new List<ExtensionDataSearchableElementConstituent>()).GroupBy(c => c.Index).Select(g => g.ToDictionary(c => c.Key, c => c.Value));

    /// <summary>
    /// Each element matches extension data of the dossier or its case holding all of the
    /// element's key/value pairs at one index.
    /// </summary>
    string AddExtensionDataConstituentSearchStrings(string where, IEnumerable<Dictionary<string, string>> elements)
    {
      // The element counter e and the pair index k both go into the parameter names, so no two
      // pairs share a name. For example, element 0 with keys A and B binds @constituent0Key0,
      // @constituent0Value0, @constituent0Key1 and @constituent0Value1. It joins c0 and c1 with
      // c1.[Index] = c0.[Index], so both pairs must sit at one index of one ExtensionData row on
      // the dossier or its parent.
      int e = 0;
      foreach (var element in elements)
      {
        var joins = element.Select((kv, k) =>
          $" join ExtensionDataSearchableElementConstituent c{k} on c{k}.ExtensionData_id = ed.Id" + (k > 0 ? $" and c{k}.[Index] = c0.[Index]" : "") +
          $" and c{k}.[Key] = " + Bind($"@constituent{e}Key{k}", kv.Key) + $" and c{k}.Value = " + Bind($"@constituent{e}Value{k}", kv.Value));
        where += " and exists (select 1 from ExtensionData ed" + string.Concat(joins) + " where ed.NodeId in (node.id, node.parentId))";
        e++;
      }
      return where;
    }

    /// <summary>
    /// The criteria that WhereExpression does not write itself.
    /// </summary>
    string SecondaryFieldsWhereExpression(SqlCommand cmd, UserInfoBasic uinf, int? currentUserId)
    {
      // Each criterion adds an AND term in the same way as WhereExpression, with values recorded
      // through Bind. The result is appended after the main conditions.
      var where = "";
      if (KeywordIds != null && KeywordIds.Count > 0)
      {
        // With AND, one condition is written per keyword, so every keyword must be present;
        // otherwise one IN list means any keyword will do. In the AND form, the case subquery
        // reuses the @KeywordIds{i} name that the dossier subquery bound.
        if (KeywordsJunctionOperator != null && KeywordsJunctionOperator.UsingAND)
          for (int i = 0; i < KeywordIds.Count; i++)
            where += DossierOrCaseSql(KeyWordTypeSearch, "select NodeId from KeyWord where KeyWordId = " + Bind("@KeywordIds" + i, KeywordIds[i]), "select NodeId from KeyWord where KeyWordId = @KeywordIds" + i);
        else
        {
          var keywords = "select NodeId from KeyWord where KeyWordId in (" + BindList("@KeywordIds", KeywordIds) + ")";
          where += DossierOrCaseSql(KeyWordTypeSearch, keywords, keywords);
        }
      }
      // Advanced case keywords, action codes and disposal codes are all tested on the parent case
      // through node.parentId.
      if (AdvancedCaseKeywordIds != null && AdvancedCaseKeywordIds.Count > 0)
        where += " and node.parentId in (select NodeId from KeyWord where KeyWordId in (" + BindList("@AdvancedCaseKeywordIds", AdvancedCaseKeywordIds) + "))";
      if (ActionCodeIds != null && ActionCodeIds.Count > 0)
        where += " and node.parentId in (select NodeId from ActionCode where EnumTypeItemId in (" + BindList("@ActionCodeIds", ActionCodeIds) + "))";
      if (DisposalCodeIds != null && DisposalCodeIds.Count > 0)
        where += " and node.parentId in (select NodeId from F2Case where DisposalCode in (" + BindList("@DisposalCodeIds", DisposalCodeIds) + "))";
      // Explicit dossier ids go through the XML list, as approvers do, and PreSelect gets the
      // statements that open it.
      if (DossierNodeIds != null && DossierNodeIds.Count > 0)
      {
        GenerateIdListAsXML(DossierNodeIds, "DossierNodeIdList", "@DossierNodeIdXMLHandle", "@DossierNodeIdsAsXml", out var preSelect, out var select, out var idsAsXml);
        PreSelect += preSelect;
        where += " and F2Dossier.nodeId in (" + select + ")";
      }
      // The value is bound once, and the case subquery reuses @cprNumber; @previousCaseNumber
      // below works the same way.
      if (!string.IsNullOrEmpty(CprNumber))
        where += DossierOrCaseSql(CprNumberTypeSearch, "select NodeId from F2Dossier where CprNumber = " + Bind("@cprNumber", CprNumber), "select NodeId from F2Case where CprNumber = @cprNumber");
      if (!string.IsNullOrEmpty(PreviousCaseNumber))
        where += DossierOrCaseSql(PreviousCaseNumberTypeSearch, "select NodeId from F2Dossier where PreviousCaseNumber = " + Bind("@previousCaseNumber", PreviousCaseNumber), "select NodeId from F2Case where PreviousCaseNumber = @previousCaseNumber");
      if (CaseFolderId.HasValue)
        where += " and F2Dossier.CaseFolderId = " + Bind("@CaseFolderId", CaseFolderId);
      where = AppendDateRange(where, "remindDate", RemindDateFrom, RemindDateTo, "F2Dossier.RemindDate");
      where = AppendDateRange(where, "receivedDate", ReceivedDateFrom, ReceivedDateTo, "EsdhDossierBase.MailReceivedDate");
      where = AppendDateRange(where, "createdDate", CreatedDate, CreatedDateTo,
        CreatedSearchType == BaseDocumentTypesSearch.Cases ? "(select CreatedDate from EsdhCaseBase where EsdhCaseBase.NodeId = node.parentId)" : "EsdhDossierBase.CreatedDate");
      // Creator doc ids are bound as @CreatedBy{i} in the dossier subquery. The case subquery
      // builds the same names by index without binding them again.
      if (CreatedBy != null && CreatedBy.Count > 0)
        where += DossierOrCaseSql(CreatedBySearchType, "select NodeId from EsdhDossierBase where CreatedBy in (" + BindList("@CreatedBy", CreatedBy.Select(c => c.DocId)) + ")",
          "select NodeId from EsdhCaseBase where CreatedBy in (" + string.Join(", ", CreatedBy.Select((c, i) => "@CreatedBy" + i)) + ")");
      if (HasApprovalProcess)
        where += " and F2Dossier.nodeId in (select DossierNodeId from ApprovalProcess)";
      // Requisitions only when true; false leaves requisition dossiers in, as the requisition
      // list that joins Requisition itself sets it.
      if (IsRequisition == true)
        where += " and F2Dossier.nodeId in (select NodeId from Requisition)";
      // True means the dossier has an executed requisition. False means it has none, which
      // includes dossiers with no requisition at all.
      if (IsRequisitionCompleted.HasValue)
        where += " and F2Dossier.nodeId " + (IsRequisitionCompleted.Value ? "" : "not ") + "in (select NodeId from Requisition where ExecutedDate is not null)";
      // The Flags list takes precedence over the single Flag. The flag row belongs to the user or
      // to the unit, depending on FlagLocation.
      if (Flags != null && Flags.Count > 0 || Flag.HasValue)
        where += " and F2Dossier.nodeId in (select nodeId from UserDossierLocation where docId = " + (FlagLocation == FlagLocations.Unit ? "@organizationId" : "@userId") +
                 " and flag in (" + BindList("@Flags", Flags != null && Flags.Count > 0 ? Flags : new List<int> { Flag.Value }) + "))";
      where += PartiesSql("@InvolvedParties", InvolvedParties, InvolvedPartiesType, InvolvedPartiesLogicAnd != null && InvolvedPartiesLogicAnd.UsingAND, (int)PartyType.InvolvedParty);
      where += PartiesSql("@AllInvolvedParties", AllInvolvedParties, AllInvolvedPartiesType, false);
      where += PartiesSql("@SupplementaryUnits", SupplementaryUnits, SupplementaryUnitsTypeSearch, false, (int)PartyType.AdditionalUnit);
      where += PartiesSql("@SupplementaryCaseWorkers", SupplementaryCaseWorkers, SupplementaryCaseWorkersTypeSearch, false, (int)PartyType.AdditionalCaseWorker);
      where += PartiesSql("@CcReceivers", CcReceivers, BaseDocumentTypesSearch.Dossiers, false, (int)PartyType.CopyTo);
      where += PartiesSql("@BccReceivers", BccReceivers, BaseDocumentTypesSearch.Dossiers, false, (int)PartyType.BCCReceiver);
      return where;
    }

    /// <summary>
    /// Binds only the bounds whose DisplayValue is set, under "@" plus name plus From or To, which
    /// are the names CreateDateRangeCheck was given.
    /// </summary>
    private string AppendDateRange(string where, string name, NamedOrRegularDate from, NamedOrRegularDate to, string column)
    {
      var cond = PrivaVia.Database.Utility.CreateDateRangeCheck(name + "From", from, name + "To", to, column);
      if (cond.Length == 0)
        return where;
      if (from?.DisplayValue != null) Bind("@" + name + "From", from.DisplayValue);
      if (to?.DisplayValue != null) Bind("@" + name + "To", to.DisplayValue);
      return where + " and " + cond;
    }

    /// <summary>
    /// Parties of the given types (any type when none is given) on the dossier or its case; with
    /// all, every listed party must be there.
    /// </summary>
    private string PartiesSql(string prefix, List<PersonOrUnit> parties, BaseDocumentTypesSearch typeSearch, bool all, params int[] partyTypes)
    {
      // Undefined parties and parties without a DocId are dropped, and an empty result adds no
      // condition.
      var defined = parties?.Where(p => !p.IsUndefined && p.DocId.HasValue).ToList();
      if (defined == null || defined.Count == 0)
        return "";
      // Types are bound as prefix plus "Type" plus index, so @CcReceivers with one type binds
      // @CcReceiversType0. With no types given, any party type matches.
      var types = partyTypes.Length == 0 ? "" : " and partyType in (" + BindList(prefix + "Type", partyTypes) + ")";
      if (!all)
      {
        // In the "any party" form, one IN list covers all doc ids, bound as prefix0, prefix1 and
        // so on.
        var nodeIds = "select nodeId from nodeParty where active = 1" + types + " and docId in (" + BindList(prefix, defined.Select(p => p.DocId)) + ")";
        return DossierOrCaseSql(typeSearch, nodeIds, nodeIds);
      }
      // In the "all parties" form, each party gets its own AND term bound as prefix plus index, so
      // every party must be on the node.
      return string.Concat(defined.Select((p, i) =>
      {
        var nodeIds = "select nodeId from nodeParty where active = 1" + types + " and docId = " + Bind(prefix + i, p.DocId);
        return DossierOrCaseSql(typeSearch, nodeIds, nodeIds);
      }));
    }

    /// <summary>
    /// The filter row over a dossier list.
    /// </summary>
    string AddFilterWhereExpression(SqlCommand cmd, UserInfoBasic uinf, int? currentUserId)
    {
      var where = "";
      // Text filters are substring matches: Like wraps the cleaned text in % wildcards and binds
      // it.
      if (!string.IsNullOrEmpty(DossierFilterTitle))
        where += " and EsdhDossierBase.Title like " + Like("@filterTitle", DossierFilterTitle);
      if (!string.IsNullOrEmpty(DossierFilterResponsible))
        where += " and F2Dossier.nodeId in (select nodeId from nodeParty where active = 1 and partyType in (@caseWorkerPartyType, @responsibleUnitPartyType) and Name like " + Like("@filterResponsible", DossierFilterResponsible) + ")";
      if (!string.IsNullOrEmpty(DossierFilterTo))
        where += " and F2Dossier.nodeId in (select nodeId from nodeParty where active = 1 and partyType in (@receiverPartyType, @specificReceiverType) and Name like " + Like("@filterTo", DossierFilterTo) + ")";
      if (!string.IsNullOrEmpty(DossierFilterFrom))
        where += " and F2Dossier.nodeId in (select nodeId from nodeParty where active = 1 and partyType in (@senderPartyType, @specificSenderType) and Name like " + Like("@filterFrom", DossierFilterFrom) + ")";
      if (DossierFilterDocumentNumber.HasValue)
        where += " and F2Dossier.DocumentNumber = " + Bind("@filterDocumentNumber", DossierFilterDocumentNumber);
      if (!string.IsNullOrEmpty(DossierFilterCreatedBy))
        where += " and (select docTitle from doc where Id = EsdhDossierBase.CreatedBy) like " + Like("@filterCreatedBy", DossierFilterCreatedBy);
      // Both created-date bounds are bound even when one is null, and SetBindVariables then sends
      // DBNull for it.
      var created = PrivaVia.Database.Utility.CreateDateRangeCheck("filterCreatedDateFrom", DossierFilterCreatedDateFrom, "filterCreatedDateTo", DossierFilterCreatedDateTo, "EsdhDossierBase.CreatedDate");
      if (created.Length > 0)
      {
        Bind("@filterCreatedDateFrom", DossierFilterCreatedDateFrom);
        Bind("@filterCreatedDateTo", DossierFilterCreatedDateTo);
        where += " and " + created;
      }
      if (DossierFilterArchived.HasValue)
        where += " and F2Dossier.Archived = " + Bind("@filterArchived", DossierFilterArchived);
      if (DossierFilterFlagId.HasValue)
        where += " and F2Dossier.nodeId in (select nodeId from UserDossierLocation where docId = @userId and flag = " + Bind("@filterFlagId", DossierFilterFlagId) + ")";
      // Unread uses the current user's F2DossierUnread row with unread = 1, and false asks for no
      // such row.
      if (DossierFilterIsUnread.HasValue)
        where += " and " + (DossierFilterIsUnread.Value ? "" : "not ") + "exists (select 1 from F2DossierUnread where dossierId = node.id and docId = @userDocId and unread = 1)";
      if (DossierFilterHasChatsNotes.HasValue)
        where += " and " + (DossierFilterHasChatsNotes.Value ? "" : "not ") + "exists (select 1 from Chat where Chat.DossierId = F2Dossier.nodeId)";
      if (DossierFilterHasDocuments.HasValue)
        where += " and " + (DossierFilterHasDocuments.Value ? "" : "not ") + "exists (select 1 from Documents join Node docNode on docNode.id = Documents.NodeId where docNode.ParentId = F2Dossier.nodeId and Documents.Active = 1)";
      // @filterCase is bound once and used for both the case number and the case title.
      if (!string.IsNullOrEmpty(DossierFilterCase))
        where += " and node.parentId in (select F2Case.NodeId from F2Case join EsdhCaseBase on EsdhCaseBase.NodeId = F2Case.NodeId where F2Case.F2CaseNumber like " + Like("@filterCase", DossierFilterCase) + " or EsdhCaseBase.Title like @filterCase)";
      if (!string.IsNullOrEmpty(DossierFilterAllFields))
        where += " and (EsdhDossierBase.Title like " + Like("@filterAllFields", DossierFilterAllFields) +
                 " or F2Dossier.nodeId in (select nodeId from nodeParty where active = 1 and Name like @filterAllFields))";
      return where;
    }

    /// <summary>
    /// Cleans the text for LIKE, adds % at both ends, binds it, and returns the parameter name.
    /// </summary>
    private string Like(string name, string text) => Bind(name, "%" + ExtendedSearchExpression.FixSentenceForLikeOperator(text) + "%");

    /// <summary>
    /// Binds the values of the parameters that the last WhereExpression named. A parameter the
    /// command holds already, such as one the server bound, gets the value instead of a second
    /// entry.
    /// </summary>
    public override void SetBindVariables(SqlCommand cmd, UserInfoBasic uinf, int? currentUserId)
    {
      // The base bindings go first, and Set updates any of them that this class names again.
      base.SetBindVariables(cmd, uinf, currentUserId);
      // Set updates a parameter the command already has, or else adds it, and turns null into
      // DBNull.Value, so binding the same name twice never adds a duplicate.
      void Set(string name, object value)
      {
        if (cmd.Parameters.Contains(name))
          cmd.Parameters[name].Value = value ?? DBNull.Value;
        else
          cmd.Parameters.AddWithValue(name, value ?? DBNull.Value);
      }

      // The party-type constants are bound on every call, because many fragments name them
      // whatever criteria are set.
      Set("@responsibleUnitPartyType", (int)PartyType.ResponsibleUnit);
      Set("@caseWorkerPartyType", (int)PartyType.CaseWorker);
      Set("@senderPartyType", (int)PartyType.Sender);
      Set("@specificSenderType", (int)PartyType.SpecificSender);
      Set("@receiverPartyType", (int)PartyType.Receiver);
      Set("@specificReceiverType", (int)PartyType.SpecificReceiver);
      Set("@ccReceiverPartyType", (int)PartyType.CopyTo);
      Set("@receiverRegistrationPartyType", (int)PartyType.ReceiverRegistration);
      Set("@approverPartyType", (int)PartyType.Approver);
      Set("@infoRecipientPartyType", (int)PartyType.ApprovalInfoRecipient);
      Set("@chatParticipantType", (int)PartyType.ChatParticipant);
      // @userDocId and @dossierUnreadDocId both carry the current user id.
      Set("@userDocId", currentUserId);
      Set("@dossierUnreadDocId", currentUserId);

      if (!string.IsNullOrEmpty(Content) && new ExtendedSearchExpression(Content).SearchString.Length > 0)
        Set("@ContainsExpr", ContainsArgument(Content));
      // This test mirrors WhereExpression, so @title is bound exactly when the full-text title
      // table is written.
      if (!string.IsNullOrEmpty(Title) && !Title.Trim().Equals(_("Undefined")) && new ExtendedSearchExpression(Title).SearchString.Length > 0)
        Set("@title", ContainsArgument(Title));
      // Each tuple holds a name prefix and its From/To pair, and a bound is bound only when its
      // DisplayValue is set. These are the names WhereExpression passed to CreateDateRangeCheck.
      foreach (var range in new[] { ("letterDate", LetterDateFrom, LetterDateTo), ("closedDate", ClosedDateFrom, ClosedDateTo),
        ("approvalDeadLine", ApprovalProcessDeadLineFrom, ApprovalProcessDeadLineTo), ("approvalFinishedDate", ApprovalProcessFinishedDateFrom, ApprovalProcessFinishedDateTo),
        ("approvalStepDeadline", ApprovalProcessStepDeadLineFrom, ApprovalProcessStepDeadLineTo), ("approvalStartDate", ApprovalProcessStartDateFrom, ApprovalProcessStartDateTo),
        ("deadLine", DeadLineFrom, DeadLineTo) })
      {
        if (range.Item2?.DisplayValue != null) Set("@" + range.Item1 + "From", range.Item2.DisplayValue);
        if (range.Item3?.DisplayValue != null) Set("@" + range.Item1 + "To", range.Item3.DisplayValue);
      }
      if (Status != StatusTypesSearch.DontCare)
        Set("@status", (int)Status);
      Set("@DocumentAccess", DocumentAccessType);

      // This must pick the list exactly as WhereExpression does, because the @Responsibles{i}
      // indices come from that choice.
      var responsibles = ApprovalProcessResponsible != null && ApprovalProcessResponsible.Count > 0 ? ApprovalProcessResponsible : Responsibles;
      for (int i = 0; i < (responsibles?.Count ?? 0); i++)
        if (!responsibles[i].IsUndefined)
          Set("@Responsibles" + i, responsibles[i].DocId);
      if (DocumentType != DocumentTypesSearch.DontCare && DocumentType != DocumentTypesSearch.Undefined)
        Set("@documentType", (int)DocumentType);
      if (AccessType != AccessTypesSearch.DontCare && AccessType != AccessTypesSearch.Undefined)
        Set("@accessType", (int)AccessType);
      // When From had defined entries, WhereExpression has already filtered it, so these indices
      // match the @From{i} names written.
      for (int i = 0; i < From.Count; i++) Set("@From" + i, From[i].DocId);
      for (int i = 0; i < FromEmails.Count; i++) Set("@FromEmails" + i, FromEmails[i]);
      for (int i = 0; i < To.Count; i++) Set("@To" + i, To[i].DocId);
      for (int i = 0; i < ToEmails.Count; i++) Set("@ToEmails" + i, ToEmails[i]);
      if (!string.IsNullOrEmpty(CaseNumber))
        Set("@F2CaseNumber", CaseNumber.Trim());
      if (DocumentNumber.HasValue)
        Set("@documentNumber", DocumentNumber);
      if (DossierNumber != null && !DossierNumber.Undefined)
        Set("@F2DossierNumber", DossierNumber.Id);
      if (Archived != YesNoDontCareType.DontCare)
        Set("@archived", Archived == YesNoDontCareType.Yes);
      if (Receiver != null)
        Set("@receiverDocId", Receiver.DocId);
      if (HasEndorsement && !string.IsNullOrEmpty(EndorsementText) && new ExtendedSearchExpression(EndorsementText).SearchString.Length > 0)
        Set("@endorsementText", ContainsArgument(EndorsementText));
      if (HasChat)
      {
        if (ChatParticipant != null)
          Set("@chatParticipantDocId", ChatParticipant.DocId);
        if (!string.IsNullOrEmpty(ChatTitle) && new ExtendedSearchExpression(ChatTitle).SearchString.Length > 0)
          Set("@chatTitle", ContainsArgument(ChatTitle));
        if (!string.IsNullOrEmpty(ChatText) && new ExtendedSearchExpression(ChatText).SearchString.Length > 0)
          Set("@chatText", ContainsArgument(ChatText));
        for (int i = 0; i < (ChatEntryParticipants?.Count ?? 0); i++)
          Set("@ChatEntryParticipant" + i, ChatEntryParticipants[i].DocId);
      }
      if (ApprovalProcessType.HasValue)
        Set("@approvalProcessType", ApprovalProcessType);
      // Approval status and return progress are bound as bytes for the ApprovalState subqueries.
      Set("@revisingApprovalStatus", (byte)ApprovalStatus.Revising);
      Set("@nextReturnProgress", (byte)ReturnProgressEnum.Next);
      Set("@allReturnProgress", (byte)ReturnProgressEnum.All);
      Set("@meReturnProgress", (byte)ReturnProgressEnum.Me);
      // An explicit ApprovalProcessInfoRecipientDocId takes precedence over the current user.
      Set("@approvalinforecipientUserId", ApprovalProcessInfoRecipientDocId ?? currentUserId);
      if (ApprovalProcessSearchFromDate.HasValue && ApprovalProcessSearchStaffId.HasValue)
      {
        Set("@ApprovalProcessSearchFromDate", ApprovalProcessSearchFromDate);
        Set("@ApprovalProcessSearchStaffId", ApprovalProcessSearchStaffId);
      }
      if (ExchangeEntryId != null)
        Set("@exchangeEntryId", ExchangeEntryId);
      if (!string.IsNullOrWhiteSpace(TaskGuideKey))
        Set("@TaskGuideKey", TaskGuideKey);
      if (ProgressCode?.Id != null)
        Set("@ProgressCodeId", ProgressCode.Id);
      if (ActiveNodeId.HasValue)
        Set("@ActiveNodeId", ActiveNodeId);
      if (AccessRestriction != null)
        Set("@AccessRestrictionDocId", AccessRestriction.Id);
      if (FolderNodeId.HasValue)
        Set("@FolderNodeId", FolderNodeId);
      if (LinkCreated.HasValue)
        Set("@LinkCreated", LinkCreated);
      if (LastUpdated.HasValue)
        Set("@DossierLastUpdated", LastUpdated);
      if (BucketId.HasValue)
        Set("@BucketId", BucketId);
      if (SecretariatDocId.HasValue)
      {
        Set("@SecretariatDocId", SecretariatDocId);
        // The value compared with CurrentLocation is the integer of SecretariatSearchType itself.
        Set("@SecretariatLocation", (int)SecretariatSearchType);
      }
      // These are bound last, so a value recorded through Bind replaces any value set above under
      // the same name.
      foreach (var value in _bindValues)
        Set(value.Key, value.Value);
    }

    /// <summary>
    /// The requisition criteria, on the Requisition row that the caller's query reads; the values
    /// are bound on cmd.
    /// </summary>
    public string F2RequisitonWhereSql(SqlCommand cmd, int currentUserId, UserInfoBasic uinf)
    {
      // Starts from "1=1" so that every part can be appended with "and". With no criteria, the
      // result stays "1=1".
      var sql = "1=1";
      // A party matches its doc id on the column's DocId, or a membership of it on the column's
      // MembershipId. The parameter goes straight onto cmd through AddWithValue.
      void Party(PersonOrUnit party, string column, string name)
      {
        if (party == null || party.IsUndefined || !party.DocId.HasValue)
          return;
        sql += $" and (Requisition.{column}DocId = {name} or Requisition.{column}MembershipId in {EmployeesInOrg(name)})";
        cmd.Parameters.AddWithValue(name, party.DocId.Value);
      }
      // Units without a DocId are skipped. For example, two units under @requisitionCreatorUnits
      // give "(@requisitionCreatorUnits0, @requisitionCreatorUnits1)".
      void Units(List<ResponsibleUnitOrMyUnit> units, string column, string name)
      {
        var docIds = units?.Where(u => u.DocId.HasValue).Select(u => u.DocId.Value).ToList();
        if (docIds == null || docIds.Count == 0)
          return;
        var list = "(" + string.Join(", ", docIds.Select((d, i) => name + i)) + ")";
        sql += $" and (Requisition.{column}DocId in {list} or Requisition.{column}MembershipId in {EmployeesInOrgList(list)})";
        for (int i = 0; i < docIds.Count; i++)
          cmd.Parameters.AddWithValue(name + i, docIds[i]);
      }
      // name is passed without "@", and the bound names get it prepended; a bound without a
      // DisplayValue is not bound.
      void Dates(NamedOrRegularDate from, NamedOrRegularDate to, string column, string name)
      {
        var cond = PrivaVia.Database.Utility.CreateDateRangeCheck(name + "From", from, name + "To", to, "Requisition." + column);
        if (cond.Length == 0)
          return;
        sql += " and " + cond;
        if (from?.DisplayValue != null) cmd.Parameters.AddWithValue("@" + name + "From", from.DisplayValue);
        if (to?.DisplayValue != null) cmd.Parameters.AddWithValue("@" + name + "To", to.DisplayValue);
      }

      // Creator and created-by-unit both test the CreatedBy columns under different parameter
      // names, so both can be given at once.
      Party(RequisitionCreator, "CreatedBy", "@requisitionCreator");
      Party(RequisitionCreatedByUnit, "CreatedBy", "@requisitionCreatedByUnit");
      Party(RequisitionReceiver, "Receiver", "@requisitionReceiver");
      Party(RequisitionExecutor, "Executor", "@requisitionExecutor");
      Party(RequisitionPerformer, "ExecutedBy", "@requisitionPerformer");
      Party(RequisitionReturnTo, "ReturnTo", "@requisitionReturnTo");
      Units(RequisitionCreatorUnits, "CreatedBy", "@requisitionCreatorUnits");
      Units(RequisitionReceiverUnits, "Receiver", "@requisitionReceiverUnits");
      Dates(RequisitionFromDeadLine, RequisitionToDeadLine, "Deadline", "requisitionDeadline");
      Dates(RequisitionFromInternalDeadline, RequisitionToInternalDeadline, "InternalDeadline", "requisitionInternalDeadline");
      if (!string.IsNullOrEmpty(RequisitionText))
      {
        sql += " and Requisition.Description like @requisitionText";
        cmd.Parameters.AddWithValue("@requisitionText", "%" + ExtendedSearchExpression.FixSentenceForLikeOperator(RequisitionText) + "%");
      }
      // A non-numeric or null RequisitionNumber adds nothing, since long.TryParse fails on null.
      if (long.TryParse(RequisitionNumber?.Trim(), out var requisitionId))
      {
        sql += " and Requisition.Id = @requisitionNumber";
        cmd.Parameters.AddWithValue("@requisitionNumber", requisitionId);
      }
      // True asks for an executed requisition, and false asks for one not yet executed.
      if (IsRequisitionPerformed.HasValue)
        sql += " and Requisition.ExecutedDate is " + (IsRequisitionPerformed.Value ? "not " : "") + "null";
      // Each status tests its own date or flag column, and a status not listed here adds nothing.
      switch (RequisitionStatus)
      {
        case Requisitions.RequisitionStatusTypes.Created: sql += " and Requisition.SentDate is null"; break;
        case Requisitions.RequisitionStatusTypes.Sent: sql += " and Requisition.SentDate is not null"; break;
        case Requisitions.RequisitionStatusTypes.EditedAfterSent: sql += " and Requisition.EditedAfterSentDate is not null"; break;
        case Requisitions.RequisitionStatusTypes.Retracted: sql += " and Requisition.RetractedDate is not null"; break;
        case Requisitions.RequisitionStatusTypes.Accepted: sql += " and Requisition.SeenDate is not null"; break;
        case Requisitions.RequisitionStatusTypes.Executed: sql += " and Requisition.ExecutedDate is not null"; break;
        case Requisitions.RequisitionStatusTypes.Assessed: sql += " and Requisition.AssessedDate is not null"; break;
        case Requisitions.RequisitionStatusTypes.Approved: sql += " and Requisition.Approved = 1"; break;
        case Requisitions.RequisitionStatusTypes.Rejected: sql += " and Requisition.RejectedDate is not null"; break;
      }
      return sql;
    }

    /// <summary>
    /// Names the search in the performance log.
    /// </summary>
    public string DisplayName => StandardSearch.ToString();

    /// <summary>
    /// The full-text service can answer the search alone when free text is its only criterion
    /// besides the standard search, which is all that is carried over to the SQL search.
    /// </summary>
    public bool IsValidCSearchArgument() =>
      !string.IsNullOrWhiteSpace(AllFields) && !new F2DossierSearchArguments(this) { AllFields = null, StandardSearch = Empty().StandardSearch }.HasActiveFilter();

    /// <summary>
    /// Throws on a null AllFields. IsValidCSearchArgument requires AllFields to be non-blank before
    /// this is used.
    /// </summary>
    public string ToCSearchSearchString() => AllFields.Trim();

    /// <summary>
    /// "Name: value" for every criterion that differs from a new, empty search, one a line; the
    /// extension fields are named by the title of the column mapped to them.
    /// </summary>
    public string LogDescription(ClientExtensionSearchDataMapping mapping)
    {
      // Each public, readable, non-indexed property is compared with a fresh instance by its JSON
      // text. For example, Text03 set to "x" when the empty search has null logs as the mapped
      // title followed by ": \"x\"".
      var empty = Empty();
      var lines = new List<string>();
      foreach (var property in GetType().GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
      {
        var value = JsonConvert.SerializeObject(property.GetValue(this));
        if (value != JsonConvert.SerializeObject(property.GetValue(empty)))
          lines.Add(ExtensionFieldTitle(mapping, property.Name) + ": " + value);
      }
      return string.Join(Environment.NewLine, lines);
    }

    private static string ExtensionFieldTitle(ClientExtensionSearchDataMapping mapping, string propertyName)
    {
      // The pattern is an optional "Case", then Text or Bool, then two digits. For example,
      // CaseBool02 looks in CaseMappings for a Bool field numbered 2. A name that does not match,
      // a missing mapping, or an unmapped field keeps the property name.
      var match = Regex.Match(propertyName, @"^(Case)?(Text|Bool)(\d\d)$");
      if (!match.Success || mapping == null)
        return propertyName;
      var columns = match.Groups[1].Success ? mapping.CaseMappings : mapping.DossierMappings;
      var type = match.Groups[2].Value == "Text" ? ExtensionSearchFieldReference.FieldTypeEnum.String : ExtensionSearchFieldReference.FieldTypeEnum.Bool;
      var number = int.Parse(match.Groups[3].Value);
      return columns?.FirstOrDefault(c => c.FieldReference != null && c.FieldReference.FieldType == type && c.FieldReference.FieldNumber == number)?.Title ?? propertyName;
    }

    public static F2DossierSearchArguments Empty() => new F2DossierSearchArguments();

    public static F2DossierSearchArguments ConstructEmpty(StandardSearch standardSearch) => new F2DossierSearchArguments { StandardSearch = standardSearch };

    /// <summary>
    /// Puts SQL ahead of what PreSelect holds, for statements the outer query must run first.
    /// </summary>
    public void PrependToPreSelect(string sql) => PreSelect = sql + PreSelect;
    #endregion
  }
}
