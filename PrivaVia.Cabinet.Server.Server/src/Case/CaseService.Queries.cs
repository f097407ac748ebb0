/*
 * Serves the read side of case handling and the helpers used when cases are created or updated. It
 * covers involved and supplementary parties, case and dossier party lists, action codes, preview
 * and mouse-over data, the data for a new-case dialog, and lookup by case GUID. Most public reads
 * first check the current user's read access through AccessHandler and throw AccessDeniedException
 * if it fails. Involved-party reads hand out a LastUpdated value with milliseconds truncated, and
 * updates compare it against the stored case through CheckLastUpdated to reject stale writes. For
 * CPR subscriptions, a raw SQL query collects numbers, a second method validates them and strips
 * hyphens, and CPRSubscriptionServiceDiff compares the result with the already subscribed set.
 */
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using PrivaVia.Cabinet.Server.Server.Extensions;
using System.Linq;
using PrivaVia;
using PrivaVia.CPR;
using PrivaVia.Cabinet.Server.Server.CaseTemplates;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using static PrivaVia.Product.F2.Common.EsdhPartySearchArguments;
using static PrivaVia.Product.F2.Common.NodeAccess;
using PushService.Common;
using PrivaVia.Cabinet.Server.Server.CPR;
using PrivaVia.Cabinet.Server.Server.EnumType;
using PrivaVia.Cabinet.Server.Server.License;
using PrivaVia.Cabinet.Server.Server.ProgressCodes;
using PrivaVia.Cabinet.Server.Server.TaskManagement;
using PrivaVia.F2.UIRules.TaskManagement;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.Utility;
using CuttingEdge.Conditions;
using Ramone;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideFields;
using PrivaVia.F2.UIRules;
using PrivaVia.Product.F2.Common.Cases;
using PrivaVia.Product.F2.Common.CaseTemplates;
using PrivaVia.Product.F2.Common.EnumType;
using PrivaVia.Product.F2.Common.Extensions;
using PrivaVia.Product.F2.Common.OutputManager;
using static PrivaVia.Product.F2.Common.RolePrivilege;
using PrivaVia.Cabinet.Server.Server.F2.Calendar;
using static PrivaVia.Product.F2.Common.F2Dossier;
using Macaroons;
using System.Security.Policy;
using Antlr4.StringTemplate;
// ReSharper disable RedundantJumpStatement

namespace PrivaVia.Cabinet.Server.Server.Case
{
#pragma warning disable S125

    public partial class CaseService
    {
        /// <summary>
        /// Returns the case's involved parties with a timestamp that the client echoes back to
        /// SetCaseInvolvedParties. When lastUpdated is omitted, the case's stored last-updated time
        /// is used, or the current time if none is stored.
        /// </summary>
        public CaseInvolvedPartiesDTO GetCaseInvolvedParties(long caseNodeId, DateTime? lastUpdated = null)
        {
            if (!AccessHandler.AccessRightRead(caseNodeId, CurrentUserInfo)) throw new AccessDeniedException(_("You do not have access to the case."));

            // A supplied timestamp is used unchanged; only the looked-up value is truncated here.
            if (lastUpdated == null)
            {
                lastUpdated = CaseHandler.GetLastUpdated(caseNodeId) ?? DateTime.Now;
                // Truncating milliseconds matches CheckLastUpdated, which truncates both sides
                // before comparing, so an echoed value is never seen as older.
                lastUpdated = lastUpdated.Value.TruncateMilliseconds();
            }

            return new CaseInvolvedPartiesDTO
            {
                Parties = EsdhPartyHandler.GetInvolvedParties(caseNodeId, CurrentUserInfo),
                LastUpdated = lastUpdated.Value,
                CaseNodeId = caseNodeId
            };
        }

