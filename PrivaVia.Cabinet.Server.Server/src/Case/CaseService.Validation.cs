using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PrivaVia.Cabinet.Server.Server.CaseHelpAdm;
using PrivaVia.Cabinet.Server.Server.Dossier;
using PrivaVia.Cabinet.Server.Server.EnumType;
using PrivaVia.Cabinet.Server.Server.ProgressCodes;
using PrivaVia.Cabinet.Server.Server.TaskManagement;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.CPR;
using PrivaVia.CPR;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Cases;
using PrivaVia.Product.F2.Common.EnumType;
using PrivaVia.Product.F2.Common.F2UserSettings;
using static PrivaVia.Product.F2.Common.NodeAccess;
using PrivaVia.Product.F2.Common.ProgressCodes;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Utility;
#pragma warning disable 618

#pragma warning disable 3021



namespace PrivaVia.Cabinet.Server.Server.Case
{
	public partial class CaseService
	{
		#region Validate

		/// <summary>
		/// Validate values entered on a new case.
		/// </summary>
		public void ValidateTitle(CreateCaseArgs args)
		{
			ValidateTitle(args.Title);

			CheckForDuplicateTitle(args);
		}

		/// <summary>
		/// Checks that another non-completed case owned by the current user does not have a similar title
		/// </summary>
		/// <param name="args"></param>
		private void CheckForDuplicateTitle(CreateCaseArgs args)
		{
			// The check is skipped when it is disabled in settings or when the caller asks to skip
			// it, for example after the user has confirmed a duplicate title.
			if (!DossierAppSettings.CaseHelp.Value.NewCase_DuplicateTitleCheckEnabled || args.SkipDuplicateTitleCheck) return;

			// Under "Active" semantics only closed cases count as inactive when checking for
			// duplicate titles.
			bool onlyConsiderClosedAsNotActiveCases = SharedSettingsService.F2CaseClosedSemantics == F2Case.CaseStatusSemantics.Full;

			if (CaseHandler.CaseTitleExistsForUser(args.Title, onlyConsiderClosedAsNotActiveCases))
			{
				throw new DuplicateCaseTitleException();
			}
		}

		/// <summary>
		/// Validates a new or updated case's keywords.
		/// Throws an ValidationException if validation fails.
		/// </summary>
		public void ValidateKeywords(IEnumerable<KeyWord> keywords)
		{
			// check if keyword is mandatory
			if (CaseHandler.CaseKeywordMandatory && (keywords == null || !keywords.Any()))
				throw new ValidationException(_("The case must have a keyword."));

			// Skip(1).Any() detects a second keyword without counting the whole sequence.
			if (CaseHandler.MaxOneKeywordOnCase && keywords != null && keywords.Skip(1).Any())
				throw new ValidationException(_("The case cannot have more than one keyword."));

			// Keywords are checked in order and the first unknown or inactive one throws; a null
			// list passes when keywords are not mandatory.
			if (keywords != null)
			{
				foreach (var item in keywords)
				{
					var keyword = EnumTypeItemsHandler.GetItemByIdLocalized(item.KeyWordId);
					if (keyword == null)
						throw new ValidationException(_("A keyword with id {0} does not exist.", item.KeyWordId));

					if (!keyword.Active)
						throw new ValidationException(_("The keyword '{0}' cannot be used because it is inactive.", keyword.Title, keyword.Id));
				}
			}
		}

		/// <summary>
		/// Validates the supplied journalplan.
		/// Throws an ValidationException if validation fails.
		/// </summary>
		public void ValidateJournalPlanCode(int? journalPlanCode)
		{
			// Check mandatory
			if (CaseHandler.UseJournalPlan == UseJournalPlanEnum.Mandatory && !journalPlanCode.HasValue)
				throw new ValidationException(_("The case must have a journal plan."));

			if (journalPlanCode != null)
			{
				var jpcode = EnumTypeItemsHandler.GetItemByIdLocalized(journalPlanCode.Value);
				if (jpcode == null)
					throw new ValidationException(_("A journal plan with id {0} does not exist.", journalPlanCode.Value));
			}
		}

