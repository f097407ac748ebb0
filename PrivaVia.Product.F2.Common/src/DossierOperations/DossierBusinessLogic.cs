/*
 * Decides whether the current user may act on one dossier: edit its documents, create or activate
 * versions, bin, delete, move, send, reply, edit fields or show its history. Each check returns a
 * CanResult carrying a localized reason on failure. Each check runs a fixed sequence of guards and
 * returns at the first failure, so the order of the guards decides which message the user sees.
 * Many bool methods just wrap a CanResult variant. The static Allows methods evaluate a set of
 * dossiers and pass if any one of them passes. All checks share the dossier instance, the current
 * user information and lazily resolved shared settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Castle;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.ErrorHandling;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.DossierOperations;

/// <summary>
/// Most of the logic in the F2Dossier object has been moved here
/// </summary>
	public class DossierBusinessLogic
	{
		/// <summary>
		/// Source of the current user, used for privilege checks and for comparing user and
		/// organization ids against the dossier.
		/// </summary>
		readonly ICurrentUserInformation CurrentUserInformation;

		/// <summary>
		/// Backing field for SharedSettingsService; it stays null until the property is first read.
		/// </summary>
		ISharedSettingsService _sharedSettingsService;

		/// <summary>
		/// Resolves the settings service from the container on first use and caches it, so later
		/// reads on the same instance reuse it.
		/// </summary>
		ISharedSettingsService SharedSettingsService => _sharedSettingsService ?? (_sharedSettingsService = ObjectContainer.PrivaViaInstance.Resolve<ISharedSettingsService>());
		/// <summary>
		/// Read through on every access, so it reflects whatever the user information holds at that
		/// moment.
		/// </summary>
		EsdhUserInfo CurrentUser => CurrentUserInformation.CurrentUserInfo;

		/// <summary>
		/// The dossier that every check inspects; it is set once in the constructor.
		/// </summary>
		readonly F2Dossier Dossier;

		#region Localization

		/// <summary>
		/// Localization shorthand: every user-facing message passes through _ with optional format
		/// arguments, e.g. _("... '{0}' ...", Dossier.Title).
		/// </summary>
		static readonly LocalizeFormatDelegate _ = new LocalizeFormatDelegate(FileLocalizer.Default.Localize);

		#endregion

		#region Constructor Variations

		/// <summary>
		/// Convenience constructor used by the static helpers. It takes the current user context
		/// from the container, so an ICurrentUserService must be registered.
		/// </summary>
		public DossierBusinessLogic(F2Dossier dossier)
			: this(dossier, ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context)
		{
		}

		public DossierBusinessLogic(F2Dossier dossier, ICurrentUserInformation currentUserInformation)
		{
			// Checks run against a new F2Dossier built from the argument, not against the caller's
			// instance.
			Dossier = new F2Dossier(dossier);
			CurrentUserInformation = currentUserInformation;
		}

		#endregion

		#region Edit checks
		/// <summary>
		/// Use this function before allowing (Can) editing the Dossier or, for instance, adding documents to it.
		/// Gives a message describing why not if result is false.
		/// </summary>
		/// <returns></returns>
		public CanResult CanEditDocumentsWithResult(bool locked, CaseBase.CaseStatus caseStatus = CaseBase.CaseStatus.Open)
		{
			// Guards run in this order and the first failure returns. For example, a dossier with
			// BinnedBy set that is also locked reports the deleted message, not the lock.
			// caseStatus defaults to Open, so callers that omit it never hit the closed-case
			// guard.
			if (!Dossier.ActiveVersion)
				return CanResult.Failure(_("The dossier is not the active version."));

			// BinnedBy is tested before access, while IsBinned is tested later, after the locked
			// argument.
			if (Dossier.BinnedBy.HasValue)
				return CanResult.Failure(_("The document's dossier is deleted."));

			// A failed access result is returned unchanged, so its own message reaches the caller.
			var access = Dossier.HasEditAccessWithResult();
			if (!access.Can)
				return access;

			if (locked)
				return CanResult.Failure(_("The document's dossier has been locked."));

			if (Dossier.IsBinned)
				return CanResult.Failure(_("The documents cannot be edited because the dossier is in the bin."));

			// All three conditions are required: an approved approval process blocks editing only
			// while the shared setting to lock documents after approval is on.
			if (Dossier.HasApprovalProcess && Dossier.ApprovalProcessApproved && SharedSettingsService.ApprovalProcessLockDocumentsAfterApproved)
				return CanResult.Failure(_("Documents on an approved approval process cannot be edited."));

			if (Dossier.NodeIsLocked)
				return CanResult.Failure(_("The dossier is locked."));

			var closedCaseSemantics = SharedSettingsService.F2CaseClosedSemantics;
			// A closed case blocks only when closed-case semantics are Full. With any other
			// semantics, a Closed status passes this guard.
			if (caseStatus == CaseBase.CaseStatus.Closed && closedCaseSemantics == F2Case.CaseStatusSemantics.Full)
				return CanResult.Failure(_("The dossier cannot be edited because it belongs to a closed case."));

			return CanResult.Success;
		}

		public CanResult CanEditDocuments(bool locked)
		{
			// Passes no case status, so the default Open applies and the closed-case guard cannot
			// fail here.
			return CanEditDocumentsWithResult(locked);
		}

		/// <summary>
		/// Use this function before allowing drag-and-drop reordering of documents.
		/// </summary>
		public bool CanChangeDocumentOrdering()
		{
			return Dossier.CanEdit();
		}

		public bool CanEditArchived()
		{
			return Dossier.CanEditArchived();
		}

		/// <summary>
		/// Use this function before allowing (Can) creating a new version.
		/// </summary>
		/// <returns></returns>
		public CanResult CanCreateNewVersion(CaseBase.CaseStatus? caseStatus)
		{
			// The version check, which includes write access, must pass before the shared version
			// checks decide.
			var result = Dossier.CanAlterVersions();
			if (!result.Can)
				return result;

			return CanActOnVersions(caseStatus);
		}

		/// <summary>
		/// Use this function before allowing (Can) activating a previous version
		/// </summary>
		/// <returns></returns>
		public CanResult CanActivatePreviousVersion(CaseBase.CaseStatus? caseStatus)
		{
			// Activating an older version needs only write access, while creating a new one goes
			// through CanAlterVersions. Both then share CanActOnVersions.
			var result = Dossier.WriteAccessWithResult();
			if (!result.Can)
				return result;

			return CanActOnVersions(caseStatus);
		}

		/// <summary>
		/// Shared guards for version operations, in order: binned, already sent (MailSendDate set),
		/// closed case under Full semantics, then node lock. A null caseStatus never equals Closed,
		/// so it passes the case guard.
		/// </summary>
		private CanResult CanActOnVersions(CaseBase.CaseStatus? caseStatus)
		{
			if (Dossier.BinnedBy.HasValue)
				return CanResult.Failure(_("Dossier has been binned"));

			if (Dossier.MailSendDate.HasValue)
				return CanResult.Failure(_("Dossier has been sent"));

			var closedCaseSemantics = SharedSettingsService.F2CaseClosedSemantics;
			if (caseStatus == CaseBase.CaseStatus.Closed && closedCaseSemantics == F2Case.CaseStatusSemantics.Full)
				return CanResult.Failure(_("Case is closed"));

			if (Dossier.NodeIsLocked)
				return CanResult.Failure(_("The dossier is locked."));

			return CanResult.Success;
		}

		/// <summary>
		/// Use this function before allowing (Can) putting dossier in users bin.
		/// Gives a message describing why not if result is false.
		/// </summary>
		/// <returns></returns>
		public CanResult CanPutInBinWithResult()
		{
			// Either flag means the dossier is already gone for this user. Otherwise the ordinary
			// delete checks decide, using the Normal wording.
			if (Dossier.IsBinned || Dossier.InCurrentUsersBin)
				return CanResult.Failure(_("The dossier is already deleted."));

			return CanDeleteWithResult();
		}

		public bool CanPutInBin()
		{
			return CanPutInBinWithResult().Can;
		}

		public static bool AllowsUndelete(IEnumerable<F2Dossier> dossiers)
		{
			// True if at least one dossier passes, and false for an empty sequence. The same
			// any-passes rule applies to the Allows methods below.
			return dossiers.Any(d => d.CanUndelete().Can);
		}

		public static bool AllowsMoveTo(F2Dossier.ArchiveLocationType moveTo, IEnumerable<F2Dossier> dossiers)
		{
			// Each dossier is checked with its own access type and approval-process flag.
			return dossiers.Any(d => new DossierBusinessLogic(d).CanMoveTo(moveTo, d.AccessType, d.HasApprovalProcess));
		}

		public static bool AllowsDeletePermanently(IEnumerable<F2Dossier> dossiers)
		{
			// Each dossier is evaluated with a fresh logic object built from the container's
			// current user.
			return dossiers.Any(d => new DossierBusinessLogic(d).CanDeletePermanently());
		}

		public static bool AllowRemoveFromMyBin(IEnumerable<F2Dossier> dossiers)
		{
			return dossiers.Any(d => new DossierBusinessLogic(d).CanRemoveFromMyBin.Can);
		}

		public static bool AllowsPutInBin(IEnumerable<F2Dossier> dossiers)
		{
			return dossiers.Any(d => new DossierBusinessLogic(d).CanPutInBinWithResult().Can);
		}

		public static CanResult AllowsPutInBinWithResult(IEnumerable<F2Dossier> dossiers)
		{
			// Unlike AllowsPutInBin, this returns the collected failure reasons when no dossier
			// passes.
			return AllowsPutInBinHelper(dossiers, dossier => new DossierBusinessLogic(dossier).CanPutInBinWithResult());
		}

		public static bool AllowsPutInBinForMe(IEnumerable<F2Dossier> dossiers)
		{
			return AllowsPutInBinForMeWithResult(dossiers).Can;
		}

		public static CanResult AllowsPutInBinForMeWithResult(IEnumerable<F2Dossier> dossiers)
		{
			return AllowsPutInBinHelper(dossiers, dossier => new DossierBusinessLogic(dossier).CanBinForMe());
		}

		/// <summary>
		/// Returns Success at the first dossier that passes. Otherwise it gathers non-blank failure
		/// messages, one per line, up to six; after that the rest are skipped and a row of dots is
		/// appended. For example, ten failing dossiers give six message lines plus the dots, and an
		/// empty sequence gives a Failure with an empty message.
		/// </summary>
		static CanResult AllowsPutInBinHelper(IEnumerable<F2Dossier> dossiers, Func<F2Dossier, CanResult> canDeleteEvaluator)
		{
			var result = "";
			var failures = 0;

			foreach (var dossier in dossiers)
			{
				var cr = canDeleteEvaluator(dossier);

				if (cr.Can)
					return CanResult.Success;

				// Blank messages are skipped and don't count toward the limit of six.
				if (string.IsNullOrWhiteSpace(cr.Message) || failures > 5)
					continue;

				result += cr.Message + "\n";
				failures++;
			}

			if (failures > 5)
				result += "..................";

			return CanResult.Failure(result);
		}

		public static bool AllowsForceDeleteDossierForEveryone(F2Dossier dossier, DateTime whatUserThinksIsTheDossiersLastUpdated)
		{
			return new DossierBusinessLogic(dossier).CanForceDeleteDossierForEveryone(whatUserThinksIsTheDossiersLastUpdated);
		}

		/// <summary>
		/// Static counterpart that builds a logic object for the given dossier with the container's
		/// current user.
		/// </summary>
		public static CanResult CanForceDeleteDossierForEveryone(F2Dossier dossier, DateTime whatUserThinksIsTheDossiersLastUpdated)
		{
			return new DossierBusinessLogic(dossier).CanForceDeleteDossierForEveryoneWithResult(whatUserThinksIsTheDossiersLastUpdated);
		}

		public bool CanDelete()
		{
			return CanDeleteWithResult().Can;
		}

		/// <summary>
		/// Use this function before allowing (Can) deleting dossier.
		/// Gives a message describing why not if result is false.
		/// </summary>
		/// <returns></returns>
		public CanResult CanDeleteWithResult(F2Dossier.ArchiveLocationType type = F2Dossier.ArchiveLocationType.Normal)
		{
			// Delete and move share one rule set; the type only selects the wording of the failure
			// messages.
			return CanDeleteOrMoveWithResultBase(type);
		}

		public bool CanMove(F2Dossier.ArchiveLocationType type = F2Dossier.ArchiveLocationType.Normal)
		{
			return CanMoveWithResult(type).Can;
		}

		public CanResult CanMoveWithResult(F2Dossier.ArchiveLocationType type = F2Dossier.ArchiveLocationType.Normal)
		{
			return CanDeleteOrMoveWithResultBase(type);
		}

		/// <summary>
		/// Determines which dossiers can be deleted or moved
		/// </summary>
		/// <returns></returns>
		CanResult CanDeleteOrMoveWithResultBase(F2Dossier.ArchiveLocationType type = F2Dossier.ArchiveLocationType.Normal)
		{
			//Endorsements

			if (Dossier.HasUnseenEndorsements)
				return ErrorOnHasUnseenEndorsements(type);

			// Checked after endorsements, so a dossier with both unseen endorsements and unseen
			// requisitions reports the endorsements.
			if (Dossier.HasUnseenRequisitions)
				return ErrorOnHasUnseenRequisitions(type);

			// Edit rights come after the unseen-item guards, so those messages take precedence
			// over an access failure.
			var editResult = Dossier.CanEditWithResult();
			if (editResult.Cannot)
				return editResult;

			// A dossier number marks the dossier as filed, and a filed dossier can be neither
			// deleted nor moved.
			if (Dossier.F2DossierNumber.HasValue)
				return ErrorOnDossierIsFiled(type);

			// Blocks only a started, uncancelled approval process, and only while the shared
			// setting forbids deleting dossiers with active approvals.
			if (Dossier.HasApprovalProcess && !ObjectContainer.PrivaViaInstance.Resolve<ISharedSettingsService>().CanDeleteDossiersWithActiveApprovals && Dossier.ApprovalProcessStarted && !Dossier.ApprovalProcessCancelled)
			{
				return CanResult.Failure(_("There is an active approval on the dossier"));
			}

			return CanResult.Success;
		}

		/// <summary>
		/// Use this function before allowing (Can) users to putting dossier in bin.
		/// Gives a message describing why not if result is false.
		/// </summary>
		/// <returns></returns>
		public CanResult CanBinForMe()
		{
			// The two already-deleted states get separate messages: binned for everyone, or
			// already in this user's bin.
			if (Dossier.IsBinned)
				return CanResult.Failure(_("Cannot bin dossier, since it is binned already"));
			if (Dossier.InCurrentUsersBin)
				return CanResult.Failure(_("The dossier has already been deleted for you, but will still appear in search lists that are also visible to others."));
			return CanDeleteForMe();
		}

		public CanResult CanSoftDeleteForMe()
		{
			return CanDeleteForMe();
		}

		CanResult CanDeleteForMe()
		{
			// Deleting for me only requires the shared setting, a location other than Library or
			// Private, the active version, and a dossier that is not filed.
			if (!SharedSettingsService.SharedDossiersDeletedForMeOnlyEnabled)
				return CanResult.Failure(_("F2 is not configured to allow dossiers to be deleted for me only."));

			if (Dossier.ArchiveLocation == F2Dossier.ArchiveLocationType.Library)
				return CanResult.Failure(_("Dossiers in the library cannot be deleted for me only."));

			if (Dossier.ArchiveLocation == F2Dossier.ArchiveLocationType.Private)
				return CanResult.Failure(_("Private dossiers cannot be deleted for me only."));

			if (!Dossier.ActiveVersion)
				return CanResult.Failure(_("The dossier is not the active version."));

			// Archived is nullable, and only an explicit true blocks; null passes.
			if (Dossier.Archived == true)
				return CanResult.Failure(_("A filed dossier cannot be deleted."));

			return CanResult.Success;
		}

		/// <summary>
		/// The error builders map the target location to a message. Library and Private get move
		/// wording, and any other value, including Normal, gets delete wording.
		/// </summary>
		CanResult ErrorOnHasUnseenEndorsements(F2Dossier.ArchiveLocationType type)
		{
			if (type == F2Dossier.ArchiveLocationType.Library)
				return CanResult.Failure(_("The dossier can't be moved to library when there are unseen Endorsements."));

			if (type == F2Dossier.ArchiveLocationType.Private)
				return CanResult.Failure(_("The dossier can't be made private when there are unseen Endorsements."));

			return CanResult.Failure(_("The dossier can't be deleted when there are unseen Endorsements."));
		}

		CanResult ErrorOnHasUnseenRequisitions(F2Dossier.ArchiveLocationType type)
		{
			if (type == F2Dossier.ArchiveLocationType.Library)
				return CanResult.Failure(_("The dossier can't be moved to library when there are unseen requisitions."));

			if (type == F2Dossier.ArchiveLocationType.Private)
				return CanResult.Failure(_("The dossier can't be made private when there are unseen requisitions."));

			return CanResult.Failure(_("The dossier can't be deleted when there are unseen requisitions."));
		}

		CanResult ErrorOnDossierIsFiled(F2Dossier.ArchiveLocationType type)
		{
			if (type == F2Dossier.ArchiveLocationType.Library)
				return CanResult.Failure(_("A filed dossier cannot be moved to library."));

			if (type == F2Dossier.ArchiveLocationType.Private)
				return CanResult.Failure(_("A filed dossier cannot be made private."));

			return CanResult.Failure(_("A filed dossier cannot be deleted."));
		}

		/// <summary>
		/// Use this function before allowing (Can) deleting dossier for everyone.
		/// </summary>
		/// <returns></returns>
		public bool CanDeletePermanently()
		{
			// Permanent deletion applies only to dossiers already in the bin that still pass every
			// delete check.
			return Dossier.IsBinned && CanDelete();
		}

		/// <summary>
		/// Use this function before allowing (Can) removing the dossier from the users bin.
		/// </summary>
		/// <returns></returns>
		public CanResult CanRemoveFromMyBin
		{
			get
			{
				// Success exactly when the dossier sits in the current user's bin.
				return Dossier.InCurrentUsersBin ? CanResult.Success : CanResult.Fail;
			}
		}

		public bool CanForceDeleteDossierForEveryone(DateTime whatUserThinksIsTheDossiersLastUpdated)
		{
			return CanForceDeleteDossierForEveryoneWithResult(whatUserThinksIsTheDossiersLastUpdated).Can;
		}

		public CanResult CanForceDeleteDossierForEveryoneWithResult(DateTime whatUserThinksIsTheDossiersLastUpdated)
		{
			// Without the privilege, the failure also carries a factory that creates a
			// MissingPrivilegeException with the same message.
			if (!CurrentUserInformation.HasPrivilege(RolePrivilege.PrivilegeTypeType.CanDeleteSharedDossiersForEveryone))
			{
				var message = _("Only administrators and users with the privilege '{0}' can forcibly delete the dossier for everyone.", RolePrivilege.PrivilegeTypeType.CanDeleteSharedDossiersForEveryone);

				return CanResult.Failure(message, () =>
					new MissingPrivilegeException(message, RolePrivilege.PrivilegeTypeType.CanDeleteSharedDossiersForEveryone));
			}

			// Fails when someone other than the current user made the last update after the time
			// the caller saw. For example, if the caller saw 10:00 and another user updated at
			// 10:05, it fails; if the current user made that update, it passes.
			if (CurrentUser.StaffId != Dossier.LastUpdatedByUserId && whatUserThinksIsTheDossiersLastUpdated < Dossier.LastUpdated)
			{
				return CanResult.Failure(_("The dossier '{0}' wasn't deleted because it has been changed by another user.", Dossier.Title));
			}

			// Passes the dossier's own location so the failure messages use the matching wording.
			return CanDeleteWithResult(Dossier.ArchiveLocation);
		}

		public CanResult CanMoveToWithResult(F2Dossier.ArchiveLocationType moveTo, F2Dossier.AccessTypes accessType, bool hasApprovalProcess)
		{
			CanResult result;

			// The same-location check comes first, so it wins over every other reason.
			if (moveTo == Dossier.ArchiveLocation)
				return CanResult.Failure(_("Dossier is already in this location."));

			if (Dossier.IsBinned)
				return CanResult.Failure(_("A deleted dossier cannot change location."));

			switch (moveTo)
			{
				case F2Dossier.ArchiveLocationType.Private:
					if (hasApprovalProcess)
						return CanResult.Failure(_("An approval process cannot be made private."));

					// Reuses the delete/move guards with Private wording and wraps their message
					// in a "Cannot move dossier" reason.
					var privateTest = CanMoveWithResult(F2Dossier.ArchiveLocationType.Private);
					if (privateTest.Cannot)
						return CanResult.Failure(_("Cannot move dossier. Reason: {0}", privateTest.Message));

					// Only dossiers with Involved access can become private. This is checked after
					// the move guards, so their messages take precedence.
					if (accessType != F2Dossier.AccessTypes.Involved)
						return CanResult.Failure(_("A dossier with access other than '{0}' cannot be made private.", _("Involved")));

					result = CanResult.Success;
					break;
				case F2Dossier.ArchiveLocationType.Library:
					if (hasApprovalProcess)
						return CanResult.Failure(_("An approval process cannot be moved to the library."));

					var libraryTest = CanMoveWithResult(F2Dossier.ArchiveLocationType.Library);
					if (libraryTest.Cannot)
						return CanResult.Failure(_("Cannot move dossier. Reason: {0}", libraryTest.Message));

					result = CanResult.Success;
					break;
				case F2Dossier.ArchiveLocationType.Normal:
					// Moving back to Normal needs only edit rights.
					result = Dossier.CanEditWithResult();
					break;
				default:
					// Reached for any ArchiveLocationType value not handled above.
					throw new Exception("Unknown ArchiveLocationType");
			}

			return result;
		}

		public bool CanMoveTo(F2Dossier.ArchiveLocationType moveTo, F2Dossier.AccessTypes accessType, bool hasApprovalProcess)
		{
			return CanMoveToWithResult(moveTo, accessType, hasApprovalProcess).Can;
		}

		public bool CanEditSeen(int? responsibleId)
		{
			// True when a responsible is set and it is either the current user or the current
			// user's organization. A null responsibleId gives false.
			return responsibleId.HasValue && (responsibleId.Value == CurrentUserInformation.CurrentUserId ||
				 (CurrentUserInformation.CurrentUserInfo.OrganizationId.HasValue && responsibleId.Value == CurrentUserInformation.CurrentUserInfo.OrganizationId.Value));
		}
		#endregion

		#region Option checks

		/// <summary>
		/// Used to determine if the dossier has been set to a editable state that allows for users to change responsible.
		/// </summary>
		public bool CanEditResponsible()
		{
			return Dossier.CanEdit() && !Dossier.IsBinned;
		}

		/// <summary>
		/// Determines if current dossier should be allowed to be sent, with a result message explaining why not
		/// </summary>
		/// <returns></returns>
		public CanResult SendEnabledWithResult(bool hasSender, bool hasReceivers, bool hasUnseenEndorsements, bool postalMail, DossierStatusTypes status, bool blockOperationBecauseCaseIsClosed)
		{
			// Guards run in order and the first failure returns. Edit rights come first, so an
			// uneditable dossier reports that even when it also lacks a sender or receivers. The
			// sender, receivers, endorsements, postal mail, status and closed-case inputs all come
			// from the caller.
			var editResult = Dossier.CanEditWithResult();
			if (!editResult.Can)
				return editResult;

			if (Dossier.BinnedBy.HasValue)
			{
				return CanResult.Failure(_("The dossier is deleted."));
			}


			if (!hasSender)
			{
				return CanResult.Failure(_("The dossier can't be sent when there are no sender."));
			}

			if (Dossier.MailSendDate.HasValue)
			{
				return CanResult.Failure(_("The dossier is already sent."));
			}

			if (status == DossierStatusTypes.Closed)
			{
				return CanResult.Failure(_("The dossier can't be sent when it is closed."));
			}

			if (hasUnseenEndorsements)
			{
				return CanResult.Failure(_("The dossier can't be sent when it has unseen endorsements."));
			}

			if (postalMail)
			{
				return CanResult.Failure(_("Dossier is marked as postal mail and cannot be send via F2"));
			}

			if (!hasReceivers)
			{
				return CanResult.Failure(_("The dossier can't be sent when there are no receivers."));
			}

			if (blockOperationBecauseCaseIsClosed)
			{
				return CanResult.Failure(_("The dossier cannot be sent because it belongs to a closed case."));
			}

			return CanResult.Success;
		}

		public CanResult ReplyAllEnabled(bool hasUnseenEndorsements)
		{
			return ReplyEnabled(hasUnseenEndorsements);
		}

		/// <summary>
		/// Forwarding note should be allowed for dossiers which is external answers
		/// </summary>
		public CanResult ForwardEnabled(bool hasUnseenEndorsements)
		{
			// Digital Mail (NgDP delivery) cannot be forwarded; everything else follows the reply
			// rules.
			if (Dossier.DeliveryType == DeliveryTypes.NgDP)
				return CanResult.Failure(_("Digital Mail cannot be forwarded."));

			return ReplyEnabled(hasUnseenEndorsements);
		}

		/// <summary>
		/// Determines if current dossier can be replied to, with a result message explaining why not. Note, this has nothign to do with logedin user, permissions, access etc
		/// </summary>
		public CanResult ReplyEnabled(bool hasUnseenEndorsements)
		{
			// ReplyAllEnabled and ForwardEnabled also end here, so all reply variants share one
			// rule set.
			return ReplyEnabledwithResult(hasUnseenEndorsements);
		}

		/// <summary>
		/// Determines if current dossier can be replied to, with a result message explaining why not. Note, this has nothign to do with logedin user, permissions, access etc
		/// </summary>
		public CanResult ReplyEnabledwithResult(bool hasUnseenEndorsements)
		{
			// Sent digital mail can never be replied to, and received digital mail only when the
			// sender allowed it. Every dossier must also have been sent, must not be deleted, and
			// must have no unseen endorsement.
			if (Dossier.DossierType == DossierTypes.SendNgDP)
				return CanResult.Failure(_("Cannot reply to sent Digital Mail."));

			if (Dossier.DossierType == DossierTypes.ReceivedNgDP && !Dossier.NgDPCanReply)
				return CanResult.Failure(_("Sender marked the digital mail as do not reply."));

			if (!Dossier.MailSendDate.HasValue)
			{
				return CanResult.Failure(_("The dossier hasn't been sent."));
			}

			if (Dossier.BinnedBy.HasValue)
			{
				return CanResult.Failure(_("The dossier is deleted."));
			}

			if (hasUnseenEndorsements)
			{
				return CanResult.Failure(_("You cannot reply to the dossier because an unseen endorsement exists."));

			}

			return CanResult.Success;
		}

		public bool IsResponsibleOrNoResponsible()
		{
			// True when no responsible is set or when the current user is the responsible.
			return !Dossier.ResponsibleId.HasValue || CurrentUserInformation.CurrentUserId == Dossier.ResponsibleId.Value;
		}

		public bool IsResponsibleOrNoResponsibleAndCreatedByUser()
		{
			// Stricter than IsResponsibleOrNoResponsible: when no responsible is set, only the
			// creator qualifies.
			return (!Dossier.ResponsibleId.HasValue && (Dossier.CreatedByUserId == CurrentUserInformation.CurrentUserId)) ||
					 (Dossier.ResponsibleId.HasValue && CurrentUserInformation.CurrentUserId == Dossier.ResponsibleId.Value);
		}

		/// <summary>
		/// Bool twin of CanEditStatusWithResult, applying the same guards in the same order.
		/// </summary>
		public bool CanEditStatus(bool hasUnseenEndorsements)
		{
			if (Dossier.InLibrary)
				return false;

			if (Dossier.IsBinned)
				return false;

			if (Dossier.CanEdit())
			{
				// Unseen endorsements block status changes only while the dossier is in progress.
				if (Dossier.Status == DossierStatusTypes.InProgress && hasUnseenEndorsements)
					return false;

				return true;
			}

			return false;
		}

		public CanResult CanEditStatusWithResult(bool hasUnseenEndorsements)
		{
			if (Dossier.InLibrary)
				return CanResult.Failure(_("Status of library dossiers cannot be edited"));

			if (Dossier.IsBinned)
				return CanResult.Failure(_("Status of binned dossiers cannot be edited"));

			// When the edit check fails, its result is returned unchanged with its message.
			var r = Dossier.CanEditWithResult();

			if (r.Can)
			{
				if (Dossier.Status == DossierStatusTypes.InProgress && hasUnseenEndorsements)
					return CanResult.Failure(_("Dossers with unseen remarks cannot be closed"));

				return CanResult.Success;
			}

			return r;
		}

		/// <summary>
		/// Determines if current dossier should be allowed to be edited with regards to title
		/// </summary>
		/// <returns></returns>
		public bool CanEditTitle()
		{
			if (Dossier.IsBinned)
				return false;

			return Dossier.CanEdit();
		}
		#endregion

		#region Receivers check
		public bool CanEditTo()
		{
			return CanEditToWithResult().Can;
		}

		public bool CanEditFrom()
		{
			return CanEditToFromCCSharedWithResult().Can;
		}

		public bool CanEditCC()
		{
			return CanEditToFromCCSharedWithResult().Can;
		}

		public bool CanEditBcc()
		{
			// Bcc needs only edit rights and an unsent dossier.
			return (Dossier.CanEdit() && !Dossier.MailSendDate.HasValue);
		}

		public CanResult CanEditToWithResult()
		{
			// The shared result is computed first, but a requisition answer fails with its own
			// message even when the shared check also failed.
			var result = CanEditToFromCCSharedWithResult();

			if (Dossier.ExternalMessageType == ExternalMessage.ExternalMessageTypes.RequisitionAnswer ||
				 Dossier.ExternalMessageType == ExternalMessage.ExternalMessageTypes.DistributedRequisitionAnswer)
			{
				return CanResult.Failure(_("To can't be edited because the dossier is marked as an external requisition answer."));
			}

			return result;
		}

		public CanResult CanEditToFromCCSharedWithResult()
		{
			var result = Dossier.CanEditWithResult();

			if (!result.Can)
				return result;

			// Mail imported from a mailbox keeps its addresses editable even though its send date
			// is set.
			if (Dossier.MailSendDate.HasValue && !Dossier.IsImportedFromMail)
			{
				return CanResult.Failure(_("From, To, CC and Bcc can't be edited when the dossier are sendt."));
			}

			if (Dossier.IsBinned)
			{
				return CanResult.Failure(_("From, To, CC and Bcc can't be edited because the dossier is in the bin."));
			}

			// Only Requisition is blocked here; requisition answers are blocked for To alone, in
			// CanEditToWithResult.
			if (Dossier.ExternalMessageType == ExternalMessage.ExternalMessageTypes.Requisition)
			{
				return CanResult.Failure(_("From, To, CC and Bcc can't be edited because the dossier is marked as an external requisition."));
			}

			return CanResult.Success;
		}

		/// <summary>
		/// Used to determine if users can replace all receivers on the dossier with requisition
		/// </summary>
		/// <returns></returns>
		public bool CanReplaceReceivers()
		{
			return CanReplaceReceiversResult().Can;
		}

		/// <summary>
		/// Used to determine if users can replace all receivers on the dossier with requisition
		/// </summary>
		/// <returns></returns>
		public CanResult CanReplaceReceiversResult()
		{
			var result = Dossier.CanEditWithResult();
			if (!result.Can)
				return result;

			if (Dossier.IsBinned)
			{
				return CanResult.Failure(_("From, To, CC and Bcc can't be edited because the dossier is in the bin."));
			}

			return CanResult.Success;
		}

		/// <summary>
		/// Used to determine if users can change the delivery type of the dossier
		/// </summary>
		/// <returns></returns>
		public CanResult CanChangeDeliveryType(DeliveryTypes? currentDeliveryType, DeliveryTypes newDeliveryType)
		{
			// Choosing the current type fails before edit rights are checked. A null current type
			// never equals the new one, so it passes this guard.
			if (currentDeliveryType == newDeliveryType)
				return CanResult.Failure(_("This is the current state"));

			var result = Dossier.CanEditWithResult();
			if (result.Cannot)
				return result;

			if (Dossier.MailSendDate.HasValue)
				return CanResult.Failure(_("Cannot change delivery type on a sent or received delivery"));

			// Distributed requisitions and their answers keep their delivery type.
			if (currentDeliveryType == DeliveryTypes.DistributedRequisitionAnswer ||
				 currentDeliveryType == DeliveryTypes.DistributedRequisition)
				return CanResult.Failure(_("Cannot change delivery type on distributed requisition"));

			if (Dossier.IsPrivate)
				return CanResult.Failure(_("Dossier is private"));

			return CanResult.Success;
		}
		#endregion

		#region Menu option checks
		/// <summary>
		/// Used to determine if the archive log can be shown for the current active version
		/// </summary>
		/// <returns></returns>
		public bool CanShowArchiveLog()
		{
			return CanShowArchiveLogWithResult().Can;
		}

		/// <summary>
		/// Used to determine if the archive log can be shown for the current version
		/// </summary>
		/// <returns></returns>
		public CanResult CanShowArchiveLogWithResult()
		{
			// History is available only for the active version; older versions fail with a reason.
			if (!Dossier.ActiveVersion)
				return CanResult.Failure(_("The history can only be showed for the active version."));

			return CanResult.Success;
		}
		#endregion
	}