        /// <summary>
        /// Returns null unless the stored timestamp is newer than the client's. Example: stored
        /// 10:00:05.700 truncates to 10:00:05; a client holding 10:00:05 gets null, while a client
        /// holding 10:00:04 gets a fresh DTO stamped 10:00:05.
        /// </summary>
        public CaseInvolvedPartiesDTO GetCaseInvolvedPartiesIfUpdated(long caseNodeId, DateTime lastUpdated)
        {
            if (!AccessHandler.AccessRightRead(caseNodeId, CurrentUserInfo)) throw new AccessDeniedException(_("You do not have access to the case."));

            DateTime? actualLastUpdated = (CaseHandler.GetLastUpdated(caseNodeId) ?? DateTime.Now).TruncateMilliseconds();
            // Passing the already computed timestamp means the overload skips its own last-updated
            // lookup.
            if (actualLastUpdated.Value > lastUpdated) return GetCaseInvolvedParties(caseNodeId, actualLastUpdated.Value);
            else return null;
        }

        /// <summary>
        /// Combines the additional caseworkers and additional units for a readable case into one
        /// array.
        /// </summary>
        public EsdhParty[] GetAdditionalCaseworkers(long caseNodeId)
        {
            if (!AccessHandler.AccessRightRead(caseNodeId, CurrentUserInfo))
                throw new AccessDeniedException(_("You do not have access to the case."));

            List<EsdhParty> caseworkers = EsdhPartyHandler.GetAdditionalCaseWorkers(caseNodeId, CurrentUserInfo);
            List<EsdhParty> resposibles = EsdhPartyHandler.GetAdditionalUnits(caseNodeId, CurrentUserInfo);
            // Union keeps caseworkers first, then units, and drops any party that compares equal
            // to one already added.
            return caseworkers.Union(resposibles).ToArray();
        }

        /// <summary>
        /// Each id goes through the single-case overload, which makes its own access check. One
        /// inaccessible case therefore throws and no partial list is returned.
        /// </summary>
        public List<CaseInvolvedPartiesDTO> GetCaseInvolvedParties(List<long> caseNodeIds)
        {
            var result = new List<CaseInvolvedPartiesDTO>();

            foreach (var caseNodeId in caseNodeIds)
            {
                result.Add(GetCaseInvolvedParties(caseNodeId));
            }

            return result;
        }

        /// <summary>
        /// Reads the case and checks the caller's timestamp before checking write access. A stale
        /// timestamp therefore fails with the concurrency message even for a user without write
        /// rights.
        /// </summary>
        public void SetCaseInvolvedParties(long caseNodeId, List<EsdhParty> involvedParties, DateTime previousLastUpdated)
        {
            F2Case existingCase = ProtectedRead(caseNodeId);
            CheckLastUpdated(previousLastUpdated, existingCase);

            if (!AccessHandler.AccessRightWrite(caseNodeId, CurrentUserInfo)) throw new AccessDeniedException(_("You do not have access to the case."));

            // The party cache for the case is cleared after saving, so the next party read for
            // this case does not return the pre-save list.
            EsdhPartyHandler.SetInvolvedPartiesForCase(caseNodeId, involvedParties, CurrentUserInfo);
            EsdhPartyHandler.ClearCache(caseNodeId);
        }