		/// <summary>
		/// Validates the supplied actioncodes.
		/// Throws an ValidationException if validation fails.
		/// </summary>
		public void ValidateActionCodes(IEnumerable<int> actionCodes)
		{
			// Null is treated as empty, so a missing list fails only the mandatory check.
			var actionCodeList = actionCodes ?? Enumerable.Empty<int>();

			// An action code is mandatory only when the journal plan is mandatory and action codes
			// are shown.
			if (CaseHandler.UseJournalPlan == UseJournalPlanEnum.Mandatory && !CaseHandler.HideActionCode)
			{
				// Check mandatory
				if (!actionCodeList.Any())
					throw new ValidationException(_("The case must have an actioncode."));
			}

			if (!CaseHandler.AllowMultipleActionCodes)
			{
				if (actionCodeList.Count() > 1)
					throw new ValidationException(_("The case cannot have more than one actioncode."));
			}

			// Check that the items exist
			foreach (var item in actionCodeList)
			{
				var ac = EnumTypeItemsHandler.GetItemByIdLocalized(item);
				if (ac == null)
					throw new ValidationException(_("An actioncode with id {0} does not exist.", item));
			}
		}

		/// <summary>
		/// Validates the action code requirements.
		/// </summary>
		/// <param name="actionCodes">The action codes.</param>
		/// <param name="journalPlanCode">The journal plan code.</param>
		public void ValidateActionCodeRequirements(IEnumerable<int> actionCodes, int? journalPlanCode)
		{
			// Requirements are only enforced when a journal plan code is given; with no journal
			// plan, any set of action codes passes.
			if (CaseAppSettings.EnforceActionCodeRequirements && journalPlanCode.HasValue)
			{
				var actionCodeRequirementHandler = new ActionCodeRequirementHandler();

				var requirements = actionCodeRequirementHandler.GetAllRequirementsForJournalPlanCode(journalPlanCode.Value);

				// Copied into a new list because codes are removed as requirements are met; the
				// caller's sequence is left unchanged. A null actionCodes throws here, unlike
				// ValidateActionCodes, which treats null as empty.
				var actionCodesUsed = new List<int>(actionCodes);

				foreach (var requirement in requirements)
				{
					// Each requirement consumes the code that met it, so one action code can
					// satisfy only one requirement; two requirements need two codes. If the
					// assertion fails it throws and the remaining requirements are not checked.
					var usedActionCode = actionCodeRequirementHandler.AssertRequirementMet(requirement, actionCodesUsed);

					// If we get here, the requirement was met. Remove usedActionCode from the actionCodes list
					actionCodesUsed.Remove(usedActionCode);
				}
			}
		}

		private void ValidateDocumentAccessType(int? documentAccessType)
		{
			if (documentAccessType.HasValue)
			{
				var et = EnumTypeItemsHandler.GetItemByIdLocalized(documentAccessType.Value);
				// The item must exist and also belong to the F2DocumentAccess type, so an id from
				// another enum type is reported as nonexistent.
				if (et == null || et.TypeId != "F2DocumentAccess")
					throw new ValidationException(_("A DocumentAccessType with id {0} does not exist.", documentAccessType.Value));

				if (!et.Active)
					throw new ValidationException(_("The DocumentAccessType '{0}' cannot be used, because it is inactive.", et.Title));
			}
		}

		/// <summary>
		/// Validates the disposal code.
		/// </summary>
		/// <param name="newDisposalCode">The new disposal code.</param>
		/// <param name="oldDisposalCode">The old disposal code.</param>
		public void ValidateDisposalCode(int? newDisposalCode, int? oldDisposalCode)
		{
			if (CaseHandler.UseJournalPlan == UseJournalPlanEnum.Mandatory && !CaseHandler.HideDisposalCode)
			{
				// Check mandatory
				if (!newDisposalCode.HasValue)
					throw new ValidationException(_("The case must have a disposalcode"));
			}

			// Only a changed disposal code is looked up, so a case can keep a code that has since
			// become inactive or been removed. Activity is judged against the local clock at the
			// moment of the call.
			if (newDisposalCode.HasValue && newDisposalCode != oldDisposalCode)
			{
				var et = EnumTypeItemsHandler.GetItemByIdLocalized(newDisposalCode.Value);
				if (et == null)
					throw new ValidationException(_("A disposalcode with id {0} does not exist.", newDisposalCode.Value));

				if (!et.IsActive(DateTime.Now))
					throw new ValidationException(_("The disposal code '{0} ({1})' cannot be used, because it is inactive.", et.Title, et.Id));
			}
		}

