/*
 * Lets callers change an existing case, either all at once or one aspect at a time, and copy a
 * case into a new one. GetUpdateCaseArgs fills an UpdateCaseArgs from the stored case, its
 * parties, action codes and keywords. UpdateCase takes that object back, validates it and writes
 * it through CaseHandler.Update, security groups, the responsible, involved parties and status.
 * Most narrower operations first call ValidateArguments with the caller's last-seen timestamp,
 * then change one field or list. Work that touches parties or security groups runs inside
 * EnforceReadAccessAndClearCache. CopyCase reads the source through ReadF2CaseRelated and hands
 * CreateCase a filled CreateCaseArgs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.Dossier;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.MeetingOrganizer;
using PrivaVia.Cabinet.Server.Server.SecurityGroups;
using PrivaVia.Cabinet.Server.Server.SecurityGroups.Utility;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CaseHelpAdm.DTOs.Features;
using PrivaVia.Product.F2.Common.Cases;
using PrivaVia.Product.F2.Common.Party;
using PrivaVia.Utility;
using CuttingEdge.Conditions;

namespace PrivaVia.Cabinet.Server.Server.Case
{
    public partial class CaseService
    {
        #region Get update case args

        /// <summary>
        /// Gets the update-case args object for the case.
        /// An object of <see cref="UpdateCaseArgs"/> can be modified and passed back to UpdateCase with the changes  that should be made to the case.
        /// </summary>
        public UpdateCaseArgs GetUpdateCaseArgs(long nodeId)
        {
            var actionCodeHandler = new ActionCodeHandler();

            var f2Case = ProtectedRead(nodeId, true, false);
            var parties = EsdhPartyHandler.GetRelatedParties(nodeId, CurrentUserInfo, false);
            var actionCodes = actionCodeHandler.GetActionCodeEnumTypeItemIds(nodeId);
            var keywords = new KeyWordHandler().Read(nodeId);

            // Responsible is the first CaseWorker party or, failing that, the first
            // ResponsibleUnit party, and null when there is neither. SupplementaryCaseWorkers
            // joins AdditionalCaseWorker and AdditionalUnit parties, matching how
            // ReadF2CaseRelated collects supplementary parties. DoUpdateSecurityGroups starts as
            // false, so sending the args back unchanged hands UpdateSecurityGroups a false flag.
            return new UpdateCaseArgs
            {
                CaseNodeId = nodeId,

                Title = f2Case.Title,

                JournalPlanCode = f2Case.JournalPlanCode,
                DisposalCode = f2Case.DisposalCode,
                ProgressCode = f2Case.ProgressCodeId,

                DocumentAccessType = f2Case.DocumentAccessType,
                Deadline = f2Case.Deadline,
                PreviousCaseNumber = f2Case.PreviousCaseNumber,
                CprCvrNumber = f2Case.CprCvrNumber,
                ExternalId = f2Case.ExternalId,

                Status = f2Case.Status,

                InvolvedParties = parties.Where(p => p.Type == PartyType.InvolvedParty).ToList(),

                Responsible = parties.FirstOrDefault(p => p.Type == PartyType.CaseWorker) ??
                              parties.FirstOrDefault(p => p.Type == PartyType.ResponsibleUnit),

                SupplementaryCaseWorkers = parties.Where(p => p.Type == PartyType.AdditionalCaseWorker || p.Type == PartyType.AdditionalUnit).ToList(),

                ActionCodes = actionCodes,

                Keywords = keywords,

                DoUpdateSecurityGroups = false

            };
        }

        #endregion Get update case args

        #region Update case

        /// <summary>
        /// Returns the meeting participants who lack read access to the case, but only when the
        /// update changed access restrictions; otherwise it returns an empty result.
        /// previousVersionLastUpdated goes to ValidateArguments together with the node id.
        /// </summary>
        public Product.F2.Common.F2Manager.MeetingParticipantsWithMissingAccess UpdateCase(DateTime previousVersionLastUpdated, UpdateCaseArgs args, bool readAccessRestrictionPossible)
        {
            Condition.Requires(args, nameof(args)).IsNotNull();

            // The case returned here is the object whose fields are overwritten from args below
            // and then saved.
            var existingCase = ValidateArguments(previousVersionLastUpdated, args.CaseNodeId, OverwriteCanEditCheck.DoCheck);
            var accessRestrictionsChanged = false;

            EnforceReadAccessAndClearCache(args.CaseNodeId, () =>
            {
                ValidateTitle(args.Title);
                ValidateKeywords(args.Keywords);
                ValidateJournalPlanCode(args.JournalPlanCode);
                ValidateActionCodes(args.ActionCodes);
                ValidateActionCodeRequirements(args.ActionCodes, args.JournalPlanCode);
                // Disposal and progress codes are checked against the values the case holds now,
                // not only on their own.
                ValidateDisposalCode(args.DisposalCode, existingCase.DisposalCode);
                ValidateProgressCode(args.ProgressCode, existingCase.ProgressCodeId);
                ValidateExtensionData(args.ExtensionData);
                ValidateDocumentAccessType(args.DocumentAccessType);
                ValidateDeadline(args.Deadline);
                ValidatePreviousCaseNumber(args.PreviousCaseNumber);
                // The validator's return value replaces the caller's number, so the stored CPR/CVR
                // number is the one validation hands back.
                args.CprCvrNumber = ValidateCprCvrNumber(args.CprCvrNumber);
                ValidateExternalId(args.ExternalId);
                ValidateInvolvedParties(args.InvolvedParties);
                ValidateSupplementaryParties(args.SupplementaryCaseWorkers);

                var journalPlanCodeHasChanged = existingCase.JournalPlanCode != args.JournalPlanCode;

                existingCase.Title = args.Title;
                existingCase.JournalPlanCode = args.JournalPlanCode;
                existingCase.DisposalCode = args.DisposalCode;

                // Unlike the other fields, a null DocumentAccessType keeps the stored value
                // instead of clearing it.
                if (args.DocumentAccessType.HasValue)
                    existingCase.DocumentAccessType = args.DocumentAccessType;

                // The deadline from args is set first, so a progress code change with a positive
                // FinalDeadline in the next call overwrites it. existingCase.ProgressCodeId still
                // holds the old code at this point.
                existingCase.Deadline = args.Deadline;
                SetProgressCodeAndDeadline(existingCase, args.ProgressCode, existingCase.ProgressCodeId);

                existingCase.PreviousCaseNumber = args.PreviousCaseNumber;
                existingCase.CprCvrNumber = args.CprCvrNumber;
                existingCase.ExternalId = args.ExternalId;

                // A null keyword list becomes an empty list before it reaches CaseHandler.Update.
                var keywords = args.Keywords ?? new List<KeyWord>();

                CaseHandler.Update(existingCase, keywords, args.ExtensionData,
                    GetActionCodeList(args.ActionCodes),
                    args.SupplementaryCaseWorkers
                );

                // The return value records whether access restrictions changed and decides the
                // result of UpdateCase. journalPlanCodeHasChanged tells it whether the code moved.
                accessRestrictionsChanged = UpdateSecurityGroups(existingCase.NodeId,
                    readAccessRestrictionPossible,
                    args.DoUpdateSecurityGroups,
                    args.SecurityGroups,
                    journalPlanCodeHasChanged,
                    args.JournalPlanCode);

                SetResponsible(args.CaseNodeId, args.Responsible, false);

                // A null InvolvedParties leaves the involved parties alone; an empty list is still
                // passed on.
                if (args.InvolvedParties != null)
                    EsdhPartyHandler.SetInvolvedPartiesForCase(args.CaseNodeId, args.InvolvedParties.ToList(), CurrentUserInfo, false);

                // existingCase.Status was never assigned from args, so this compares the stored
                // status with the requested one. The case is read again so the toggle works on the
                // state saved above.
                if (existingCase.Status != args.Status)
                {
                    ToggleCaseStatus(CaseHandler.Read(args.CaseNodeId, true), args.Status);
                }

                EsdhPartyHandler.ClearCache(args.CaseNodeId);
            });

            // Meeting participants are looked up only when restrictions changed, sparing that
            // lookup otherwise.
            var meetingParticipantsWithMissingAccess = accessRestrictionsChanged
                ? AgendaMeetingService.GetParticipantsWithoutReadAccessToCase(EsdhPartyHandler.GetMeetingParticipantsForCase(args.CaseNodeId, CurrentUserInfo), args.CaseNodeId)
                : new Product.F2.Common.F2Manager.MeetingParticipantsWithMissingAccess();

            return meetingParticipantsWithMissingAccess;
        }

        #endregion Update case

        #region Close Case

        /// <summary>
        /// Throws ArgumentNullException for null args, reads the case and hands it to the CloseCase
        /// overload that takes an F2Case. No timestamp check is made here.
        /// </summary>
        public void CloseCase(CloseCaseArgs args)
        {
            if (args == null)
                throw new ArgumentNullException(nameof(args));

            var f2Case = ProtectedRead(args.CaseNodeId, true, false);

            CloseCase(f2Case);
        }

        #endregion Close Case

        #region Open Case

        /// <summary>
        /// Same shape as CloseCase: a null check, a read of the case, then the OpenCase overload
        /// that takes an F2Case.
        /// </summary>
        public void OpenCase(OpenCaseArgs args)
        {
            if (args == null)
                throw new ArgumentNullException(nameof(args));

            var f2Case = ProtectedRead(args.CaseNodeId, true, false);

            OpenCase(f2Case);
        }

        #endregion Open Case

        #region Update responsible

        /// <summary>
        /// Sets the responsible inside EnforceReadAccessAndClearCache without calling
        /// ValidateArguments, so no timestamp is compared.
        /// </summary>
        public void UpdateResponsible(UpdateResponsibleArgs args)
        {
            if (args == null)
                throw new ArgumentNullException(nameof(args));

            EnforceReadAccessAndClearCache(args.CaseNodeId, () =>
                SetResponsible(args.CaseNodeId, args.Responsible, true));
        }

        /// <summary>
        /// Users holding the ReassignAllCases privilege skip the edit check in ValidateArguments;
        /// everyone else gets the normal check.
        /// </summary>
        public void UpdateResponsible(long caseNodeId, DateTime? previousVersionLastUpdated, UserReference responsible)
        {
            var overwiteCheck = CurrentUserInfo.HasUserPrivilege(RolePrivilege.PrivilegeTypeType.ReassignAllCases) ? OverwriteCanEditCheck.IDontWantTheEditCheck : OverwriteCanEditCheck.DoCheck;

            ValidateArguments(previousVersionLastUpdated, caseNodeId, overwiteCheck);

            // Resolves the user reference, by DocId and MembershipId, to a party from the party
            // registry before it is set as responsible.
            var responsibleParty = EsdhPartyHandler.GetPartyFromPartyRegistry(responsible.DocId, responsible.MembershipId, CurrentUserInfo, true);
            EnforceReadAccessAndClearCache(caseNodeId, () => SetResponsible(caseNodeId, responsibleParty, true));
        }

        #endregion Update responsible

        #region Add supplementary party

        /// <summary>
        /// Builds the whole supplementary list from the new parties plus the case's current
        /// additional case workers and units, and saves that full list.
        /// </summary>
        public void AddSupplementaryParty(long caseNodeId, DateTime? previousVersionLastUpdated, List<UserReference> newParties)
        {
            var existingCase = ValidateArguments(previousVersionLastUpdated, caseNodeId, OverwriteCanEditCheck.DoCheck);

            EnforceReadAccessAndClearCache(caseNodeId, () =>

            {
                var parties = EsdhPartyHandler.GetParties(newParties, CurrentUserInfo);
                parties.AddRange(EsdhPartyHandler.GetAdditionalCaseWorkers(caseNodeId, CurrentUserInfo));
                parties.AddRange(EsdhPartyHandler.GetAdditionalUnits(caseNodeId, CurrentUserInfo));

                // Only the supplementary party list is given here; keywords, extension data and
                // action codes are passed as null.
                CaseHandler.Update(existingCase, null, null, null, parties);
            });
        }

        #endregion Add supplementary party

        #region Update deadline

        /// <summary>
        /// Validates the timestamp and the deadline, then saves the case with only the Deadline
        /// field changed.
        /// </summary>
        public void UpdateDeadline(long caseNodeId, DateTime? previousVersionLastUpdated, DateTime? deadline)
        {
            var f2Case = ValidateArguments(previousVersionLastUpdated, caseNodeId, OverwriteCanEditCheck.DoCheck);

            ValidateDeadline(deadline);

            f2Case.Deadline = deadline;
            CaseHandler.Update(f2Case, null, null, null, null);
        }

        #endregion Update deadline

        #region Update journal plan

        /// <summary>
        /// Validates and sets the journal plan code, action codes and disposal code, then refreshes
        /// security groups.
        /// </summary>
        public void UpdateJournalPlan(long caseNodeId, DateTime? previousVersionLastUpdated, JournalPlanUpdateArgs args)
        {
            var curCase = ValidateArguments(previousVersionLastUpdated, caseNodeId, OverwriteCanEditCheck.DoCheck);

            EnforceReadAccessAndClearCache(caseNodeId, () =>
            {
                ValidateJournalPlanCode(args.JournalPlanCode);
                ValidateActionCodes(args.ActionCodeValues);
                ValidateActionCodeRequirements(args.ActionCodeValues, args.JournalPlanCode);
                ValidateDisposalCode(args.DisposalCode, curCase.DisposalCode);

                curCase.JournalPlanCode = args.JournalPlanCode;
                curCase.DisposalCode = args.DisposalCode;

                CaseHandler.Update(curCase, null, null, GetActionCodeList(args.ActionCodeValues), null);

                // journalPlanCodeHasChanged is passed as true without comparing the old and new
                // codes, and DoUpdateSecurityGroups as false with no groups.
                UpdateSecurityGroups(caseNodeId, false, false, null, true, args.JournalPlanCode);
            });
        }
        #endregion Update journal plan

        #region Add parties

        /// <summary>
        /// Resolves the references to parties, validates them and stamps their party types. It then
        /// saves the existing involved parties plus the new ones as one list and clears the case's
        /// party cache.
        /// </summary>
        public void AddParties(long caseNodeId, DateTime? previousVersionLastUpdated, List<CasePartyReference> parties)
        {
            ValidateArguments(previousVersionLastUpdated, caseNodeId, OverwriteCanEditCheck.DoCheck);

            var newParties = EsdhPartyHandler.GetParties(parties, CurrentUserInfo);
            ValidateInvolvedParties(newParties);
            // Resolved parties do not carry the requested party type, so it is copied from the
            // matching reference.
            AddPartyTypes(newParties, parties);

            // SetInvolvedPartiesForCase receives the complete list, so existing parties are read
            // and kept in it.
            var allParties = GetCaseInvolvedParties(caseNodeId).Parties;
            allParties.AddRange(newParties);
            EsdhPartyHandler.SetInvolvedPartiesForCase(caseNodeId, allParties, CurrentUserInfo, true);

            EsdhPartyHandler.ClearCache(caseNodeId);
        }

        /// <summary>
        /// For each resolved party, the first reference with the same DocId and MembershipId
        /// supplies DossierPartyTypeId; a party with no match keeps its type. Example: a party with
        /// DocId 7 and MembershipId null takes the type of a reference with DocId 7 and
        /// MembershipId null.
        /// </summary>
        private void AddPartyTypes(List<PrivaVia.Product.F2.Common.EsdhParty> newParties, List<CasePartyReference> parties)
        {
            foreach (var party in newParties)
            {
                var newParty = parties.FirstOrDefault(p => party.DocId == p.DocId && party.MembershipId == p.MembershipId);
                if (newParty != null)
                    party.DossierPartyTypeId = newParty.PartyTypeId;
            }
        }

        #endregion Add parties

        #region Add keywords

        /// <summary>
        /// Appends the new keywords to those the case already has, validates the merged list, then
        /// saves it.
        /// </summary>
        public void AddKeywords(long caseNodeId, DateTime? previousVersionLastUpdated, IEnumerable<KeyWord> newKeywords)
        {
            var f2Case = ValidateArguments(previousVersionLastUpdated, caseNodeId, OverwriteCanEditCheck.DoCheck);
            var keywords = new KeyWordHandler().Read(caseNodeId);

            keywords.AddRange(newKeywords);

            // Validation runs on the merged list, so existing and new keywords must pass together.
            ValidateKeywords(keywords);


            CaseHandler.Update(f2Case, keywords, null, null, null);
        }

        #endregion Add keywords

        #region Update document access

        /// <summary>
        /// Validates the timestamp and the access type, then saves the case with only
        /// DocumentAccessType changed.
        /// </summary>
        public void UpdateDocumentAccess(long caseNodeId, DateTime? previousVersionLastUpdated, int? documentAccess)
        {
            var f2Case = ValidateArguments(previousVersionLastUpdated, caseNodeId, OverwriteCanEditCheck.DoCheck);

            ValidateDocumentAccessType(documentAccess);

            // Only positive values are stored; 0, a negative value or null becomes null. Example:
            // 3 is stored as 3, 0 as null.
            f2Case.DocumentAccessType = documentAccess > 0 ? documentAccess : null;

            CaseHandler.Update(f2Case, null, null, null, null);
        }

        #endregion Update document access

        #region Update progress code

        /// <summary>
        ///     If the progress code has FinalDeadline value greater than 0 the Deadline field on the case will be updated
        ///     according to the FinalDeadline value.
        ///     The Deadline field will not be updated if the progress code is changed to the same value as it already has.
        ///     Overwrites Deadline.
        /// </summary>
        private void SetProgressCodeAndDeadline(F2Case f2Case, long? progressCode, long? oldProgressCodeId)
        {
            // The validator returns the progress code object, which can be null, for example when
            // no code is given.
            var progressCodeObject = ValidateProgressCode(progressCode, oldProgressCodeId);

            if (progressCodeObject != null && progressCodeObject.FinalDeadline > 0 && f2Case.ProgressCodeId != progressCode)
            {
                f2Case.Deadline = DateTimeUtility.GetPrivaViaNow().AddDays(progressCodeObject.FinalDeadline);
            }

            // Set in every case, including null, whether or not the deadline moved.
            f2Case.ProgressCodeId = progressCode;
        }

        /// <summary>
        /// The deadline rule in SetProgressCodeAndDeadline applies here too, and both changes are
        /// saved in one CaseHandler.Update.
        /// </summary>
        public void UpdateProgressCode(long caseNodeId, DateTime? previousVersionLastUpdated, long? progressCode)
        {
            var f2Case = ValidateArguments(previousVersionLastUpdated, caseNodeId, OverwriteCanEditCheck.DoCheck);

            SetProgressCodeAndDeadline(f2Case, progressCode, f2Case.ProgressCodeId);

            CaseHandler.Update(f2Case, null, null, null, null);
        }

        #endregion Update progress code

        #region Add access restriction

        /// <summary>
        /// Adds security-group entries for the given party docs to the case's existing groups.
        /// allowUserNotInGroups drops the edit check in ValidateArguments but asks for node-party
        /// write access instead.
        /// </summary>
        public void AddAccessRestriction(long caseNodeId, DateTime? previousVersionLastUpdated, bool readAccessPossible, List<int> partiesDocs, bool allowUserNotInGroups = false)
        {
            var f2Case = ValidateArguments(previousVersionLastUpdated, caseNodeId, allowUserNotInGroups ? OverwriteCanEditCheck.IDontWantTheEditCheck : OverwriteCanEditCheck.DoCheck);

            // Without allowUserNotInGroups the user needs UserHasWriteAccess; with it,
            // UserHasNodePartyWriteAccess. Failing the required right throws AccessDeniedException
            // naming the case number and title.
            if (!(allowUserNotInGroups || f2Case.UserHasWriteAccess) || (allowUserNotInGroups && !f2Case.UserHasNodePartyWriteAccess))
                throw new AccessDeniedException(_("You cannot edit the case: {0} - {1}", f2Case.F2CaseNumber, f2Case.Title), false, true);

            //no need to continue to add access if we don't add access for any parties
            if (partiesDocs.Count == 0)
                return;

            EnforceReadAccessAndClearCache(caseNodeId, () =>
            {
                // The case's current security groups; new entries are appended to this list and
                // the whole list is written back.
                var accessList = NodeAccessHandler.GetSecurityGroups(caseNodeId, false, CurrentUserInfo);

                // Search covers users, top organization, access groups, authorities, teams and
                // non-system organizations, and is not limited to groups the user belongs to.
                var args = new EsdhPartySearchArguments

                {
                    PartyDocIds = partiesDocs,
                    ResultTypes = EsdhPartySearchArguments.ResultObjectType.Users |
                                  EsdhPartySearchArguments.ResultObjectType.TopOrganization |
                                  EsdhPartySearchArguments.ResultObjectType.AccessGroups |
                                  EsdhPartySearchArguments.ResultObjectType.Authorities |
                                  EsdhPartySearchArguments.ResultObjectType.Teams |
                                  EsdhPartySearchArguments.ResultObjectType.NonSystemOrganizations,

                    ReturnOnlySecurityGroupsUserAreMemberOff = false
                };

                var newParties = EsdhPartyHandler.Search(args, null, null, CurrentUserInfo, true);

                // Current and new parties together are used for the membership test, so a user
                // added by this call passes it.
                var currentParties = EsdhPartyHandler.GetPartiesFromNodeAccessList(accessList, CurrentUserInfo);
                currentParties.AddRange(newParties);

                // System users skip the membership test. Others must be in an existing group or
                // among the combined parties, or a ValidationException is thrown.
                if (!CurrentUserInfo.IsSystemUser)
                {
                    //user is not member of one of the security group
                    if (!NodeAccessHandler.IsMemberOfOneOrMore(CurrentUserInfo.StaffId, accessList) &&
                        !AccessRestrictionHelper.IsUserPartOfAccessRestriction(CurrentUserInformation.CurrentUserId,
                            CurrentUserInfo.StaffId, CurrentUserInfo.AuthorityId, currentParties)
                        )

                        throw new ValidationException(
                            _("You are not part of the access restriction specified on the case."));
                }


                // Only the newly found parties are converted to node access entries; existing ones
                // are already in accessList.
                var nodeAccessList = NodeAccessHandler.ConvertPartyListToNodeAccesslist(caseNodeId, newParties, readAccessPossible);

                accessList.AddRange(nodeAccessList);

                // Writes the combined list with the update flag set and passes
                // allowUserNotInGroups on.
                UpdateSecurityGroups(caseNodeId, readAccessPossible, true, accessList, allowUserNotInGroups: allowUserNotInGroups);
            });
        }

        #endregion Add access restriction

        #region Link Case To Dossier

        /// <summary>
        /// Throws for null args, then passes the dossier, the new case node id, the current user
        /// and the interaction args to DossierHandler.
        /// </summary>
        public void LinkCaseToDossier(LinkCaseToDossierArgs args)
        {
            Condition.Requires(args, nameof(args)).IsNotNull();

            DossierHandler.LinkCaseToDossier(args.DossierDTO, args.NewCaseNodeId, null, CurrentUserInfo, args.UserInteractionArgs);
        }

        #endregion Link Case To Dossier

        #region Copy Case

        /// <summary>
        /// Creates a new case whose fields, parties, action codes and security-group parties come
        /// from the source case. Its title is the translated "Copy of:" text, a space and the
        /// source title.
        /// </summary>
        public F2Case CopyCase(CopyCaseArgs args)
        {
            Condition.Requires(args, nameof(args)).IsNotNull();

            var readF2CaseRelatedArgs = new ReadF2CaseRelatedArgs { CaseNodeId = args.CaseNodeId };
            // Passing true makes ReadF2CaseRelated check read rights on the source node.
            var f2CaseRelatedData = ReadF2CaseRelated(readF2CaseRelatedArgs, true);

            // Comes from case-help settings and may be null when that option is off.
            var responsible = GetResponsibleForNewCase();

            var newCaseArgs = new CreateCaseArgs
            {
                Title = _("Copy of:") + " " + f2CaseRelatedData.Case.Title,
                Keywords = f2CaseRelatedData.Keywords?.ToList(),
                Responsible = responsible,
                JournalPlanCode = f2CaseRelatedData.Case.JournalPlanCode,
                ActionCodes = f2CaseRelatedData.ActionCodes.Select(ac => ac.Id).ToList(),
                DisposalCode = f2CaseRelatedData.Case.DisposalCode,
                ProgressCode = f2CaseRelatedData.Case.ProgressCodeId,
                ExtensionData = f2CaseRelatedData.ExtensionData?.Data,
                AccessRestrictionDocIds = f2CaseRelatedData.SecurityGroupsAsParties.Select(p => p.DocId.Value).ToList(),
                DocumentAccessType = f2CaseRelatedData.Case.DocumentAccessType,
                SupplementaryParties = f2CaseRelatedData.SupplParties,
                Deadline = f2CaseRelatedData.Case.Deadline,
                CaseParties = f2CaseRelatedData.CaseParties,
                CprCvrNumber = f2CaseRelatedData.Case.CprCvrNumber,
                ExternalId = f2CaseRelatedData.Case.ExternalId,
                PreviousCaseNumber = f2CaseRelatedData.Case.PreviousCaseNumber,
                SkipDuplicateTitleCheck = args.SkipDuplicateTitleCheck
            };

            return CreateCase(newCaseArgs);
        }

        /// <summary>
        /// Reads the case with the data a copy takes over: keywords, action codes, extension data,
        /// supplementary and case parties, and the parties of its security groups. Dossiers are
        /// read only when the args ask for them.
        /// </summary>
        public F2CaseAndRelatedData ReadF2CaseRelated(ReadF2CaseRelatedArgs args, bool checkNodeReadRight)
        {
            // Unlike GetUpdateCaseArgs, the second argument here is false and the read-right check
            // comes from the caller.
            var f2Case = ProtectedRead(args.CaseNodeId, false, checkNodeReadRight);
            // Supplementary parties are the additional case workers followed by the additional
            // units.
            var supplParties = EsdhPartyHandler.GetAdditionalCaseWorkers(args.CaseNodeId, CurrentUserInfo);
            supplParties.AddRange(EsdhPartyHandler.GetAdditionalUnits(args.CaseNodeId, CurrentUserInfo));

            return new F2CaseAndRelatedData
            {
                Case = f2Case,
                Keywords = new KeyWordHandler().Read(args.CaseNodeId).ToArray(),
                ActionCodes = GetActionCodesAsEnumTypeInfo(args.CaseNodeId),
                ExtensionData = new PrivaVia.Cabinet.Server.Server.Extensions.ExtensionDataHandler().GetEntryNullable((int)NodeTypes.EsdhCase, args.CaseNodeId, "CaseExtensionData"),
                SupplParties = supplParties,
                CaseParties = EsdhPartyHandler.GetInvolvedParties(args.CaseNodeId, CurrentUserInfo),
                SecurityGroupsAsParties = EsdhPartyHandler.GetPartiesFromNodeAccessList(NodeAccessHandler.GetSecurityGroups(args.CaseNodeId, false, CurrentUserInfo), CurrentUserInfo),
                Dossiers = args.LoadDossiers ? DossierHandler.GetCaseDossierList(args.CaseNodeId, int.MaxValue) : null
            };
        }

        /// <summary>
        /// Returns null when case-help settings are missing or the set-responsible option is off.
        /// Otherwise returns the current user or the user's unit; any other setting value throws
        /// NotSupportedException.
        /// </summary>
        public PrivaVia.Product.F2.Common.EsdhParty GetResponsibleForNewCase()
        {
            //Check case help-settings in order to find out what responsible to set for the new case
            if (!DossierAppSettings.CaseHelp.HasValue || !DossierAppSettings.CaseHelp.Value.NewCase_SetResponsibleEnabled)
                return null;

            switch (DossierAppSettings.CaseHelp.Value.NewCase_SetResponsibleValue)
            {
                case SetResponsibleValue.TheUser: return GetCurrentUserParty();
                case SetResponsibleValue.TheUsersUnit: return GetCurrentUsersUnit();
                default:
                    throw new NotSupportedException("Unknown SetResponsibleValue for new case in casehelp");
            }
        }

        private PrivaVia.Product.F2.Common.EsdhParty GetCurrentUsersUnit()
        {
            // Looks up the user's organization in the party registry; this requires OrganizationId
            // to have a value.
            return EsdhPartyHandler.GetPartyFromPartyRegistry(CurrentUserInfo.OrganizationId.Value, null, CurrentUserInfo, true);
        }

        private PrivaVia.Product.F2.Common.EsdhParty GetCurrentUserParty()
        {
            // Builds the party from the user's organization, user id and staff id.
            return EsdhPartyHandler.GetUserAsEsdhParty(CurrentUserInfo.OrganizationId, CurrentUserInformation.CurrentUserId, CurrentUserInfo.StaffId);
        }

        #endregion Copy Case
    }
}