        /// <summary>
        /// Returns parties keyed by node id as a string: the case itself first, then each of its
        /// dossiers, each entry tagged as Case or Dossier with its title and number.
        /// </summary>
        public GetCaseAndDossierPartiesDTO GetCaseAndDossierParties(GetCaseAndDossierPartiesArgs args)
        {
            Condition.Requires(args, nameof(args)).IsNotNull();

            var dict = new Dictionary<string, CaseAndDossierInvolvedParties>();

            // The case is read without the node read-right check, and related parties are fetched
            // with the same false flag for the case and for every dossier.
            F2Case f2Case = ProtectedRead(args.CaseNodeId, checkNodeReadRight: false);
            List<EsdhParty> parties = EsdhPartyHandler.GetRelatedParties(args.CaseNodeId, CurrentUserInfo, false);
            dict.Add(args.CaseNodeId.ToString(), new CaseAndDossierInvolvedParties
            {
                Parties = parties,
                CaseOrDossierTitle = f2Case.Title,
                CaseOrDossierId = f2Case.F2CaseNumber,
                CaseOrDossier = CaseOrDossier.Case
            });

            // int.MaxValue is passed as the limit so that the list is not cut off.
            List<F2DossierListEntry> dossiers = DossierHandler.GetCaseDossierList(args.CaseNodeId, int.MaxValue);
            foreach (long nodeId in dossiers.Select(cd => cd.NodeId))
            {
                F2Dossier dossier = DossierHandler.Read(nodeId);
                parties = EsdhPartyHandler.GetRelatedParties(nodeId, CurrentUserInfo, false);
                dict.Add(nodeId.ToString(), new CaseAndDossierInvolvedParties
                {
                    Parties = parties,
                    CaseOrDossierTitle = dossier.Title,
                    CaseOrDossierId = dossier.DocumentNumber.ToString(),
                    CaseOrDossier = CaseOrDossier.Dossier
                });
            }

            return new GetCaseAndDossierPartiesDTO
            {
                CaseAndDossierInvolvedParties = new XmlSerializableDictionaryWrapper<CaseAndDossierInvolvedParties>(dict)
            };
        }

        /// <summary>
        /// A case counts as readable exactly when Read returns an object; a null result means not
        /// found or not readable.
        /// </summary>
        public bool CanRead(long caseNodeId)
        {
            return Read(caseNodeId) != null;
        }

        public List<int> GetActionCodes(long caseNodeId)
        {
            ActionCodeHandler ach = new ActionCodeHandler();
            return ach.GetActionCodeEnumTypeItemIds(caseNodeId);
        }

        /// <summary>
        /// Each action code is mapped to its enum type item, and codes whose item id resolves to
        /// nothing are silently dropped.
        /// </summary>
        public List<EnumTypeItemInfo> GetActionCodesAsEnumTypeInfo(long caseNodeId)
        {
            var ach = new ActionCodeHandler();
            var enumTypeItemsHandler = new EnumTypeItemInfoHandler();
            return ach.GetActionCodesForNode(caseNodeId).Select(a => enumTypeItemsHandler.GetItemById(a.EnumTypeItemId)).Where(e => e != null).ToList();
        }

        /// <summary>
        /// Selects distinct organization CVR values, exposed as CPRNumber, from active node parties
        /// of party type 14 on nodes that are neither deleted nor binned. Only values longer than 9
        /// characters are kept.
        /// </summary>
        public List<CPRWrapper> GetAllCPRNumbersFromInvolvedPartiesOnOpenAndRecentlyClosedCases()
        {
            var handler = new GenericHandler<CPRWrapper>();
            var query =
                @"
        	select distinct organizationCVRNumber CPRNumber
              from 
	              F2Case 
	              join 
		              NodeParty on F2Case.nodeId = NodeParty.nodeId 
	              join 
		              Organization on docId = organizationId 
	              join 
		              EsdhCaseBase on F2Case.nodeId=EsdhCaseBase.nodeId
	              join 
		              Node on F2Case.nodeId=Node.id
              where NodeParty.PartyType=14 and NodeParty.Active=1 and docId is not null and organizationCVRNumber is not null and 
	              LEN(organizationCVRNumber) > 9 and Node.deleted is null and Node.BinnedDate is null";
            // When this setting is on, only cases with status 0, or closed within the configured
            // window ending now, contribute numbers.
            if (CPRSubscriptionOutAppSettings.DoNotSubscribeToPartiesOnCasesClosedForSomeTime)
            {
                // The window is turned into milliseconds and negated so that dateadd moves back
                // from getdate(). Example: a one-hour window gives 3600000, and the appended
                // clause becomes dateadd(ms, -3600000, getdate()).
                int milliSecondsOfHowLongCasesShouldBeClosedBeforeNotSubscribingToParties =
                    (int)CPRSubscriptionOutAppSettings.HowLongCasesShouldBeClosedBeforeNotSubscribingToParties.Value.
                        TotalMilliseconds;
                int negMilliSecondsOfHowLongCasesShouldBeClosedBeforeNotSubscribingToParties =
                    milliSecondsOfHowLongCasesShouldBeClosedBeforeNotSubscribingToParties * -1;
                query +=
                    $@" and (EsdhCaseBase.[status] = 0 or closedDate between dateadd(ms, {negMilliSecondsOfHowLongCasesShouldBeClosedBeforeNotSubscribingToParties}, getdate()) and getdate())";
            }

            return handler.ReadFromRawSql(query, null, 120);
        }