		/// <summary>
		/// Validates the progress code.
		/// </summary>
		/// <param name="progressCodeId">The progress code id.</param>
		/// <param name="oldProgressCodeId">The previous progress code id (to determine if it was changed, and should be validated)</param>
		/// <exception cref="ValidationException">A progresscode with id {0} does not exist.</exception>
		/// <exception cref="ValidationException">The progresscode '{0}' cannot be used, because it is inactive.</exception>
		public ProgressCode ValidateProgressCode(long? progressCodeId, long? oldProgressCodeId)
		{
			ProgressCode progressCode = null;
			if (progressCodeId.HasValue)
			{

				var progressCodeHandler = new ProgressCodeHandler();
				progressCode = progressCodeHandler.GetById(progressCodeId.Value, false);
				if (progressCode == null)
					throw new ValidationException(_("A progresscode with id {0} does not exist.", progressCodeId.Value));

				// An inactive progress code is still accepted when it equals the previous one, so
				// a case keeping its existing code can be saved after that code is deactivated. A
				// new case with null old id always rejects an inactive code.
				if (!progressCode.Active && (progressCodeId != oldProgressCodeId))
					throw new ValidationException(_("The progresscode '{0}' cannot be used, because it is inactive.", progressCode.Code));
			}
			return progressCode;
		}
		private void ValidateExtensionData(string extensionData)
		{
		}

		/// <summary>
		/// Validates the deadline.
		/// </summary>
		private void ValidateDeadline(DateTime? deadline)
		{
		}

		/// <summary>
		/// Validates the newspcasenumber.
		/// </summary>
		private void ValidatePreviousCaseNumber(string previousCaseNumber)
		{
			if (previousCaseNumber != null)
			{
				ValidateStringLength(previousCaseNumber, "PreviousCaseNumber", 256);
			}
		}
		private void ValidateExternalId(string externalId)
		{
			if (externalId != null)
			{
				ValidateStringLength(externalId, "ExternalId", 256);
			}
		}
		private string ValidateCprCvrNumber(string cprCvrNumber)
		{
			if (!CPRCVRUtility.IsValidCprNumber(cprCvrNumber))
				throw new ValidationException(_("Invalid CPR/CVR format\nValid formats\n{0}", CPRCVRUtility.CprCvrFormatTitle));
			// The hyphen is removed only after the format check, so the stored value always has
			// the stripped form.
			return CPRUtility.StripCPRHyphen(cprCvrNumber);
		}

		private void ValidateStringLength(string stringUnderTest, string stringName, int maxLength)
		{
			// Null or empty strings always pass, whatever maxLength is.
			if (string.IsNullOrEmpty(stringUnderTest))
				return;
			if (stringUnderTest.Length > maxLength)
				throw new ValidationException(_("{0} is longer than {1} characters.", _(stringName), maxLength));
		}

		private void ValidateResponsible(EsdhParty responsible)
		{
			if (responsible == null)
				return;

			if (responsible.IsAccessGroup)
				throw new ValidationException(_("You cannot set an access group as responsible."));

			if (responsible.IsDistributionList)
				throw new ValidationException(_("You cannot set a distribution list as responsible."));

			if (responsible.IsPrivate)
				throw new ValidationException(_("You cannot set a private party as responsible."));

			if (responsible.IsExternal)
				throw new ValidationException(_("You cannot set an external party as responsible."));

			if (responsible.IsTeam)
				throw new ValidationException(_("You cannot set a team as responsible."));

			// This runs after the type checks, so a party is rejected for its kind before its
			// authority is considered.
			if (!responsible.IsInternalToAuthority(CurrentUserInfo.AuthorityId))
				throw new ValidationException(_("Responsible must be in your own authority."));

			// An organization must have at least one active user, so the case never gets a unit
			// with no one to act as responsible.
			if (responsible.IsOrganization && responsible.DocId.HasValue)
			{
				if (EsdhPartyHandler.GetNumberOfActiveUsersInOrganization(responsible.DocId.Value, CurrentUserInfo) == 0)
					throw new ValidationException(_("The responsible cannot be set to '{0}' because there is no users in that unit.", responsible.Name));
			}
		}

