/*
 * Manages case records (F2Case): validating and normalising them around create and update, reading
 * and searching them, opening and closing them, and answering lookups used for numbering and case
 * suggestions. Record access goes through a GenericHandler<F2Case> built in the constructor, while
 * several static and instance queries run SQL straight through DBHandler. Update sets up the side
 * data in a fixed order: keywords, action codes and supplementary parties first, then the case
 * row, then extension data, and finally a domain event. CloseCase and OpenCase change the status
 * and reuse Update. The static query methods supply ranking data for suggesting cases to a given
 * person.
 */
using PrivaVia.Cabinet.Server.LoggingProvider;
using PrivaVia.Cabinet.Server.Log;
using PrivaVia.Cabinet.Server.Server.Case.DomainEvents;
using PrivaVia.Cabinet.Server.Server.DistributionList;
using PrivaVia.Cabinet.Server.Server.Extensions;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.Members;
using PrivaVia.Cabinet.Server.Server.ProgressCodeEventLog;
using PrivaVia.Cabinet.Server.Server.SearchTemplates.SearchTemplatesParsing;
using PrivaVia.Cabinet.Server.Server.SuggestionService;
using PrivaVia.CPR;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Database.Generic.LoggingProvider;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Cases;
using PrivaVia.Product.F2.Common.SearchTemplates.DTOs;
using PrivaVia.Product.F2.Common.SearchTemplates.Utility;
using PrivaVia.Product.F2.Common.SuggestionService;
using PrivaVia.StringUtility;
using PrivaVia.Utility;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.Case
{
  public class CaseHandler : CaseBaseHandler
  {
    /// <summary>
    /// Used only while distribution lists are expanded in SetSupplementaryParties, to log the start
    /// and end of that step.
    /// </summary>
    private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(CaseHandler));

    /// <summary>
    /// Generic data access for F2Case rows. It is built in the constructor with this instance and a
    /// logging provider, and every record read, create, update and table search in this class goes
    /// through it.
    /// </summary>
    GenericHandler<F2Case> Handler;
    Extensions.ExtensionDataHandler ExtensionDataHandler;
    /// <summary>
    /// Used only by Update, to store the action codes chosen for a case.
    /// </summary>
    private ActionCodeHandler ActionCodeHandler;

    /// <summary>
    /// Each of these getters casts the current CaseAppSettings value on every access, so this class
    /// keeps no copy of the settings.
    /// </summary>
    public static bool MaxOneKeywordOnCase { get { return (bool)CaseAppSettings.MaxOneKeywordOnCase; } }
    public static bool CaseKeywordMandatory { get { return (bool)CaseAppSettings.CaseKeywordMandatory; } }
    public static bool CopyKeywordToCase { get { return (bool)CaseAppSettings.CopyKeywordToCase; } }
    public static UseJournalPlanEnum UseJournalPlan => (UseJournalPlanEnum)CaseAppSettings.UseJournalPlan;
    /// <summary>
    /// When the journal plan is off (UseJournalPlanEnum.False), action codes are hidden whatever
    /// the HideActionCode setting says. In any other journal plan mode, the setting decides.
    /// </summary>
    public static bool HideActionCode => UseJournalPlan == UseJournalPlanEnum.False || (bool)CaseAppSettings.HideActionCode;
    public static bool HideDisposalCode => UseJournalPlan == UseJournalPlanEnum.False || (bool)CaseAppSettings.HideDisposalCode;
    public static bool AllowMultipleActionCodes => (bool)CaseAppSettings.AllowMultipleActionCodes;
    /// <summary>
    /// CloseCase compares this against Full to decide whether closing a case also closes its
    /// dossiers and completes its requisitions.
    /// </summary>
    public static F2Case.CaseStatusSemantics CaseStatusSemantics => (F2Case.CaseStatusSemantics)CaseAppSettings.CaseStatusSemantics;

    public CaseHandler()
    {
      // The relation name derived from the F2Case type is given to the logging provider together
      // with the current user, so logging from the handler is tied to the case relation.
      string relationName = GenericHandler<F2Case>.GetRelationName(typeof(F2Case));
        Handler = new GenericHandler<F2Case>(this, LoggingProviderFactory.Construct(relationName, CurrentUserInfo));
        ExtensionDataHandler = new Extensions.ExtensionDataHandler();
        ActionCodeHandler = new ActionCodeHandler();
    }

        public override void BeforeCreate( object obj )
    {
      // The base validation runs first. A title that is too long is then rejected before any field
      // on the object is changed.
      base.BeforeCreate( obj );
      F2Case f2Case = (F2Case)obj;

      // A null title is allowed. 256 characters pass and 257 throw.
      if( f2Case.Title != null && f2Case.Title.Length > 256 )
      {
        throw new ValidationException( _ ( "The case title is too long." ) );
      }

      // Both display strings are shortened to the 400 limit using "..." as the marker, so long
      // keyword or action code lists don't exceed the stored length.
      f2Case.Keywords = StringUtility.Utility.Truncate( f2Case.Keywords, 400, "..." );
      f2Case.ActionCodeNames = StringUtility.Utility.Truncate(f2Case.ActionCodeNames, 400, "..." );
      // Every new case starts its dossier counter at 1, so the first AllocateDossierNumber call
      // returns 1 and stores 2.
      f2Case.NextF2DossierNumber = 1;
    }

    public override void AfterCreate( object obj )
    {
      base.AfterCreate( obj );
      // The created-case event is raised before the progress code is logged. The progress code is
      // logged on every create because a new case has no earlier value to compare with.
      PrivaVia.Utility.DomainEvents.Raise( new CaseCreatedDomainEvent(CurrentUserInfo, (F2Case)obj));

      // Log Case progress code.
      new ProgressCodeEventLogService().LogCaseProgressCodeChanged((F2Case)obj);
    }

    public override void BeforeUpdate( object obj, object orig )
    {
      // These checks match BeforeCreate, except that NextF2DossierNumber is left alone.
      // AllocateDossierNumber relies on an update writing back its incremented counter.
      base.BeforeUpdate( obj, orig );
      F2Case f2Case = (F2Case)obj;

      // Validate case before update
      if( f2Case.Title != null && f2Case.Title.Length > 256 )
      {
        throw new ValidationException( _ ( "The case title is too long." ) );
      }

      // Update sets these display strings from the full keyword and action code lists, so they are
      // cut back here just before the row is saved.
      f2Case.Keywords = StringUtility.Utility.Truncate( f2Case.Keywords, 400, "..." );
      f2Case.ActionCodeNames = StringUtility.Utility.Truncate( f2Case.ActionCodeNames, 400, "..." );
    }

    public override void AfterUpdate( object obj, object orig )
    {
      base.AfterUpdate( obj, orig );
      F2Case f2CaseAfter = (F2Case)obj;
      F2Case f2CaseBefore = (F2Case)orig;

      // Log Case progress code only if updated.
      if (f2CaseAfter.ProgressCodeId != f2CaseBefore.ProgressCodeId)
        new ProgressCodeEventLogService().LogCaseProgressCodeChanged(f2CaseAfter);
    }

    public override void GetCustomReadSql( ref string joinSql, ref string whereClause, ref Dictionary<string, object> cmdParams, ref string preSelect )
    {
      base.GetCustomReadSql( ref joinSql, ref whereClause, ref cmdParams, ref preSelect );

      // The text is added to the join of case reads: extension search data, the case's task guide,
      // at most one active case worker party and one active responsible unit party, and one chat
      // entry as LastNote. Each OUTER APPLY uses TOP 1, so a case yields one row even when several
      // parties or notes match. LastNote takes entries from type-1 chats on the case. It orders
      // them by the current user's seen value (a missing value sorts as 2), then by newest
      // timestamp.
      joinSql += @" left outer join ExtensionSearchData esd on esd.nodeId = F2Case.NodeId
                    OUTER APPLY ( SELECT TOP 1 * FROM TaskGuide WHERE TaskGuide.Id = (SELECT TaskGuide_Id FROM TaskGuideInstance WHERE CaseNodeId = F2Case.NodeId)) TaskGuide
                    OUTER APPLY ( SELECT TOP 1 * FROM  NodeParty caseWorkerParty WHERE caseWorkerParty.NodeId=f2case.Nodeid and caseWorkerParty.PartyType=@caseWorkerPartyType 
                                                                                          and caseWorkerParty.active = 1) caseWorkerParty
                    OUTER APPLY ( SELECT TOP 1 * FROM  NodeParty responsibleUnitParty WHERE responsibleUnitParty.NodeId=f2case.Nodeid and responsibleUnitParty.PartyType=@responsibleUnitPartyType 
                                                                                          and responsibleUnitParty.active = 1)  responsibleUnitParty
                    OUTER APPLY (SELECT TOP 1 
                                      ChatEntry.TimeStamp,
                                      Chat.Type ChatType,
                                      doc.docTitle ChatEntryCreator,
                                      ChatEntry.Text ChatText,
                                      cp.seen ChatSeen,
                                      chat.id ChatId
                                    FROM chat
                                    JOIN chatentry ON chatentry.chatid = chat.id
                                    JOIN doc              on Doc.id = ChatEntry.UserDocId
                                    OUTER APPLY (SELECT TOP 1 seen FROM chatparticipants WHERE chatparticipants.chatid = chat.id  AND chatparticipants.userdocid = @userdocid ORDER BY seen) cp
                                    WHERE 
                                      Chat.DossierId = f2case.Nodeid AND Chat.Type = 1
                                    ORDER BY (case when cp.seen is null then 2 else cp.seen end), ChatEntry.TimeStamp DESC
                                ) LastNote";
      // These supply the three parameters that the added join text refers to. A read using the
      // join without them would be missing those SQL variables.
      cmdParams["@userDocId"] = CurrentUserInformation.CurrentUserId;
      cmdParams["@caseWorkerPartyType"] = PartyType.CaseWorker;
      cmdParams["@responsibleUnitPartyType"] = PartyType.ResponsibleUnit;
    }

    public F2Case Read( long caseNodeId, bool useLock )
    {
      // Only NodeId is set on the key object. useLock is passed to Handler.Read unchanged, and the
      // result is null when no case is read.
      F2Case caseToRead = Handler.Read( new F2Case { NodeId = caseNodeId }, useLock );

      if( caseToRead != null )
      {
        // The CPR/CVR number is formatted with a hyphen, so callers get the display form and not
        // the stored form.
        caseToRead.CprCvrNumber = CPRUtility.AddCPRHyphen( caseToRead.CprCvrNumber );
      }

      return caseToRead;
    }
    /// <summary>
    /// Get count of active and non-deleted dossiers in case.
    /// </summary>
    /// <param name="caseNodeId"></param>
    /// <returns></returns>
    public int GetDossierCount(long caseNodeId)
    {
        DBHandler dbHandler = new DBHandler();
        // A case with no matching dossiers returns 0, because COUNT(*) always yields one row. The
        // case node id is bound as @param1.
        return (int)dbHandler.ExecuteScalar("Select count(*) from node join f2dossier on node.id=F2Dossier.nodeid where parentId=@param1 and deleted is null and ActiveVersion=1", caseNodeId);
    }

    public F2Case ReadWithoutNodeAccessChecks( long caseNodeId, bool useLock )
    {
      F2Case f2Case = null;

      // Read runs inside a callback so access checks on reads are skipped only for this call. The
      // result is passed out through the captured local.
      ExecuteWithoutNodeAccessOnReads( () =>
      {
        f2Case = Read( caseNodeId, useLock );
      } );

      return f2Case;
    }

    public List<F2Case> ReadFromIds( List<long> ids, string columnName, int defaultTopValue, string orderBy = null )
    {
      // Passes straight through to Handler. The results are not given CPR hyphen formatting,
      // unlike the other Read methods.
      return Handler.ReadFromIds( ids, columnName, defaultTopValue, orderBy );
    }

    public List<F2Case> Read( string whereClause, Dictionary<string, object> parameters )
    {
      // The where clause and parameters are given to Handler unchanged. Each returned case then
      // gets its CPR/CVR number hyphenated.
      List<F2Case> cases = Handler.Read( whereClause, parameters );

      foreach( F2Case f2Case in cases )
      {
        f2Case.CprCvrNumber = CPRUtility.AddCPRHyphen( f2Case.CprCvrNumber );
      }
      return cases;
    }

    public bool CaseExistsForUser( long caseNodeId )
    {
      Dictionary<string, object> parameters = new Dictionary<string, object>();
      parameters["@caseNodeId"] = caseNodeId;

      // ExistsWhere returns a count, so any value of 1 or more means the case was found.
      int count = Handler.ExistsWhere( "F2Case.NodeId=@caseNodeId", parameters );

      return count >= 1;
    }

    public long Create ( F2Case newCase )
    {
      // Handler.Create returns an object, cast here to the new case's long key.
      return (long)Handler.Create( newCase );
    }

    public void Update( F2Case f2case, List<KeyWord> keywords = null, string extensionData = null, IEnumerable<EnumTypeItem> actionCodes = null, List<EsdhParty> supplementaryParties = null )
    {
      // Handle keywords
      if( ( keywords != null ) )
      {
        var handler = new KeyWordHandler();
        handler.SetKeyWordList( f2case.NodeId, keywords );
        f2case.SetKeywordsDisplayTitle( keywords );
      }

      // Handle action codes
      if( actionCodes != null )
      {
        // Each chosen item becomes an ActionCode that carries only its EnumTypeItemId.
        // SaveActionCodes stores the set under the case node, and the names are then copied onto
        // the case for display.
        ActionCodeHandler.SaveActionCodes( actionCodes.Select( e => new ActionCode
          {
            EnumTypeItemId = e.Id
          } ), f2case.NodeId );

        f2case.SetActionCodeNames( actionCodes );
      }

      // Handle supplementary case workers
      if( supplementaryParties != null )
      {
          // updateCase: false is passed on to EsdhPartyHandler. The returned names are stored on
          // f2case, so the Handler.Update call below saves them with the rest of the row.
          f2case.SupplementaryCaseWorkerNames = SetSupplementaryParties(f2case.NodeId, supplementaryParties, updateCase: false);
      }

      // Update the case
      Handler.Update( f2case );

      // Handle extension data
      if( extensionData != null )
      {
        // Extension data is written only after the case row, keyed by the case node type, the node
        // id and the "CaseExtensionData" name.
        ExtensionDataHandler.CreateOrUpdate( (int)NodeTypes.EsdhCase, f2case.NodeId, "CaseExtensionData", extensionData );
      }

      // The updated-case event is raised last, after the row and extension data are saved. Callers
      // such as CloseCase therefore get this event before their own.
      PrivaVia.Utility.DomainEvents.Raise( new CaseUpdatedDomainEvent(CurrentUserInfo, f2case));
    }

    /// <summary>
    /// Returns null for a null list. Otherwise it expands distribution lists into their members,
    /// splits people from organisations, stores both groups and returns their names joined by "; ".
    /// For example, person P plus a list holding person Q and unit U becomes [P, Q, U]. That gives
    /// case workers [P, Q], units [U] and the names "P; Q; U".
    /// </summary>
    private string SetSupplementaryParties(long caseNodeId, List<EsdhParty> supplementaryCaseWorkers, bool updateCase = true)
    {
        string supplementaryCaseWorkerNames;
        if (supplementaryCaseWorkers == null)
        {
            supplementaryCaseWorkerNames = null;
        }
        else
        {
            if (supplementaryCaseWorkers.Any(scw => scw.IsDistributionList))
            {
                logger.Info("extracting DistributionList");

                var xSupplementaryCaseWorkers = new List<EsdhParty>();
                foreach (EsdhParty scw in supplementaryCaseWorkers)
                {
                    if (scw.IsDistributionList)
                    {
                        // DocId.Value requires every distribution-list entry to carry a DocId. A
                        // null DocId would throw here.
                        DistributionListService distributionListService = new DistributionListService();
                        List<EsdhParty> parties = distributionListService.ExpandDistributionList(scw.DocId.Value);
                        // Each expanded member takes the write-access flags of the list it came
                        // from and loses its FromDistributionListId link, so it is stored as an
                        // ordinary party.
                        parties.ForEach(p =>
                        {
                            p.FromDistributionListId = null;
                            p.WriteAccessToNode = scw.WriteAccessToNode;
                            p.DocumentWriteAccess = scw.DocumentWriteAccess;
                        });

                        xSupplementaryCaseWorkers.AddRange(parties);
                    }
                    else
                    {
                        xSupplementaryCaseWorkers.Add(scw);
                    }
                }
                // The caller's list is refilled in place. After this call it holds the expanded
                // members and not the distribution lists.
                supplementaryCaseWorkers.Clear(); supplementaryCaseWorkers.AddRange(xSupplementaryCaseWorkers);
                logger.Info("finish extracting DistributionList");
            }
            List<EsdhParty> supplementaryCaseWorkers2 = new List<EsdhParty>();
            List<EsdhParty> supplementaryUnits = new List<EsdhParty>();
            // Organisations become supplementary units and everything else becomes a supplementary
            // case worker. Each group is handed to its own EsdhPartyHandler call.
            foreach (EsdhParty sp in supplementaryCaseWorkers)
            {
                if (sp.IsOrganization)
                    supplementaryUnits.Add(sp);
                else
                    supplementaryCaseWorkers2.Add(sp);
            }

            EsdhPartyHandler.SetSupplementaryCaseWorkersForCase(caseNodeId, supplementaryCaseWorkers2, CurrentUserInfo, updateCase);
            EsdhPartyHandler.SetSupplementaryUnitsForCase(caseNodeId, supplementaryUnits, CurrentUserInfo, updateCase);
            // Case worker names come first and unit names after, in the order of the expanded
            // list.
            supplementaryCaseWorkerNames = StringUtility.Utility.Join("; ", supplementaryCaseWorkers2.Concat(supplementaryUnits).Select(p => p.Name));
        }

        return supplementaryCaseWorkerNames;
    }

    public void CloseCase( F2Case f2case )
    {
      // Close case, and implicitly close all its connected dossiers
      // Remember: All dossiers in a case are confidential, and we can see only our own dossiers (unless we have access rights)
      if( CaseStatusSemantics == F2Case.CaseStatusSemantics.Full )
      {
        // Dossiers are found through the normal dossier search, so only the ones that search
        // returns are closed.
        F2DossierSearchArguments searchArguments = F2DossierSearchArguments.ConstructEmpty( StandardSearch.NoStandardSearch );
        searchArguments.ParentId = f2case.NodeId; // Only show dossiers from this case
        searchArguments.Status = StatusTypesSearch.InProgress; // Only show active dossiers
        searchArguments.StatusTypeSearch = BaseDocumentTypesSearch.Dossiers; // Only show MyDossiers ("Mine sager")

        F2DossierHandler f2DossierHandler = new F2DossierHandler();

        // Int32.MaxValue keeps the search from capping the list, so every matching dossier is
        // closed.
        List<F2Dossier> dossiers = f2DossierHandler.Search( searchArguments, Int32.MaxValue ).Dossiers;

        // Close dossiers
        foreach( F2Dossier d in dossiers )
        {
          try
          {
            f2DossierHandler.CloseDossier( d );
          }
          catch( ValidationException ex )
          {
            // The first dossier that fails to close stops the whole operation. Its message is
            // wrapped with the case number and the dossier's title and document number.
            throw new ValidationException( _ ( "The case {0} could not be closed, because an error occured while trying to close the dossier '{1}' (with id nr {2}):\n\n{3}", f2case.F2CaseNumber, d.Title, d.DocumentNumber, ex.Message ) );
          }
        }

        // Also close outstanding requisitions
        searchArguments = F2DossierSearchArguments.ConstructEmpty( StandardSearch.NoStandardSearch );
        searchArguments.ParentId = f2case.NodeId; // Only show dossiers from this case
        searchArguments.IsRequisition = true; // All dossiers must be requisitions
        searchArguments.IsRequisitionCompleted = false; // All dossiers must be incomplete
        // A fresh argument set is built, so the InProgress and Dossiers filters from the first
        // search do not limit the requisition search.
        dossiers = f2DossierHandler.Search( searchArguments, Int32.MaxValue ).Dossiers;
        foreach( F2Dossier dossier in dossiers )
        {
          // Each incomplete requisition under the case is passed by node id to
          // CompleteOldRequisitionIfAny.
          f2DossierHandler.CompleteOldRequisitionIfAny(dossier.NodeId);
        }
      }

      f2case.Status = F2Case.CaseStatus.Closed;
      // Passing nulls means Update writes only the case row and raises its updated-case event. The
      // closed-case event then carries a fresh, unlocked Read of the stored case.
      Update( f2case, null, null, null );
      PrivaVia.Utility.DomainEvents.Raise( new CaseClosedDomainEvent(CurrentUserInfo,Read(f2case.NodeId,false)));
    }

    public void OpenCase( F2Case f2case )
    {
      // Opening does not touch the case's dossiers. It sets the status, saves through Update and
      // raises the opened-case event with the stored case.
      f2case.Status = F2Case.CaseStatus.Open;
      Update( f2case, null, null, null );
      PrivaVia.Utility.DomainEvents.Raise( new CaseOpenedDomainEvent(CurrentUserInfo,Read(f2case.NodeId,false)));
    }

    public List<F2Case> Search( F2DossierSearchArguments searchArguments, int maxResults )
    {
      // The DataTable rows are turned into F2Case objects by Handler, so the columns and CPR
      // formatting follow DataTableSearch.
      DataTable resultTable = DataTableSearch( searchArguments, maxResults );

      List<F2Case> searchResult = Handler.Read( resultTable.Rows );
      // Search-template values are fetched only when there are results and a template was used.
      if (searchResult.Any() && searchArguments.SearchTemplateSearchArgs != null)
      {
          var element = new SearchTemplatesParser().GetElement(searchArguments.SearchTemplateSearchArgs.SearchTemplateId);
          Dictionary<long, List<List<SearchTemplateSearchValue>>> valuesDict = element.GenerateValuesDict(searchResult.Select(c => c.NodeId), searchArguments.SearchTemplateSearchArgs);
          foreach (F2Case result in searchResult)
          {
              // Each case takes the first value list stored for its node and removes it. If the
              // same node appears twice, the second row gets the next list. For example, node 7
              // with [[a],[b]] gives [a] to the first row and [b] to the second.
              var templateValuesForNode = valuesDict[result.NodeId];
              var templateValuesToSet = templateValuesForNode.FirstOrDefault();
              result.SearchTemplateValues = templateValuesToSet;
              templateValuesForNode.Remove(templateValuesToSet);
          }
      }

      return searchResult;
    }
    public DataTable DataTableSearch(F2DossierSearchArguments searchArguments, int maxResults)
    {
      string searchListSql = null;
      SearchTemplateDefinition searchTemplate = null;
      Dictionary<string, object> parameters = new Dictionary<string, object>();
      F2DossierHandler dossierHandler = new F2DossierHandler();

      // The dossier handler builds the search list used to find cases, so it must skip access
      // checks whenever this handler does.
      if (DisableNodeAccessChecksOnReads)
        dossierHandler.DisableAccessChecksOnReads = true;

      if (searchArguments.SearchTemplateSearchArgs != null)
          searchTemplate = new SearchTemplatesParser().GetElement(searchArguments.SearchTemplateSearchArgs.SearchTemplateId);
      // The out argument replaces the parameters dictionary created above with the parameters that
      // the search-list SQL needs.
      searchListSql = dossierHandler.BuildSearchListForDossierQuery(searchArguments, true, -1, out parameters, searchTemplate);

      // Cases are found as the parents of the dossiers in @searchList, which the search-list SQL
      // passed to ReadTable supplies. Newest case node ids come first.
      string whereClause = " node.Id in (select parentId from @searchList)";
      string orderBy = "F2Case.nodeId desc";

      string preselect = null;
      string join = null;
      if (searchTemplate != null)
      {
          string extraWhere = " 1=1 ";
          foreach (SearchTemplateColumnDefinition column in searchTemplate.Columns)
          {
              // A column value containing a space is treated as an expression and wrapped in
              // parentheses. Otherwise it is read from the template alias. For template 4 and
              // column 2, "Amount" gives "[searchtemplate_4].[Amount] 4_2" and "a + b" gives "(a +
              // b) 4_2".
              string columnText = column.Value.Contains(" ") ? $"({column.Value}) {searchTemplate.Id}_{column.Id}" : $"[searchtemplate_{searchTemplate.Id}].[{column.Value}] {searchTemplate.Id}_{column.Id}";
              preselect += (string.IsNullOrWhiteSpace(preselect) ? "" : ", ") + columnText;

              SearchTemplateConditionValue conditionValue = searchArguments.SearchTemplateSearchArgs.ConditionValues.FirstOrDefault(cv => cv.Id == column.Id);
              // Only columns with a condition add SQL, and each condition is ANDed onto the " 1=1
              // " seed. With no conditions the filter is just 1=1.
              if (conditionValue != null && conditionValue.HasCondition())
              {
                  string conditionSQL = column.GetConditionSQL(conditionValue);
                  if (conditionSQL != null)
                      extraWhere += " and " + conditionSQL;
              }
          }
          // CROSS APPLY drops every case that has no template data row matching its NodeId and all
          // the conditions. This makes the template conditions filter the case list.
          join = $"cross apply (select * from {searchTemplate.DataSource} where {searchTemplate.Identity} = F2Case.NodeId and {extraWhere}) {"searchtemplate_" + searchTemplate.Id}";
      }

      // RECOMPILE is passed as the query hint, so the plan is built again for each set of search
      // parameters.
      DataTable caseDataTable = Handler.ReadTable(whereClause, parameters, maxResults, orderBy, preselect, searchListSql, false, false,
                                                  extraJoin: join,
                                                  queryHint: "RECOMPILE");
      // Apply formatting to CPR numbers
      if (caseDataTable.Columns.Contains("CprCvrNumber"))
      {
        foreach (DataRow dataRow in caseDataTable.Rows)
        {
            // Fix CPR number if relevant
            if (dataRow["CprCvrNumber"] is string)
                dataRow["CprCvrNumber"] = CPRUtility.AddCPRHyphen((string)dataRow["CprCvrNumber"]);
        }
      }

      // Log search arguments
      LogDB.WriteArchiveSearchArguments("CaseSearch: \"True\"; " + searchArguments.LogDescription(Extensions.ExtensionSearchDataHandler.SearchDataMapping.GetTransportObject()), CurrentUserInfo);

      return caseDataTable;
    }

    public F2Case ReadCaseByCaseNumber( string casenumber )
    {
      // A user without an authority can't be tied to a registration folder, so no lookup is made.
      if( !CurrentUserInfo.AuthorityId.HasValue )
      {
        return null;
      }

      long registrationOrganizationFolderNodeId = EsdhOrganization.GetRegistrationOrganizationFolderNodeId( CurrentUserInfo.AuthorityId.Value );
      Dictionary<string, object> caseParameters = new Dictionary<string, object>();
      caseParameters[ "@f2CaseNumber" ] = casenumber;
      caseParameters[ "@organizationFolderNodeId" ] = registrationOrganizationFolderNodeId;

      // The case number alone isn't enough. The case node must also sit directly under the
      // registration organisation folder of the user's authority.
      List<F2Case> caseList = Handler.Read( "F2CaseNumber = @f2CaseNumber and exists (select 1 from node where id=f2case.nodeid and node.parentId=@organizationFolderNodeId)", caseParameters );

      // A result is returned only for exactly one match. No match, or several matches, gives null.
      if( caseList.Count == 1 )
      {
        caseList[ 0 ].CprCvrNumber = CPRUtility.AddCPRHyphen( caseList[ 0 ].CprCvrNumber );
        return caseList[ 0 ];
      }

      return null;
    }

    public int AllocateDossierNumber( long caseNodeId )
    {
      F2Case esdhCase = null;

      int nextDossierNumber = 0;

      ExecuteWithoutNodeAccessOnReads( () =>
      {
        // Access checks are off for both the read and the update, and the read asks for a lock
        // before the counter changes.
        esdhCase = Read( caseNodeId, useLock: true );

        // The post-increment returns the current counter and leaves the next value on the case. A
        // counter of 5 returns 5 and saves 6.
        nextDossierNumber = esdhCase.NextF2DossierNumber++;

        ExecuteWithoutNodeAccessOnUpdates( () => Update( esdhCase ) );
      } );

      return nextDossierNumber;
    }

    public void SyncDossierNumberCounter( long caseNodeId )
    {
      // Sets the counter to one above the highest dossier number under the case, or to 1 when
      // there are none. With dossiers 1, 2 and 5 it becomes 6. There is no deleted filter, so
      // numbers of deleted dossiers still count.
      var updateSql = @"
        UPDATE F2Case 
           SET NextF2DossierNumber = 1 + 
            (
              SELECT ISNULL(MAX(F2DossierNumber), 0)
                FROM F2Dossier 
                JOIN Node ON Node.Id = F2Dossier.NodeId 
               WHERE ParentId = @caseNodeId
            )
         WHERE NodeId = @caseNodeId";

      DBHandler dbhandler = new DBHandler();

      System.Data.SqlClient.SqlCommand updateCmd = dbhandler.BuildCommand( updateSql );
      updateCmd.Parameters.AddWithValue( "@caseNodeId", caseNodeId );

      dbhandler.ExecuteNonQuery( updateCmd );
    }

    public F2Case.CaseStatus? GetStatus( long caseNodeId )
    {
      F2Case esdhCase = Read( caseNodeId, false );
      // A case that Read does not return gives null and not a status.
      return esdhCase == null ? (F2Case.CaseStatus?)null : esdhCase.Status;
    }

    public SuggestionsForNewCase GetSuggestionsForNewCase( long dossierNodeId )
    {
      // The title and keyword suggestions come from the given dossier, through the private helpers
      // at the end of this class.
      return new SuggestionsForNewCase()
      {
        Title = GetSuggestionForCaseTitle( dossierNodeId ),
        Keywords = GetSuggestionForCaseKeyword( dossierNodeId )
      };
    }

    public bool IsCaseUpdatedSince( int f2caseNodeid, DateTime updatedSince )
    {
      var lastUpdated = GetLastUpdated( f2caseNodeid );
      // A case with no stored last-updated time is treated as not existing.
      if( !lastUpdated.HasValue )
        throw new MissingResourceException( $"Case with id '{f2caseNodeid}' does not exist" );

      // The comparison is strict, so a case last updated exactly at updatedSince counts as not
      // updated.
      return lastUpdated > updatedSince;
    }
    public DateTime? GetLastUpdated( long f2caseNodeid )
    {
      DBHandler dbhandler = new DBHandler();

      var sql = @"select lastupdated 
                        from 
                          EsdhCaseBase 
                        where 
                          nodeId = @f2caseNodeid";

      var cmd = dbhandler.BuildCommand( sql );
      cmd.Parameters.AddWithValue( "@f2caseNodeid", f2caseNodeid );

      var dataSet = dbhandler.SqlQuery( cmd );
      // A missing data set, a missing table or no row for the node all give null.
      if( dataSet == null || dataSet.Tables.Count == 0 || dataSet.Tables[ 0 ].Rows.Count == 0 )
        return null;

      return (DateTime?)dataSet.Tables[ 0 ].Rows[ 0 ][ 0 ];
    }
    /// <summary>
    /// Returns the node id of the case holding the dossier of the given document, if any
    /// </summary>
    /// <param name="documentNodeId"></param>
    /// <returns></returns>
    public long? GetCaseNodeIdForDocument( long documentNodeId )
    {
      long? retId = null;

      // A document with no parent dossier gives null without looking further.
      long? dossierNodeId = new F2DossierHandler().NodeIdForParentDossierOfDocument( documentNodeId );

      if( dossierNodeId != null )
      {
        long caseNodeId = NodeHandler.ReadNodeParentId( dossierNodeId.Value );

        // The dossier's parent counts only if its node type is a case. A dossier under any other
        // node type gives null.
        if( NodeHandler.ReadNodeType( caseNodeId ) == NodeTypes.EsdhCase )
        {
          retId = caseNodeId;
        }
      }

      return retId;
    }

    // Returns dictionary of casenodeids => casenumbers. If no nodeId's return empty dictionary.
    internal Dictionary<long, string> GetCaseNumbers( IEnumerable<long> nodeIds )
    {
      var retVal = new Dictionary<long, string>();
      // Returning early avoids building an "IN (  )" list, which is not valid SQL.
      if ( !nodeIds.Any() )
        return retVal;

      DBHandler dbhandler = new DBHandler();

      // The ids are joined into the IN list text, so ids 3 and 8 give "IN ( 3,8 )". Ids with no
      // case row simply don't appear in the result.
      string getCaseNumbersSql = @"
SELECT [nodeId], [F2CaseNumber]
FROM [F2Case]
WHERE [nodeId] IN ( " + StringUtility.Utility.Join(",", nodeIds) + " )";

      var getCaseNumbersCmd = dbhandler.BuildCommand(getCaseNumbersSql);
      var getCaseNumbers = dbhandler.SqlQuery(getCaseNumbersCmd);

      foreach (DataRow row in getCaseNumbers.Tables[0].Rows)
        retVal[(long)row["nodeId"]] = (string)row["F2CaseNumber"];

      return retVal;
    }

    public List<F2Case> GetCasesFromJournalPlan(int journalPlanCode)
    {
      // The journal plan code is bound by position to @param1.
      return Handler.Read("JournalPlanCode = @param1", new object[] { journalPlanCode });
    }

    public F2Case Get(long caseNodeId)
    {
      // Passes straight to Handler.Get, without the CPR formatting that Read applies.
      return Handler.Get( caseNodeId );
    }

    public static List<long> GetLatestAddedCases( int docId )
    {
      // Takes the most recently updated cases that have a non-deleted dossier where docId is an
      // active case worker. The number taken comes from the suggestion settings. There is no
      // DISTINCT, so a case with several such dossiers can appear more than once.
      string ownedDositersCasesSql = $@"
select top {SuggestionServiceAppSettings.SuggestionDataSetSizeToUseFromDB} EsdhCaseBase.nodeid caseNodeId
  from EsdhCaseBase 
    join Node as DosiserNode on EsdhCaseBase.nodeId = DosiserNode.Parentid
  where DosiserNode.deleted is null AND DosiserNode.nodetype = {(int)NodeTypes.EsdhDossier} 
        AND exists (select top 1 * from nodeparty where nodeid=DosiserNode.Id and  docId = @docId AND PartyType = {(int)PartyType.CaseWorker} and active=1)
  order by lastUpdated desc
";

      DBHandler dbhandler = new DBHandler();

      var ownedDossiersCasesCmd = dbhandler.BuildCommand( ownedDositersCasesSql );
      ownedDossiersCasesCmd.Parameters.AddWithValue( "@docId", docId );

      var ownedDossierCases = dbhandler.SqlQuery( ownedDossiersCasesCmd );

      List<long> caseNodeIds = new List<long>();

      var casesTable = ownedDossierCases.Tables[ 0 ];
      foreach( DataRow casesRow in casesTable.Rows )
        caseNodeIds.Add( (long)casesRow[ "caseNodeId" ] );

      return caseNodeIds;
    }

    public static List<CorrespondanceDossierDTO> GetCorrespondanceDossiers( int docId )
    {
      // Returns every dossier node under a case in which the person (docId) is sender, receiver,
      // copy or blind copy on any child of that case. Sibling dossiers are therefore included too.
      string correspondanceDossierSql = $@"
select distinct(dossiernode.id) dossierNodeId, casenode.id caseNodeId from Node dossiernode 
  join Node casenode on dossiernode.parentid=casenode.id and casenode.nodetype={(int)NodeTypes.EsdhCase}
  where exists
    (
    select top 1 1 
	from NodeParty 
	where 
	  PartyType in ({(int)PartyType.Sender},{(int)PartyType.Receiver},{(int)PartyType.CopyTo},{(int)PartyType.BCCReceiver}) and
	  NodeParty.docId=@docId and
	  nodeId in (select id from Node where parentid=casenode.id) 
  )
OPTION (RECOMPILE)";

      DBHandler dbhandler = new DBHandler();

      var correspondanceDossierCmd = dbhandler.BuildCommand( correspondanceDossierSql );
      correspondanceDossierCmd.Parameters.AddWithValue( "@docId", docId );

      var correspondanceDossierDs = dbhandler.SqlQuery( correspondanceDossierCmd );

      List<CorrespondanceDossierDTO> correspondanceDossierDTOs = new List<CorrespondanceDossierDTO>();

      var correspondanceDossierTable = correspondanceDossierDs.Tables[ 0 ];
      foreach( DataRow dossierRow in correspondanceDossierTable.Rows )
      {
        // A row is kept only when both ids are present and are longs, so other rows are dropped
        // silently.
        if (dossierRow["dossierNodeId"] != DBNull.Value && dossierRow["dossierNodeId"] is long dossierNodeId && dossierRow["caseNodeId"] != DBNull.Value && dossierRow["caseNodeId"] is long caseNodeId)
          correspondanceDossierDTOs.Add( new CorrespondanceDossierDTO { DossierNodeId = dossierNodeId, CaseNodeId = caseNodeId } );

      }

      return correspondanceDossierDTOs;
    }

    public static List<CaseSuggestionDTO> GetRankedCorrespondanceCases( int docId )
    {
      // Groups correspondence-role party rows by case. cnt is the number of such rows and
      // maxActiveFrom is the latest activeFrom. For example, three rows across two dossiers of
      // case 10 give cnt 3. Rows whose node is not a dossier under a case fall out at the inner
      // join to the case node.
      string rankedCorrespondanceCasesSql = $@"
select * from
(
select Casenode.id nodeid, count(*)cnt, max (activeFrom) maxActiveFrom
from nodeparty 
  left loop join node dossiernode on dossiernode.id=nodeid and dossiernode.nodetype={(int)NodeTypes.EsdhDossier}
  join node casenode on casenode.id=dossiernode.parentid and casenode.nodetype={(int)NodeTypes.EsdhCase}
where
  docId=@docId and
  PartyType in ({(int)PartyType.Sender},{(int)PartyType.Receiver},{(int)PartyType.CopyTo},{(int)PartyType.BCCReceiver})
  group by casenode.id
)x
OPTION (RECOMPILE)";

      DBHandler dbhandler = new DBHandler();

      var rankedCorrespondanceCasesCmd = dbhandler.BuildCommand( rankedCorrespondanceCasesSql );
      rankedCorrespondanceCasesCmd.Parameters.AddWithValue( "@docId", docId );
      rankedCorrespondanceCasesCmd.Parameters.AddWithValue( "@rankingAlgStartDate", SuggestionServiceAppSettings.RankingAlgorithmStartDate.Value );

      var rankedCorrespondanceCases = dbhandler.SqlQuery( rankedCorrespondanceCasesCmd );

      List<CaseSuggestionDTO> caseSuggestionDTOs = new List<CaseSuggestionDTO>();

      var rankedCorrespondanceCasesTable = rankedCorrespondanceCases.Tables[ 0 ];
      foreach( DataRow dossierRow in rankedCorrespondanceCasesTable.Rows )
      {
        // cnt must be an int and maxActiveFrom a DateTime. Rows that fail either check are left
        // out of the ranking.
        if( dossierRow[ "nodeId" ] != DBNull.Value && dossierRow[ "nodeId" ] is long caseNodeId
          && dossierRow[ "maxActiveFrom" ] != DBNull.Value && dossierRow[ "maxActiveFrom" ] is DateTime activeFrom
            && dossierRow[ "cnt" ] != DBNull.Value && dossierRow[ "cnt" ] is int cnt
            )
        {
            caseSuggestionDTOs.Add( new CaseSuggestionDTO { NodeId = caseNodeId, LastCorrespondance = activeFrom, NumberOfCorrespondances = cnt });
        }
      }

      return caseSuggestionDTOs;
    }

    public static List<CaseSuggestionDTO> GetRankedDossierResponsibleCases(int docId)
    {
        // Same grouping as the correspondence ranking, but counting case-worker party rows, with
        // no active filter. The results are mapped to LastUsed and NumberOfTimesUsed.
        string rankedCorrespondanceCasesSql = $@"
select * from
(
select Casenode.id nodeid, count(*)cnt, max (activeFrom) maxActiveFrom
from nodeparty 
  left loop join node dossiernode on dossiernode.id=nodeid and dossiernode.nodetype={(int)NodeTypes.EsdhDossier}
  join node casenode on casenode.id=dossiernode.parentid and casenode.nodetype={(int)NodeTypes.EsdhCase}
where
  docId=@docId and
  PartyType = {(int)PartyType.CaseWorker}
  group by casenode.id
)x
OPTION (RECOMPILE)";

        DBHandler dbhandler = new DBHandler();

        var rankedCorrespondanceCasesCmd = dbhandler.BuildCommand(rankedCorrespondanceCasesSql);
        rankedCorrespondanceCasesCmd.Parameters.AddWithValue("@docId", docId);
        rankedCorrespondanceCasesCmd.Parameters.AddWithValue("@rankingAlgStartDate", SuggestionServiceAppSettings.RankingAlgorithmStartDate.Value);

        var rankedCorrespondanceCases = dbhandler.SqlQuery(rankedCorrespondanceCasesCmd);

        List<CaseSuggestionDTO> caseSuggestionDTOs = new List<CaseSuggestionDTO>();

        var rankedCorrespondanceCasesTable = rankedCorrespondanceCases.Tables[0];
        foreach (DataRow dossierRow in rankedCorrespondanceCasesTable.Rows)
        {
            if (dossierRow["nodeId"] != DBNull.Value && dossierRow["nodeId"] is long caseNodeId
              && dossierRow["maxActiveFrom"] != DBNull.Value && dossierRow["maxActiveFrom"] is DateTime activeFrom
                && dossierRow["cnt"] != DBNull.Value && dossierRow["cnt"] is int cnt
                )
            {
                caseSuggestionDTOs.Add(new CaseSuggestionDTO { NodeId = caseNodeId, LastUsed = activeFrom, NumberOfTimesUsed = cnt });
            }
        }

        return caseSuggestionDTOs;
    }

    public static List<CaseSuggestionDTO> GetRankedCreatedCases(int docId)
    {
        // Every case created by docId is listed, newest first. Each one counts as a single use
        // dated at its creation.
        string rankedCorrespondanceCasesSql = @"
select parentnode.id nodeid, EsdhCaseBase.createdDate 
from Node parentnode 
 join EsdhCaseBase on parentnode.id=EsdhCaseBase.nodeId and createdBy = @docId
order by createddate desc
";
        DBHandler dbhandler = new DBHandler();

        var rankedCorrespondanceCasesCmd = dbhandler.BuildCommand(rankedCorrespondanceCasesSql);
        rankedCorrespondanceCasesCmd.Parameters.AddWithValue("@docId", docId);

        var rankedCorrespondanceCases = dbhandler.SqlQuery(rankedCorrespondanceCasesCmd);

        List<CaseSuggestionDTO> caseSuggestionDTOs = new List<CaseSuggestionDTO>();

        var rankedCorrespondanceCasesTable = rankedCorrespondanceCases.Tables[0];
        foreach (DataRow dossierRow in rankedCorrespondanceCasesTable.Rows)
        {
            if (dossierRow["nodeId"] != DBNull.Value && dossierRow["nodeId"] is long caseNodeId
              && dossierRow["createdDate"] != DBNull.Value && dossierRow["createdDate"] is DateTime createdDate)
            {
                caseSuggestionDTOs.Add(new CaseSuggestionDTO { NodeId = caseNodeId, LastUsed = createdDate, NumberOfTimesUsed = 1 });
            }
        }

        return caseSuggestionDTOs;
    }

    public void SetCaseGuid( long caseNodeId, Guid caseGuid )
    {
      // Only CaseGuid is written, straight through DBHandler, so none of the keyword, party or
      // event steps in Update run.
      var sql = "UPDATE F2Case SET CaseGuid = @caseGuid WHERE NodeId = @caseNodeId";

      DBHandler dbhandler = new DBHandler();
      var cmd = dbhandler.BuildCommand( sql );
      cmd.Parameters.AddWithValue( "@caseNodeId", caseNodeId );
      cmd.Parameters.AddWithValue( "@caseGuid", caseGuid );
      dbhandler.ExecuteNonQuery( cmd );
    }

    public bool CaseTitleExistsForUser( string title, bool onlyOpenCases )
    {
      DBHandler dbhandler = new DBHandler();

      // The title must match exactly and the user must have read rights on the case through
      // dbo.AccessRights for their staff id. Title and staff id are bound as @param1 and @param2.
      string sql = @"select top 1 1 from EsdhCaseBase where title = @param1
 and exists (select 1 from dbo.AccessRights(EsdhCaseBase.nodeId, @param2) where [read] = 1)";
      if( onlyOpenCases )  // Real open case only
        sql += " and status = 0";
      var dt = dbhandler.SqlQuery( sql, new object[] { title, CurrentUserInfo.StaffId } ).Tables[ 0 ];

      return dt.Rows.Count > 0;
    }

    private string GetSuggestionForCaseTitle( long dossierNodeId )
    {
      string suggestion = null;

      F2DossierHandler dossierHandler = new F2DossierHandler();
      var dossier = dossierHandler.Read( dossierNodeId );

      if( dossier != null )
      {
        var relatedDossierInfos = dossierHandler.GetRelatedDossierInfo(dossier, true, false, false, false, false, false, false, true);
        if( relatedDossierInfos != null && relatedDossierInfos.Any() )
        {
          // Suggests the title of the related dossier with the lowest document number, but only if
          // that number is lower than this dossier's. Dossier 120 with related 95 and 130 gets the
          // title of 95. With only 130 related, it gets null.
          var relatedDossierInfo = relatedDossierInfos.OrderBy( d => d.DocumentNumber ).FirstOrDefault();
          if(relatedDossierInfo != null && relatedDossierInfo.DocumentNumber<dossier.DocumentNumber)
               suggestion = relatedDossierInfo.DossierTitle;
        }
      }

      return suggestion;
    }

    private List<KeyWord> GetSuggestionForCaseKeyword( long dossierNodeId )
    {
      // Keywords are suggested only when copying to cases is enabled. Otherwise, and when the
      // dossier has no keyword list, the result is null.
      if( CaseHandler.CopyKeywordToCase )
      {
        KeyWordHandler keywordHandler = new KeyWordHandler();
        var keywords = keywordHandler.Read( dossierNodeId );

        if( keywords != null )
        {
          // When a case may hold only one keyword, just the first of the dossier's keywords is
          // suggested.
          return CaseHandler.MaxOneKeywordOnCase ? keywords.Take(1).ToList() : keywords;
        }
      }

      return null;
    }

    /// <summary>
    /// Reads the cases with the given node ids.
    /// </summary>
    public List<F2Case> ReadFromIds( List<long> ids, string OrderBy = null )
    {
      // Looks up by the F2Case.NodeId column, with 0 as the default top value.
      return ReadFromIds( ids, "F2Case.NodeId", 0, OrderBy );
    }
  }
}