        /// <summary>
        /// Drops values that fail the CPR validity check, including null and wrong-length ones. The
        /// remaining values are stored without hyphens, so the same number written with and without
        /// a hyphen ends up as one entry.
        /// </summary>
        public HashSet<string> GetListOfCPRNumbersFromInvolvedPartiesOnOpenAndRecentlyClosedCases()
        {
            HashSet<string> ret = new HashSet<string>();
            List<CPRWrapper> involvedCPRNumbersFromOpenCases = GetAllCPRNumbersFromInvolvedPartiesOnOpenAndRecentlyClosedCases();
            foreach (var cprNumber in involvedCPRNumbersFromOpenCases)
            {
                if (CPRCVRUtility.IsValidCprNumberWithNullAndLengthCheck(cprNumber.CPRNumber)) ret.Add(CPRUtility.StripCPRHyphen(cprNumber.CPRNumber));
            }
            return ret;
        }

        /// <summary>
        /// Computes the set difference in both directions. Example: subscribed {A, B} and involved
        /// {B, C} give A to delete and C to add; B is left untouched.
        /// </summary>
        public CPRNumbersForSubscriptionServiceDTO CPRSubscriptionServiceDiff(HashSet<string> subscribedCPRNumbers, HashSet<string> involvedCPRNumbers)
        {
            CPRNumbersForSubscriptionServiceDTO ret = new CPRNumbersForSubscriptionServiceDTO();

            foreach (var cpr in subscribedCPRNumbers)
            {
                if (!involvedCPRNumbers.Contains(cpr)) ret.CPRNumbersToBeDeleted.Add(cpr);
            }
            foreach (string cpr in involvedCPRNumbers)
            {
                if (!subscribedCPRNumbers.Contains(cpr)) ret.CPRNumbersToBeAdded.Add(cpr);
            }
            return ret;
        }
        /// <summary>
        /// Extracts every base merge field of the case and keeps only those named in
        /// casePropertiesList, formatting each with that property's Format. ToDictionary throws if
        /// two display properties share a name.
        /// </summary>
        public StringsKeyValuePair[] GetFilteredCaseInfo(F2Case f2case, IList<DisplayFieldProperty> casePropertiesList)
        {
            // Passes case.NodeId to the access check, so the supplied case object must carry its
            // real node id.
            VerifyAccessToCase(f2case.NodeId, AccessTypeEnum.Read); //Throws exception if access is denied
            
            CaseMergeDataExtractor extractor = new CaseMergeDataExtractor();
            Dictionary<string, DisplayFieldProperty> casePropertiesLookup = casePropertiesList.ToDictionary(dfp => dfp.Name);
            
            Hashtable extractedDataHash = extractor.ExtractBaseCaseMergeData(f2case, "", "", false);  
            return extractedDataHash.Cast<DictionaryEntry>()
                 .Where(entry => casePropertiesLookup.ContainsKey((string) entry.Key))
                .Select(entry => new StringsKeyValuePair((string) entry.Key, ConvertMergeDataToString(entry.Value, casePropertiesLookup[entry.Key.ToString()].Format, entry.Key.ToString(), f2case.NodeId))).ToArray();
        }