		/// <summary>
		/// Validates that all parties are correct (mostly that they have a name).
		/// </summary>
		/// <param name="involvedParties">The involved parties.</param>
		public void ValidateInvolvedParties(List<EsdhParty> involvedParties)
		{

			if (involvedParties == null)
				return;

			foreach (var party in involvedParties)
			{
				if (string.IsNullOrWhiteSpace(party.Name))
					throw new ValidationException(_("All parties must have a valid name (must contain characters other than whitespace)."));
			}
		}

		/// <summary>
		/// Validates that all supplementary cc parties are correct (only internal caseworkers, organizations and supplementary parties are allowed) 
		/// </summary>
		/// <param name="supplementaryParties">The involved parties.</param>
		public void ValidateSupplementaryParties(List<EsdhParty> supplementaryParties)
		{

			if (supplementaryParties == null)
				return;

			foreach (var party in supplementaryParties)
			{
				if (string.IsNullOrWhiteSpace(party.Name))
					throw new ValidationException(_("All parties must have a valid name (must contain characters other than whitespace)."));
				// A party is accepted when it is a User, a Unit, or an internal
				// organization; anything else is rejected.
				if ((party.PartyCategory != PartyCategory.User && party.PartyCategory != PartyCategory.Unit) && ((!party.IsOrganization || party.IsExternal)))
					throw new ValidationException(_("Only F2 users are allowed as supplementary caseworkers. as supplementary caseworkers."));
			}
		}
		#endregion

		#region AccessRestriction


		private List<int> ExtractAccessRestrictionDocIdsFromArgs(CreateCaseArgs args)
		{
			return args.AccessRestrictionDocIds ?? new List<int>();
		}

		/// <summary>
		/// Validates that the security group (if any is present) on the journalplan
		/// is associated with an ESDH security group and contains the currently logged in user.
		/// If successful, the ESDH security group is added to accessRestrictionDocIds
		/// </summary>
		/// <exception cref="ValidationException"></exception>
		private void ValidateAndAddSecurityGroupFromJournalPlan(int? journalPlanCode, List<int> accessRestrictionDocIds)
		{
			var indexFromJournalPlan = GetAndValidateSecurityGroupForJournalPlan(journalPlanCode);
			if (indexFromJournalPlan.HasValue)
			{
				var groupFromJournalPlan = AccessHandler.GetSecurityGroupDocId(indexFromJournalPlan.Value);
				// The journal plan names a group index that has no security group document, which
				// is reported as a missing resource and not as a validation error.
				if (!groupFromJournalPlan.HasValue)
					throw new MissingResourceException(_("The security group to be added to the case, from the journal plan, could not be found in the database."));

				// The group is added only when missing, so calling this twice leaves a single
				// entry.
				if (!accessRestrictionDocIds.Contains(groupFromJournalPlan.Value))
					accessRestrictionDocIds.Add(groupFromJournalPlan.Value);
			}
		}

		/// <summary>
		/// Gets the value from getaccessgroup on enumtypeitemdetails
		/// </summary>
		/// <param name="journalPlanCode"></param>
		/// <returns></returns>
		/// <exception cref="ValidationException"></exception>
		private int? GetAndValidateSecurityGroupForJournalPlan(int? journalPlanCode)
		{
			int? groupFromJournalPlan = GetSecurityGroupForSelectedJournalPlan(journalPlanCode);
			if (groupFromJournalPlan.HasValue)
			{
				//Validate that the groups on the journalplan is a groups of type either ESDHSECURITYGROUP or ESDHSECURITYGROUPLEVEL2
				//and that the current user belongs to that group
				ValidateSecurityGroupFromJournalPlan(groupFromJournalPlan.Value);
			}
			return groupFromJournalPlan;
		}

		/// <summary>
		/// Validate that the given journalplan corresponds to a securitygroup which the current user is a part of
		/// </summary>
		/// <param name="groupFromJournalPlan"></param>
		private void ValidateSecurityGroupFromJournalPlan(int groupFromJournalPlan)
		{
			// Membership is required so the user does not create a case that the added restriction
			// would lock them out of.
			var isMember = NodeAccessHandler.IsMember(CurrentUserInfo.StaffId, groupFromJournalPlan);

			if (!isMember)
			{
				var secGroup = GroupHandler.GetGroup(groupFromJournalPlan);
				throw new ValidationException(_("The selected journalplan is associated with the securitygroup '{0}' which you are not a member of.\nYou can only use the journalplan if the access restriction on the case is extended to include yourself.", secGroup.Name));
			}
		}

		/// <summary>
		/// Get the SecurityGroup belonging to the selected journalplan
		/// </summary>
		/// <param name="journalPlanCode"></param>
		/// <returns></returns>
		private int? GetSecurityGroupForSelectedJournalPlan(int? journalPlanCode)
		{
			if (journalPlanCode.HasValue)
			{
				var jpCode = EnumTypeItemDetailsHandler.Get(journalPlanCode.Value);
				if (jpCode != null && jpCode.AccessGroupId.HasValue)
				{
					return jpCode.AccessGroupId.Value;
				}
			}

			return null;
		}

		/// <summary>
		/// Gets the user's security group or the security group for the unit (as specified in settings)
		/// </summary>
		/// <returns></returns>
		private EsdhParty GetFavoriteSecurityGroupAsEsdhParty()
		{
			var favoriteGroup = GetFavoriteSecurityGroup();
			if (favoriteGroup.HasValue)
			{
				var securityGroupIndex = AccessHandler.GetSecurityGroupDocId(favoriteGroup.Value);
				if (securityGroupIndex.HasValue)
					return EsdhPartyHandler.GetPartyFromPartyRegistry(securityGroupIndex.Value, CurrentUserInfo);
			}
			return null;
		}

		private int? GetFavoriteSecurityGroup()
		{
			// Settings are read with user id 0.
			return F2UserSettings.GetSettingsForUser(0).FavoriteSecurityGroup;
		}
		#endregion

		#region Close/Open
        /// <summary>
        /// This tests as much as possible to check whether the case can be closed without breaking anything.
        /// 
        /// This does not check whether the user can edit all documents etc. to be closed...
        /// </summary>
        public CanResult CheckNoActiveEditors(F2Case f2Case)
        {
            // Editors on the case node itself and editors who are the current user are excluded,
            // so only other people's editing of related dossiers and documents blocks closing.
            List<F2ConcurrentEditorInfo> allDocumentEditors = new DocumentEditorsService().GetAllRelatedDocumentEditors(f2Case.NodeId).Where(de=>de.NodeId!=f2Case.NodeId && de.UserId!=CurrentUserInfo.StaffId).ToList();

            if (allDocumentEditors.Count == 0)
                return CanResult.Success;

            var sb = new StringBuilder();

            sb.AppendLine(_("The case {0} could not be closed.", f2Case.F2CaseNumber)).AppendLine();
			if(allDocumentEditors.Count==1)
				sb.AppendLine(_("The case has one dossier or document which is being edited:"));
			else
				sb.AppendLine(_("The case has {0} dossiers and documents which are being edited:", allDocumentEditors.Count()));

            // Only items the user may read are listed by name; editors with no node id are counted
            // in the total but never listed.
            List<F2ConcurrentEditorInfo> editorsUserCanSee = allDocumentEditors.Where(ed => ed.NodeId.HasValue && AccessHandler.AccessRightRead(ed.NodeId.Value, CurrentUserInfo.StaffId)).ToList();

            if (editorsUserCanSee.Any(ed=>ed.NodeType.GetValueOrDefault()==NodeTypes.EsdhDossier))
                sb.AppendLine().AppendLine(_("Dossiers:"));
            foreach (F2ConcurrentEditorInfo cedi in editorsUserCanSee.Where(ed=>ed.NodeType.GetValueOrDefault()==NodeTypes.EsdhDossier))
            {
                F2Dossier dossier = DossierHandler.Read(cedi.NodeId.Value);
                var odi = new OpenDossierInfo(dossier);
                sb.Append("- ").AppendLine(odi.DisplayText);
            }


            if (editorsUserCanSee.Any(ed => ed.NodeType.GetValueOrDefault() == NodeTypes.Document))
                sb.AppendLine().AppendLine(_("Documents:"));

            foreach (F2ConcurrentEditorInfo cedi in editorsUserCanSee.Where(ed => ed.NodeType.GetValueOrDefault() == NodeTypes.Document))
            {
                var document = DocHandler.GetDocumentInfo(cedi.NodeId.Value, -1, CurrentUserInfo);
                sb.Append("- ").AppendLine(document.Title);
            }

            // The count difference tells the user that hidden items exist without naming them. For
            // example, 3 editors with 1 readable gives the general message plus one listed item.
            if (allDocumentEditors.Count != editorsUserCanSee.Count)
                sb.AppendLine().AppendLine(_("Some dossiers and documents cannot be viewed due to access restrictions."));

            return CanResult.Failure(sb.ToString());
        }