        /// <summary>
        /// Returns an empty string for null. A non-empty format is applied as a composite format
        /// item; for example, format "dd-MM-yyyy" on a DateTime yields "05-03-2021".
        /// </summary>
        private string ConvertMergeDataToString(object data, string format, string key, long caseNodeId)
        {
            if (data == null)
                return "";

            if (!string.IsNullOrEmpty(format))
            {
                try
                {
                    return string.Format("{0:" + format + "}", data);
                }
                catch (FormatException ex)
                {
                    // Rethrows with the field key and case id so that a bad format configured for
                    // a task guide can be traced back to its source.
                    throw new FormatException($"Could not use format '{format}' for case info '{key}' for taskguide for case '{caseNodeId.ToString()}'.", ex);
                }
            }
            // Without a format, DateTime values use the current culture's short date; all other
            // values use ToString.
            if (data.GetType() == typeof(DateTime))
                return ((DateTime) data).ToShortDateString();
            return data.ToString();
        }

        /// <summary>
        /// Reads the case and then fills in the party and keyword data through SetCasePreviewData.
        /// </summary>
        public CasePreviewDTO GetCasePreview(CasePreviewArgs args)
        {
            var dto = new CasePreviewDTO();
            dto.Case = CaseHandler.Read(args.CaseNodeId, false);
            SetCasePreviewData(args, dto);
            return dto;           
        }
        /// <summary>
        /// Supplementary parties are collected as additional caseworkers, then additional units,
        /// then approvers, in that order and without removing duplicates.
        /// </summary>
        public void SetCasePreviewData(CasePreviewArgs args, CasePreviewDTO dto)
        {
            // Additional parties
            var supplementaryParties = new List<EsdhParty>();
            supplementaryParties.AddRange(EsdhPartyHandler.GetAdditionalCaseWorkers(args.CaseNodeId, CurrentUserInfo));
            supplementaryParties.AddRange(EsdhPartyHandler.GetAdditionalUnits(args.CaseNodeId, CurrentUserInfo));
            supplementaryParties.AddRange(EsdhPartyHandler.GetApprovers(args.CaseNodeId, CurrentUserInfo));

            //Responsible
            dto.ResponsibleParty = EsdhPartyHandler.GetResponsible(args.CaseNodeId, CurrentUserInfo);

            //Caseworkers
            dto.SupplementaryParties = supplementaryParties;

            //Persons aded as security groups
            dto.SecurityGroupsAsParties = EsdhPartyHandler.GetPartiesFromNodeAccessList(NodeAccessHandler.GetSecurityGroups(args.CaseNodeId, false, CurrentUserInfo), CurrentUserInfo);

            // Case parties
            dto.CaseParties = EsdhPartyHandler.GetInvolvedParties(args.CaseNodeId, CurrentUserInfo);

            // Keywords
            dto.KeyWords = new KeyWordHandler().Read(args.CaseNodeId).ToArray();
        }
        /// <summary>
        /// Each part of the result is filled only when its input applies: suggestions need a
        /// current dossier, the organization needs a selected membership, and templates and sender
        /// suggestions need the case-template license. Progress codes, task guides and the favorite
        /// security group are always set.
        /// </summary>
        public GetNewF2CaseDataDTO GetNewF2CaseData(GetNewF2CaseDataArgs args)
        {
            Condition.Requires(args, nameof(args)).IsNotNull();
            
            GetNewF2CaseDataDTO retVal = new GetNewF2CaseDataDTO();

            if (args.CurrentDossierNodeId != null)
            {
                retVal.SuggestionsForNewCase = CaseHandler.GetSuggestionsForNewCase((long)args.CurrentDossierNodeId);
            }

            if (CurrentUserInfo.SelectedMembershipId != null)
            {
                retVal.OrganizationByMembershipId = EsdhPartyHandler.GetOrganizationByMembershipId((int)CurrentUserInfo.SelectedMembershipId, CurrentUserInfo);
            }
            if ((new LicenseService().LicenseInformation.CaseTemplatesLicensed))
            {
                retVal.CaseTemplates = CaseTemplatesService.GetCaseTemplates(new GetCaseTemplatesArgs());
                // Senders are listed in the order of SenderDocIds. A doc id with no matching party
                // adds a null entry, and a repeated doc id adds the same party again.
                if (args.SenderDocIds?.Any() == true)
                {
                    var senderParties = EsdhPartyHandler.GetParties(args.SenderDocIds, CurrentUserInfo);
                    var suggestedSenderParties = new List<EsdhParty>();
                    foreach (int docId in args.SenderDocIds)
                    {
                        suggestedSenderParties.Add(senderParties.FirstOrDefault(p => p.DocId == docId));
                    }
                    retVal.SuggestedSendersForCaseTemplates = suggestedSenderParties;
                }
            }

            retVal.ProgressCodes = ProgressCodeHandler.GetProgressCodes(false);
            retVal.TaskGuides = TaskManagementService.GetAvailableTaskGuides();
            retVal.SecurityGroup = GetFavoriteSecurityGroupAsEsdhParty();
            return retVal;
        }