        private void CheckNoOpenDossiersWhichUserCannotEdit(F2Case f2case)
        {
            // Access checks are turned off for the search so dossiers the user cannot read are
            // still found and can block closing.
            var dossierHandler = new F2DossierHandler() {DisableAccessChecksOnReads = true};

            F2DossierSearchArguments args = F2DossierSearchArguments.ConstructEmpty(Product.F2.Common.StandardSearch.NoStandardSearch);
            args.ParentId = f2case.NodeId;
            args.Status = StatusTypesSearch.InProgress;
            args.StatusTypeSearch = BaseDocumentTypesSearch.Dossiers;

            // Only the first 200 open dossiers are examined; blocking dossiers beyond that number
            // are not found.
            F2DossierSearchResult f2DossierSearchResult = dossierHandler.Search(args, 200);

            if (f2DossierSearchResult == null || f2DossierSearchResult.Dossiers == null)
                return;

            List<OpenDossierInfo> dossiersYouCannotEditAndWhichAreOpen =
                f2DossierSearchResult.Dossiers.Where(d => !d.CanEdit() || !AccessHandler.AccessRightRead(d.NodeId, CurrentUserInfo.StaffId)).Select(d=>new OpenDossierInfo(d)).ToList();

            if (dossiersYouCannotEditAndWhichAreOpen.Any())
            {
                var sb = new StringBuilder();
                sb.AppendLine(_("The case {0} could not be closed.", f2case.F2CaseNumber)).AppendLine();

                if(dossiersYouCannotEditAndWhichAreOpen.Count==1)
                    sb.AppendLine(_("The case has one open dossier which you don't have necessary rights to close:"));
                else
                    sb.AppendLine(_("The case has {0} open dossiers which you don't have necessary rights to close:", dossiersYouCannotEditAndWhichAreOpen.Count));

                foreach (OpenDossierInfo d in dossiersYouCannotEditAndWhichAreOpen)
                    sb.Append("-").AppendLine(d.DisplayText);

                sb.AppendLine().AppendLine( _("The case cannot be closed as long as these dossiers are open, and you don't have the necessary rights to close them."));
                
                throw new ValidationException(sb.ToString());
            }
        }

        #endregion
		#region TaskGuide
		/// <summary>
		/// Creates a task guide, and copies the tasks to the newly created case.
		/// </summary>
		/// <param name="taskGuideKey">The task guide key.</param>
		/// <param name="caseNodeId">The case node id.</param>
		private IHavePendingTaskGuideScripts CreateTaskGuide(string taskGuideKey, long caseNodeId)
		{
			// No key means no task guide; callers must handle a null result.
			if (taskGuideKey == null) return null;

			return TaskManagementService.InstantiateAndSaveTaskGuide(taskGuideKey, caseNodeId, false);
		}
		#endregion

		#region Get other shared cache-obsolete-items
		/// <summary>
		///Gets an arbitrary F2dossier that belongs to the case
		/// </summary>
		/// <param name="f2Case">the case</param>
		/// <returns>the dossier</returns>
		private F2Dossier GetArbitraryDossierForCase(F2Case f2Case)
		{
			F2Dossier f2Dossier = null;

			F2DossierSearchArguments f2DossierSearchArguments = F2DossierSearchArguments.Empty();
			f2DossierSearchArguments.ParentId = f2Case.NodeId;

			// Only one result is requested, so which dossier comes back depends on the search's
			// ordering.
			F2DossierSearchResult f2DossierSearchResult = DossierHandler.Search(f2DossierSearchArguments, 1);

			if ((f2DossierSearchResult != null) && f2DossierSearchResult.Dossiers != null && f2DossierSearchResult.Dossiers.Count > 0)
				f2Dossier = f2DossierSearchResult.Dossiers[0];

			return f2Dossier;
		}
		#endregion

		/// <summary>
		/// Toggles the current caseStatus  - CLOSES OR OPENS the case
		/// </summary>
		/// <param name="f2Case">Case to update</param>
		/// <param name="status">The new requested status</param>
		/// <exception cref="ValidationException">CaseErrorReason.Closed</exception>
		/// <exception cref="ObjectLockedException"></exception>
		/// <exception cref="AccessDeniedException"></exception>
		/// <exception cref="ValidationException">CaseErrorReason.Open</exception>
		private void ToggleCaseStatus(F2Case f2Case, CaseBase.CaseStatus status)
		{
			switch (status)
			{
				case CaseBase.CaseStatus.Closed:
					CloseCase(f2Case);
					break;
				case CaseBase.CaseStatus.Open:
					OpenCase(f2Case);
					break;
				default:
					// Only Open and Closed can be set; any other status throws.
					throw new NotSupportedException(string.Format("Value '{0}' of enum type CaseStatus is not supported", status));
			}
		}

		private void CloseCase(F2Case f2Case)
		{
			// Write access is checked before the status, so a user without access gets
			// AccessDenied even for a case that is already closed.
			ThrowIfCannotEdit(f2Case);

			if (f2Case.Status == CaseBase.CaseStatus.Closed)
				throw new ValidationException(CaseErrorReason.Closed, _("The case {0} is already closed.", f2Case.F2CaseNumber));

			// A lock reason becomes ObjectLockedException so callers can tell a temporary lock
			// from a lasting lack of rights.
			CanResult caseCanBeClosed = f2Case.CanCloseCaseWithResult();
			if (caseCanBeClosed.Cannot)
			{
				if (caseCanBeClosed.Reason == CaseErrorReason.Locked)
					throw new ObjectLockedException(f2Case.NodeId, caseCanBeClosed.Message);
				throw new AccessDeniedException(caseCanBeClosed.Message, false, true);
			}

			// The editor and open-dossier checks apply only when case status means "Active"; under
			// other semantics a case closes even while others are editing.
			if (CaseHandler.CaseStatusSemantics == F2Case.CaseStatusSemantics.Full)
			{
				// Active editors are checked before open dossiers, so when both problems exist the
				// user sees the editor message first.
				CheckNoActiveEditors(f2Case).ThrowIfCannot();
				CheckNoOpenDossiersWhichUserCannotEdit(f2Case);
			}

			this.CaseHandler.CloseCase(f2Case);
		}

		private void OpenCase(F2Case f2Case)
		{
			ThrowIfCannotEdit(f2Case);

			if (f2Case.Status == CaseBase.CaseStatus.Open)
				throw new ValidationException(CaseErrorReason.Open, _("The case {0} is already open.", f2Case.F2CaseNumber));

			CanResult caseCanBeReopened = f2Case.CanReopenCaseWithResult();
			if (caseCanBeReopened.Cannot)
			{
				if (caseCanBeReopened.Reason == CaseErrorReason.Locked)
					throw new ObjectLockedException(f2Case.NodeId, caseCanBeReopened.Message);
				throw new AccessDeniedException(caseCanBeReopened.Message, false, true);
			}
			this.CaseHandler.OpenCase(f2Case);
		}

		private void ThrowIfCannotEdit(F2Case f2Case)
		{
			if (!f2Case.UserHasWriteAccess)
				throw new AccessDeniedException(_("You cannot edit the case: {0} - {1}", f2Case.F2CaseNumber, f2Case.Title), false, true);
		}
        #region Action code
        private List<EnumTypeItem> GetActionCodeList(IEnumerable<int> actionCodeValues)
        {
            return (actionCodeValues ?? Enumerable.Empty<int>())
                .Select(a => EnumTypeItemsHandler.GetItemByIdLocalized(a)).ToList();
        }
        #endregion
    }
}