        /// <summary>
        /// Gets a case based on the supplied Guid
        /// </summary>
        /// <param name="caseGuid"></param>        
        /// <param name="disableAccessChecks"></param>
        /// <returns>Either a F2Case or null if no case with the supplied Guid was found</returns>
        public F2Case ReadByCaseGUID(Guid caseGuid, bool disableAccessChecks = false)
        {
            // Bypassing access checks uses a new CaseHandler instance, so the shared CaseHandler
            // keeps its own access-check setting.
            CaseHandler caseHandler = disableAccessChecks
                ? new CaseHandler
                {
                    DisableNodeAccessChecksOnReads = true
                }
                : CaseHandler;

            var parameters = new Dictionary<string, object>
            {
                {"@caseGuid", caseGuid}
            };

            return caseHandler.Read("F2Case.CaseGUID = @caseGuid", parameters).FirstOrDefault();
        }

        /// <summary>
        /// The responsible party is fetched before the case is read, so it is still returned when
        /// the case read yields null and AccessToCase is false.
        /// </summary>
        public CaseInfoForMouseOver GetCaseInfoForMouseOver(long nodeid)
        {
            EsdhParty responsible = EsdhPartyHandler.GetResponsible(nodeid, CurrentUserInfo);
            F2Case @case = CaseHandler.Read(nodeid, false);
            if (@case == null) return new CaseInfoForMouseOver {Responsible = responsible, AccessToCase = false};

            // The creator is looked up among active parties by the case's CreatedByUserId, with at
            // most one result. Creator stays null when the search returns nothing.
            EsdhParty creator = EsdhPartyHandler.Search(new EsdhPartySearchArguments
            {
                ActiveFilter = EsdhPartySearchArguments.ActiveFilterType.Active,
                MembershipSelection = EsdhPartySearchArguments.UserMembershipSelectionType.PickOne,
                PartyDocIds = new List<int> { @case.CreatedByUserId }
            }, 1, CurrentUserInfo)?.FirstOrDefault();
            return new CaseInfoForMouseOver { AccessToCase = true, Responsible = responsible, Creator = creator };
        }
        /// <summary>
        /// Returns null both when no template has the given title and when building the arguments
        /// or creating the case throws; such exceptions are only logged as a warning.
        /// </summary>
        public F2Case CreateCaseFromCaseTemplateAndDossier(string caseTemplateTitle, F2Dossier dossier = null)
        {
            CaseTemplateDTO caseTemplate = CaseTemplatesService.GetCaseTemplateByTitle(caseTemplateTitle);
            if (caseTemplate == null)
            {
                return null;
            }

            F2Case createdCase = null;
            try
            {
                CreateCaseArgs args = CreateCaseArgsFromCaseTemplateAndDossier(caseTemplate, dossier);
                createdCase = CreateCase(args);
            }
            catch (Exception ex)
            {
                logger.WarnFormat("An error occured when creating a case for template '" + caseTemplateTitle + "', message: " + ex.Message);
            }

            return createdCase;
        }

        /// <summary>
        /// Generates next case number to be used by CreateCase(F2Case f2Case)
        /// </summary>
        /// <param name="organizationFolderNodeId"></param>
        /// <returns>The allocated case number</returns>
        private string GetNextCaseNumber(long organizationFolderNodeId)
        {
            // A separate sequence is named for each calendar year and each organization folder.
            // Example: sequence value 17 in year Y gives the case number "Y - 17".
            var currentYear = DateTime.Now.Year.ToString();
            var sequenceName = "CaseNumber" + currentYear;
            long number = DbSequenceHandler.AllocateWithCreateSequenceNumber(organizationFolderNodeId, sequenceName);
            return $"{currentYear} - {number}";
        }

        /// <summary>
        /// Throws AccessDeniedException, naming the user and the required privilege, unless the
        /// current user holds the CaseCreator privilege.
        /// </summary>
        private void CheckPriviligeForCreate()
        {
            if (!RolePrivilegeHandler.HasUserPrivilege(PrivilegeTypeType.CaseCreator))
                throw new AccessDeniedException(
                    _("The user {0} is not allowed to create cases.\nCreating a case requires the privilege '{1}'.",
                        CurrentUserInfo.Username, PrivilegeTypeType.CaseCreator));
        }
        /// <summary>
        /// Skips null parties and parties whose CVRCPR is empty or fails CPR validation, and strips
        /// the hyphen from the rest.
        /// </summary>
        private List<string> ExtractCPRNumbers(CaseInvolvedPartiesDTO involvedParties)
        {
            List<string> ret = new List<string>();
            foreach (EsdhParty party in involvedParties.Parties)
            {
                if (party != null && !string.IsNullOrEmpty(party.CVRCPR) && CPRCVRUtility.IsValidCprNumber(party.CVRCPR))
                {
                    ret.Add(CPRUtility.StripCPRHyphen(party.CVRCPR));
                }
            }
            return ret;
        }

        /// <summary>
        /// Caller-supplied groups are used only when doUpdateSecurityGroups is true and the list is
        /// non-null. If the journal plan changed and maps to a security group, that single group
        /// replaces the groups, but only when the effective groups are empty. Example: an empty
        /// caller list plus plan group G results in [G].
        /// </summary>
        private bool UpdateSecurityGroups(long caseNodeId, bool readAccessPossible, bool doUpdateSecurityGroups = false, List<NodeAccess> securityGroups = null,
            bool journalplanChanged = false, int? journalPlanCode = null, bool allowUserNotInGroups = false)
        {
            bool groupsToBeSet = doUpdateSecurityGroups && securityGroups != null;
            List<NodeAccess> groupsToSet = null;
            bool ret = false;
            if (groupsToBeSet)
            {
                groupsToSet = securityGroups;
            }
            if (journalplanChanged)
            {
                // A journal plan with no mapped security group leaves groupsToSet exactly as the
                // caller set it.
                int? securityGroup = GetSecurityGroupForSelectedJournalPlan(journalPlanCode);
                if (securityGroup != null)
                {
                    //  add inherited security groups from journalplan only if no other  groups in the case
                    List<NodeAccess> securityGroupsInCase = null;
                    if (groupsToBeSet)
                    {
                        securityGroupsInCase = groupsToSet;
                    }
                    else
                    {
                        // Without caller groups, emptiness is judged from the groups currently
                        // stored on the case.
                        securityGroupsInCase = NodeAccessHandler.GetSecurityGroups(caseNodeId, false, CurrentUserInfo);
                    }
                    if (!securityGroupsInCase.Any()) // no existing security groups in case -> override them
                    {

                        ValidateSecurityGroupFromJournalPlan(securityGroup.Value);
                        groupsToSet = new List<NodeAccess>
                        {
                            new NodeAccess(null, CurrentUserInfo.StaffId, (int) securityGroup, "", "",
                                "", true, true, false, false)
                        }; // override  both groups to be set and groups in the case
                    }
                }
            }
            // Nothing is written and false is returned when neither path produced groups, for
            // example when the plan changed but the case already has groups.
            if (groupsToSet != null )
            {
                // An empty list is passed with the third argument set to true. The returned flag
                // decides whether a node change is recorded.
                ret = NodeAccessHandler.SetNodeSecurityGroups(caseNodeId, groupsToSet, groupsToSet.Count == 0, nodeIsDossier: false, readAccessPossible, CurrentUserInfo, allowUserNotInGroups);
               
                if (ret) new NodeChangedHandler().Save(new NodeChanged(caseNodeId, "Dossier", CurrentUserInformation.CurrentUserId, CurrentUserInfo.Username));
                // The access cache is cleared whenever a write was attempted, even if
                // SetNodeSecurityGroups returned false.
                AccessHandler.ClearCache();
            }

            return ret;
        }
        /// <summary>
        /// Both timestamps are truncated to whole seconds before comparing, so an equal echoed
        /// value passes. Only a strictly older caller value throws NonCriticalServerException.
        /// </summary>
        private void CheckLastUpdated(DateTime previousVersionLastUpdated, F2Case existingCase)
        {
            DateTime lastUpdated = existingCase.LastUpdated.TruncateMilliseconds();
            previousVersionLastUpdated = previousVersionLastUpdated.TruncateMilliseconds();
            if (previousVersionLastUpdated < lastUpdated)
            {
                // When the last updater's name is unknown, the message uses a generic user
                // instead.
                if (string.IsNullOrWhiteSpace(existingCase.LastUpdatedByUserName))
                    throw new NonCriticalServerException(_("A user has updated this case before you. You are not allowed to update this case before getting the latest version."));
                throw new NonCriticalServerException(_("{0} has updated this case before you. You are not allowed to update this case before getting the latest version.", existingCase.LastUpdatedByUserName));
            }
        }

        /// <summary>
        /// Runs each validator in sequence, so the first failing one throws and the rest do not
        /// run.
        /// </summary>
        private void ValidateCreateCaseArgs(CreateCaseArgs args, List<int> accessRestrictionDocIds)
        {
            ValidateTitle(args);
            ValidateKeywords(args.Keywords); 
            ValidateJournalPlanCode(args.JournalPlanCode);
            ValidateActionCodes(args.ActionCodes);
            ValidateActionCodeRequirements(args.ActionCodes, args.JournalPlanCode);
            ValidateDisposalCode(args.DisposalCode, null);
            ValidateProgressCode(args.ProgressCode, null);
            ValidateExtensionData(args.ExtensionData);
            ValidateDocumentAccessType(args.DocumentAccessType);
            ValidateDeadline(args.Deadline);
            ValidateInvolvedParties(args.CaseParties);
            ValidateSupplementaryParties(args.SupplementaryParties);
            // The journal plan's security group is considered only when no access restrictions
            // were supplied, and the validator receives the caller's own list.
            if (accessRestrictionDocIds.Count == 0) ValidateAndAddSecurityGroupFromJournalPlan(args.JournalPlanCode, accessRestrictionDocIds);
        }

        /// <summary>
        /// Null, empty and whitespace-only titles are all rejected with the same validation
        /// message.
        /// </summary>
        private void ValidateTitle(string title)
        {
            if (title == null || string.IsNullOrEmpty(title.Trim())) throw new ValidationException(_("The case must have a title."));
        }
    }
}
