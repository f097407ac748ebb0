using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using PrivaVia.Database.Generic;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common.Interfaces;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common
{/// <summary>
    /// Full F2 dosssier class
    /// </summary>
    public partial class F2Dossier
    {
        #region Operational state

        /// <summary>
        /// Indicates if the `Dossier` can be edited based upon its current state.
        /// </summary>
        /// <returns></returns>
        public bool CanEdit()
        {
            // Shortcut that returns only the Can flag.
            return CanEditWithResult().Can;
        }

        /// <summary>
        /// Indicates if the `Dossier` can be edited based upon its current state.
        /// </summary>
        /// <remarks>
        /// <para>A dossier can not be edited if:</para>
        /// <para>* It is not active.</para>
        /// <para>* The current user has no write access to the dossier.</para>
        /// <para>* The dossier is locked.</para>
        /// </remarks>
        public CanResult CanEditWithResult()
        {
            // Checks run in order and the first failure is returned, so the message reflects the
            // first rule broken: active version, then write access, then lock.
            if (!ActiveVersion) return CanResult.Failure(_("The dossier is not the active version."));

            if (!WriteAccessToDossier) return CanResult.Failure(_("You do not have write access to the dossier."));

            if (NodeIsLocked) return CanResult.Failure(_("The dossier is locked."));
            return CanResult.Success;
        }

        /// <summary>
        /// Indicates if the `Dossier` can have versions versioning activities alters based upon its current dossier and document access state.
        /// </summary>
        /// <remarks>
        /// <para>A dossier versions can not be altered if:</para>
        /// <para>* The dossier is not active.</para>
        /// <para>* The current user has no write access to the dossier.</para>
        /// </remarks>
        public CanResult CanAlterVersions()
        {
            // Unlike CanEdit, the node lock is not checked, so versions can be altered on a locked
            // dossier.
            if (!ActiveVersion) return CanResult.Failure(_("The dossier is not the active version."));

            return WriteAccessWithResult();
        }

        /// <summary>
        /// Write access only, based on WriteAccessToDossier from nodeaccesslookup.
        /// </summary>
        public CanResult WriteAccessWithResult()
        {
            if (!WriteAccessToDossier) return CanResult.Failure(_("You do not have write access to the dossier."));
            return CanResult.Success;
        }

        /// <summary>
        /// Indicates if the `Dossier` can be sent to the selected recipients
        /// </summary>
        /// <remarks>
        /// The dossier and documents is editable 
        /// The dossier hasn't been sent before
        /// The dossier documents aren't locked if the dossier is closed
        /// </remarks>
        public bool SendAllowed()
        {
            // Must stay in step with SendEnabledWithResult. This boolean version does not require
            // a sender name, while the result version does.
            return CanEdit() && MailSendDate == null && !(DocumentsLocked && Status == DossierStatusTypes.Closed) && !HasUnseenEndorsements && !HasUnseenRequisitions;
        }

        /// <summary>
        /// Indicates if the `Dossier` can be resent, that is if it has been sent before
        /// </summary>
        public bool ResendAllowed()
        {
            // Only requires a prior send. Editability is not checked here; ResendEnabledWithResult
            // checks it.
            return MailSendDate != null;
        }

        /// <summary>
        /// Indicates if the `Dossier` can enter caseworking based upon its current state.
        /// </summary>
        /// <remarks>
        /// <para>A dossier can not enter caseworking if:</para>
        /// <para>* The dossier hasn't been sent. (mail send date makes mail sent)</para>
        /// <para>* The dossier doesn't have a sender nessesary for caseworking.</para>
        /// </remarks>
        public bool CaseWorkEnabled()
        {
            // Requires both a sender and a completed send.
            return !String.IsNullOrEmpty(SenderName) && MailSendDate != null;
        }

        /// <summary>
        /// Indicates if the `Dossier` can be sent based upon its current state.
        /// </summary>
        /// <remarks>
        /// <para>A dossier can not be sent if:</para>
        /// <para>* The dossier isn't editable AND hasn't been sent.</para>
        /// <para>* The dossier doesn't have a sender.  (AND hasn't been sent.)</para>
        /// <para>* The dossier is already sent.</para>
        /// <para>* The dossier is locked by a different user.  (this can make the dossier read only)</para>
        /// </remarks>
        public bool SendEnabled()
        {
            // Shortcut that returns only the Can flag.
            return SendEnabledWithResult().Can;
        }

        /// <summary>
        /// Indicates if the `Dossier` can be sent based upon its current state.
        /// </summary>
        /// <remarks>
        /// <para>A dossier can not be sent if:</para>
        /// <para>* The dossier isn't editable AND hasn't been sent.</para>
        /// <para>* The dossier doesn't have a sender.  (AND hasn't been sent.)</para>
        /// <para>* The dossier is already sent.</para>
        /// <para>* A Locked Closed dossier must have its lock removed first.</para>
        /// <para>* The dossier is locked by a different user.  (this can make the dossier read only)</para>
        /// </remarks>
        public CanResult SendEnabledWithResult()
        {
            // Edit rights are checked first, so their message takes priority.
            var canEdit = CanEditWithResult();
            if (!canEdit.Can) return canEdit;
            if (string.IsNullOrEmpty(SenderName)) return CanResult.Failure(_("The dossier can't be sent when there are no sender."));
            if (MailSendDate != null) return CanResult.Failure(_("The dossier is already sent."));
            if (DocumentsLocked && Status == DossierStatusTypes.Closed) return CanResult.Failure(_("The dossier can't be sent when it is locked and closed."));
            if (HasUnseenEndorsements) return CanResult.Failure(_("The dossier can't be sent when it has unseen endorsements."));
            // The message text is the same as the endorsement one above.
            if (HasUnseenRequisitions) return CanResult.Failure(_("The dossier can't be sent when it has unseen endorsements."));

            return CanResult.Success;
        }

        /// <summary>
        /// Indicates if the `Dossier` can be resend based upon its current state.
        /// </summary>
        /// <remarks>
        /// <para>A dossier can not be resend if:</para>
        /// <para>* The dossier isn't editable.</para>
        /// <para>* The dossier doesn't have a sender.</para>
        /// <para>* The dossier hasn't been sent.</para>
        /// </remarks>
        public bool ResendEnabled()
        {
            // Shortcut that returns only the Can flag.
            return ResendEnabledWithResult().Can;
        }

        /// <summary>
        /// Indicates if the `Dossier` can be resent based upon its current state.
        /// </summary>
        /// <remarks>
        /// <para>A dossier can not be resent if:</para>
        /// <para>* The dossier isn't editable.</para>
        /// <para>* The dossier doesn't have a sender.</para>
        /// <para>* The dossier hasn't been sent.</para>
        /// </remarks>
        public CanResult ResendEnabledWithResult()
        {
            // Edit rights come first, then the sender, then a prior send.
            var canEdit = CanEditWithResult();
            if (!canEdit.Can) return canEdit;
            if (string.IsNullOrEmpty(SenderName)) return CanResult.Failure(_("The dossier can't be sent when there are no sender."));
            if (MailSendDate == null) return CanResult.Failure(_("The dossier hasn't been sent."));

            return CanResult.Success;
        }

        /// <summary>
        /// Indicates if the `Dossier` is a mail invitation
        /// </summary>
        public CanResult CanOpenInEmailClient()
        {
            // Only mail invitations, that is dossiers with an active .ics dossier file, may be
            // opened in the mail client.
            if (IsMailInvitation) return CanResult.Success;

            return CanResult.Failure(_("Dossier is not an email invitation."));
        }

        /// <summary>
        /// Indicates if the `Dossier` documents can be locked/unlocked based upon its current state.
        /// </summary>
        /// <remarks>
        /// <para>Dossier can not unlock documents if:</para>
        /// <para>* The dossier mail has already been sent.</para>
        /// <para>* The permanent document lock is set.</para>
        /// </remarks>
        public CanResult CanEditDocumentsLockWithResult()
        {
            // The sent and permanent checks apply only while documents are locked. Locking an
            // unlocked dossier needs edit rights alone.
            if (DocumentsLocked)
            {
                // A locked email cannot be removed
                if (MailSendDate != null) return CanResult.Failure(_("You cannot remove document lock on sent mails"));

                // The permanent lock blocks unlocking even before the dossier is sent.
                if (DocumentsPermanentlyLocked) return CanResult.Failure(_("You cannot remove the document lock when the permanent document lock is set"));
            }

            // Edit rights apply in every case.
            return CanEditWithResult();
        }

        /// <summary>
        /// Indicates if the `Dossier` can be archived.
        /// </summary>
        /// <remarks>
        /// <para>Dossier can not be archived if:</para>
        /// <para>* The dossier is in the library.</para>
        /// <para>* The dossier is private.</para>
        /// <para>* The dossier is binned.</para>
        /// </remarks>
        public bool ArchiveEnabled()
        {
            // Binned here means BinnedBy is set. The user's own bin is not considered.
            return !IsPrivate && !InLibrary && !BinnedBy.HasValue;
        }

        /// <summary>
        /// Document edit rights: active, not binned, edit or subnode admin access, not locked. The
        /// checks run in that order.
        /// </summary>
        public CanResult HasEditDocumentsRightsWithResult()
        {
            if (!ActiveVersion)
            {
                return CanResult.Failure(_("The dossier is not the active version."));
            }

            else if (this.BinnedBy != null)
            {
                return CanResult.Failure(_("The document's dossier is deleted."));
            }

            // This may succeed through HasDocumentWriteAccess alone, without write access to the
            // dossier itself.
            var hasEditAccessResult = this.HasEditAccessWithResult();
            if (!hasEditAccessResult.Can) return hasEditAccessResult;

            // Locking is checked separately, because the subnode admin path skips
            // CanEditWithResult.
            if (NodeIsLocked)
            {
                return CanResult.Failure(_("The dossier is locked."));
            }

            return hasEditAccessResult;
        }

        /// <summary>
        /// Indicates if the `Dossier` can be edited based upon its current state.
        /// </summary>
        /// <returns></returns>
        public bool HasEditAccess()
        {
            // Shortcut that returns only the Can flag.
            return HasEditAccessWithResult().Can;
        }

        /// <summary>
        /// Indicates if the `Dossier` can be edited based upon its current state.
        /// </summary>
        /// <returns></returns>
        public CanResult HasEditAccessWithResult()
        {
            // Admin rights on subnodes bypass every CanEdit check, including the active version
            // and node lock checks.
            if (this.HasDocumentWriteAccess) return CanResult.Success;

            return CanEditWithResult();
        }

        /// <summary>
        /// Indicates if the access to the `Dossier` can be edited based upon its current state.
        /// </summary>
        /// <remarks>
        /// <para>A dossier access can not be edited if:</para>
        /// <para>* The dossier can't be edited.</para>
        /// <para>* It is a private dossier.</para>
        /// </remarks>
        public bool CanEditAccess()
        {
            // Private dossiers never allow access changes.
            return CanEdit() && !IsPrivate;
        }

        /// <summary>
        /// Indicates if the document access to the `Dossier` can be edited based upon its current state.
        /// </summary>
        /// <remarks>
        /// <para>A dossier document access can not be edited if:</para>
        /// <para>* It is a private dossier.</para>
        /// <para>* It is in the library.</para>
        /// <para>* It is binned.</para>
        /// <para>* The dossier can't be edited.</para>
        /// </remarks>
        public CanResult CanEditDocumentAccessWithResult()
        {
            // These three messages are not passed through the localizer, unlike the other
            // failures.
            if (IsPrivate) return CanResult.Failure("You cannot change dossier document access for private dossiers");
            if (InLibrary) return CanResult.Failure("You cannot change dossier document access for library dossiers");
            if (IsBinned) return CanResult.Failure("You cannot change dossier document access for deleted dossiers");

            return CanEditWithResult();
        }

        /// <summary>
        /// Indicates if the document access to the `Dossier` can be edited based upon its current state.
        /// </summary>
        /// <remarks>
        /// <para>A dossier document access can not be edited if:</para>
        /// <para>* It is a private dossier.</para>
        /// <para>* It is in the library.</para>
        /// <para>* It is binned.</para>
        /// <para>* The dossier can't be edited.</para>
        /// </remarks>
        public bool CanEditDocumentAccess()
        {
            // Shortcut that returns only the Can flag.
            return CanEditDocumentAccessWithResult().Can;
        }

        /// <summary>
        /// Indicates if the `Dossier` help status can be edited based upon its current state.
        /// </summary>
        /// <remarks>
        /// <para>A dossier help status can not be edited if:</para>
        /// <para>* The dossier is in the library.</para>
        /// <para>* The dossier is binned.</para>
        /// <para>* The dossier is a private dossier.</para>
        /// </remarks>
        public bool CanEditCaseHelp()
        {
            // Does not check edit rights.
            return !InLibrary && !IsBinned && !IsPrivate;
        }

        /// <summary>
        /// Indicates if the `Dossier` creation of receiver registration status can be edited based upon its current state.
        /// </summary>
        /// <remarks>
        /// <para>A dossier creation of receiver registration can not be edited if:</para>
        /// <para>* The dossier can't be edited.</para>
        /// <para>* The dossier is in the library.</para>
        /// <para>* The dossier is a private dossier.</para>
        /// <para>* The dossier has been sent.</para>
        /// </remarks>
        public bool CanEditCreateReceiverRegistrations()
        {
            // Only allowed before the dossier is sent, because receiver registrations are tied to
            // sending.
            return CanEdit() && !InLibrary && !IsBinned && !IsPrivate && MailSendDate == null; //Currently creation of receivers are only linked to actually sending the dossier as e-mail 
        }


        /// <summary>
        /// Indicates if the `Dossier` deadline can be edited based upon its current state.
        /// </summary>
        /// <remarks>
        /// <para>A dossier deadline can not be edited if:</para>
        /// <para>* The dossier is in the library.</para>
        /// </remarks>
        public bool CanEditDeadline()
        {
            // Edit rights plus not being in the library.
            return !InLibrary && CanEdit();
        }

        /// <summary>
        /// Indicates if the `Dossier` case mark / case number can be edited based upon its current state.
        /// </summary>
        /// <remarks>
        /// <para>A dossier case mark can not be edited if any of the following conditions is met:</para>
        /// <para>* The dossier is binned.</para>
        /// <para>* The dossier can't be edited.</para>
        /// <para>* The dossier is private.</para>
        /// </remarks>
        public bool CanEditCaseNumber()
        {
            // BOM dossiers can never have their case number changed.
            return !IsBinned && CanEdit() && !IsPrivate && !this.IsBOM;
        }

        /// <summary>
        /// Indicates if the `Archived` status of the `Dossier` can be edited based on its current state.
        /// </summary>
        /// <remarks>
        /// <para>A dossier archived status can only be edited if the following conditions are met:</para>
        /// <para>* The dossier can be edited.</para>
        /// <para>* The dossier is in the archive and not deleted.</para>
        /// </remarks>
        public bool CanEditArchived() => CanEdit() && InArchiveAndNotDeleted;

        /// <summary>
        /// Indicates if you can add requisitions to a dossier
        /// </summary>
        public CanResult CanAddRequisitionWithResult()
        {
            // The first failure wins. Write access is not checked here.
            if (this.NodeIsLocked) return CanResult.Failure(_("You cannot add a requisition to a locked dossier"));
            if (this.InLibrary) return CanResult.Failure(_("You cannot add a requisition to a library dossier"));
            if (!this.ActiveVersion) return CanResult.Failure(_("You can only add a requisition to the active version of a dossier"));
            if (this.IsPrivate) return CanResult.Failure(_("You cannot add a requisition to a private dossier"));
            if (this.BinnedBy != null) return CanResult.Failure(_("You cannot add a requisition to a binned dossier"));
            if (this.Status == DossierStatusTypes.Closed) return CanResult.Failure(_("You cannot add a requisition to a closed dossier"));
            return CanResult.Success;
        }

        /// <summary>
        /// Can Add Chat to Dossier
        /// </summary>
        public CanResult CanAddChat()
        {
            // Chat needs neither write access nor an unlocked node.
            if (!ActiveVersion) return CanResult.Failure(_("The dossier is not the active version."));
            if (IsPrivate) return CanResult.Failure(_("PrivateDossier"));
            // Blocked both when the dossier is globally binned and when it is in the current
            // user's own bin.
            if (BinnedBy.HasValue || InCurrentUsersBin) return CanResult.Failure(_("DossierBinned"));
            if (InLibrary) return CanResult.Failure(_("You cannot add a chat to a library dossier"));
            return CanResult.Success;
        }

        /// <summary>
        /// Can Add Note to Dossier
        /// </summary>
        public CanResult CanAddNote()
        {
            // CanAddChat is called a second time to obtain the failure result.
            if (!CanAddChat().Can) return CanAddChat();
            // This message is not localized.
            if (NodeIsLocked) return CanResult.Failure("The dossier is locked.");
            return CanResult.Success;
        }

        /// <summary>
        /// Indicates if the `Dossier` document type can be edited based on its current state.
        /// </summary>
        /// <remarks>
        /// <para>A dossier document type can only be edited if the following conditions are met:</para>
        /// <para>* The dossier can be edited.</para>
        /// </remarks>
        public bool CanEditDocumentType()
        {
            // Same rule as CanEdit. It is kept as a separate method per field.
            return CanEdit();
        }

        /// <summary>
        /// Indicates if the `Sent status` of the `Dossier` can be edited based on its current state.
        /// </summary>
        /// <remarks>
        /// <para>A dossier sent status can only be edited if the following conditions are met:</para>
        /// <para>* The dossier can be edited.</para>
        /// <para>* The dossier mail send date doesn't have a value.</para>
        /// </remarks>
        public bool CanEditSentStatus()
        {
            // Only allowed before sending.
            return CanEdit() && MailSendDate == null;
        }

        /// <summary>
        /// Indicates if the `Date` of the `Dossier` can be edited based on its current state.
        /// </summary>
        /// <remarks>
        /// <para>A dossier date can only be edited if the following conditions are met:</para>
        /// <para>* The dossier can be edited.</para>
        /// </remarks>
        public bool CanEditLetterDate()
        {
            return CanEdit();
        }

        /// <summary>
        /// Indicates if the `key words` of the `Dossier` can be edited based on its current state.
        /// </summary>
        /// <remarks>
        /// <para>A dossier key words can only be edited if the following conditions are met:</para>
        /// <para>* The dossier can be edited.</para>
        /// </remarks>
        public bool CanEditKeyWords()
        {
            return CanEdit();
        }

        /// <summary>
        /// Indicates if the `Supplied units` of the `Dossier` can be edited based on its current state.
        /// </summary>
        /// <remarks>
        /// <para>A dossier supplied units can only be edited if the following conditions are met:</para>
        /// <para>* The dossier can be edited.</para>
        /// </remarks>
        public bool CanEditSupplUnits()
        {
            // Shortcut that returns only the Can flag.
            return this.CanEditSupplUnitsWithResult().Can;
        }

        /// <summary>
        /// Indicates if the `Supplied units` of the `Dossier` can be edited based on its current state.
        /// </summary>
        /// <remarks>
        /// <para>A dossier supplied units can only be edited if the following conditions are met:</para>
        /// <para>* The dossier can be edited.</para>
        /// </remarks>
        public CanResult CanEditSupplUnitsWithResult()
        {
            // The library check comes before edit rights, so library dossiers report this message.
            if (this.InLibrary) return CanResult.Failure(_("Supplied unit can't be changed when the dossier is in the libery."));
            return CanEditWithResult();
        }

        /// <summary>
        /// Indicates if the `Supplied case workers` of the `Dossier` can be edited based on its current state.
        /// </summary>
        /// <remarks>
        /// <para>A dossier supplied case workers can only be edited if the following conditions are met:</para>
        /// <para>* The dossier can be edited.</para>
        /// </remarks>
        public bool CanEditSupplCaseWorkers()
        {
            // Shortcut that returns only the Can flag.
            return this.CanEditSupplCaseWorkersWithResult().Can;
        }

        /// <summary>
        /// Indicates if the `Supplied case workers` of the `Dossier` can be edited based on its current state.
        /// </summary>
        /// <remarks>
        /// <para>A dossier supplied case workers can only be edited if the following conditions are met:</para>
        /// <para>* The dossier can be edited.</para>
        /// </remarks>
        public CanResult CanEditSupplCaseWorkersWithResult()
        {
            // The library check comes before edit rights.
            if (this.InLibrary) return CanResult.Failure(_("Supplied case workers can't be changed when the dossier is in the libery."));
            return CanEditWithResult();
        }

        /// <summary>
        /// Indicates if the `Involved case workers` of the `Dossier` can be edited based on its current state.
        /// </summary>
        /// <remarks>
        /// <para>A dossier involved case workers can only be edited if the following conditions are met:</para>
        /// <para>* The dossier can be edited.</para>
        /// <para>* The dossier is not inside the library.</para>
        /// </remarks>
        public CanResult CanEditInvolvedWithResult()
        {
            // The library check comes before edit rights.
            if (this.InLibrary) return CanResult.Failure(_("Involved parties can't be changed when the dossier is in the libery."));
            return CanEditWithResult();
        }

        /// <summary>
        /// Indicates if the `Involved case workers` of the `Dossier` can be edited based on its current state.
        /// </summary>
        /// <remarks>
        /// <para>A dossier involved case workers can only be edited if the following conditions are met:</para>
        /// <para>* The dossier can be edited.</para>
        /// </remarks>
        public bool CanEditInvolved()
        {
            // Shortcut that returns only the Can flag.
            return this.CanEditInvolvedWithResult().Can;
        }

        /// <summary>
        /// Indicates if the `Archived type` of the `Dossier` can be edited based on its current state.
        /// </summary>
        /// <remarks>
        /// <para>A dossier archived type can only be edited if the following conditions are met:</para>
        /// <para>* The dossier can be edited.</para>
        /// </remarks>
        public bool CanEditArchiveType()
        {
            // Same rule as CanEdit.
            return CanEdit();
        }

        /// <summary>
        /// Indicates if the `archived status` of the `Dossier` can be edited based on its current state.
        /// </summary>
        /// <remarks>
        /// <para>A dossier archived type can only be edited if the following conditions are met:</para>
        /// <para>* The dossier can be edited.</para>
        /// </remarks>
        public bool CanEditArchiveLocation()
        {
            // Same rule as CanEdit.
            return CanEdit();
        }

        /// <summary>
        /// Indicates if the `remind date` of the `Dossier` can be edited based on its current state.
        /// </summary>
        /// <remarks>
        /// <para>A dossier remind date can only be edited if the following conditions are met:</para>
        /// <para>* The dossier can be edited.</para>
        /// <para>* The dossier isn't in the library.</para>
        /// </remarks>
        public bool CanEditRemindDate()
        {
            // Edit rights plus not being in the library.
            return !InLibrary && CanEdit();
        }

        /// <summary>
        /// Indicates if the `CPR` of the `Dossier` can be edited based on its current state.
        /// </summary>
        /// <remarks>
        /// <para>A dossier CPR can only be edited if the following conditions are met:</para>
        /// <para>* The dossier can be edited.</para>
        /// <para>* The dossier isn't in the library.</para>
        /// </remarks>
        public bool CanEditCPR()
        {
            // Edit rights plus not being in the library.
            return !InLibrary && CanEdit();
        }

        /// <summary>
        /// Indicates if the `previous case` of the `Dossier` can be edited based on its current state.
        /// </summary>
        /// <remarks>
        /// <para>A dossier previous case can only be edited if the following conditions are met:</para>
        /// <para>* The dossier can be edited.</para>
        /// <para>* The dossier isn't in the library.</para>
        /// </remarks>
        public bool CanEditPreviousCaseNumber()
        {
            // Edit rights plus not being in the library.
            return !InLibrary && CanEdit();
        }

        #endregion

        #region Other

        /// <summary>
        /// Indicates if the `responsible id` of the `Dossier` can have access.
        /// </summary>
        /// <remarks>
        /// <para>A dossier that has 'unit' as access-type has to have a responsible.</para>
        /// </remarks>
        public bool IsLegalAccessType(int? responsibleDocId)
        {
            //Can't have unit with no responsible
            if (AccessType == AccessTypes.Unit && responsibleDocId == null) return false;

            //All other can have no responsible. 
            return true;
        }

        /// <summary>
        /// Indicates if the `Dossier` can have close status.
        /// </summary>
        public bool IsLegalStatus()
        {
            // A closed dossier must not have unseen endorsements. Unseen requisitions are not
            // checked.
            if (Status == DossierStatusTypes.Closed && HasUnseenEndorsements) return false;

            return true;
        }

        /// <summary>
        /// Indicates if an `Dossier` can be undeleted.
        /// </summary>
        public CanResult CanUndelete()
        {
            // A dossier that is not binned always passes.
            if (!BinnedBy.HasValue) return CanResult.Success;

            // Undeleting a binned dossier needs edit rights.
            return CanEditWithResult();
        }

        /// <summary>
        /// Indicates that the dossier current user is a responsible and haven't saw the document since it was assigned to the current user
        /// </summary>
        public bool CanMarkAsSeen(int currentUserDocId)
        {
            // A null SeenByCaseWorker counts as unseen. The responsible party may be a unit id,
            // through ResponsibleId's fallback.
            return (ResponsibleId == currentUserDocId && !(SeenByCaseWorker != null && (bool)SeenByCaseWorker));
        }

        /// <summary>
        /// Indicates if the Dossier has an access restriction, either on Dossier or Case level
        /// </summary>
        public bool HasAccessRestriction()
        {
            // True if either the dossier or its case breaks access inheritance.
            return !AccessInherit || !this.ParentAccessInherit;
        }


        #endregion

        #region Validation
        /// <summary>
        /// Validate the dossier when saving
        /// </summary>
        /// <param name="currentAuthorityId">Current users authority id</param>
        /// <param name="orig">Previous version of the original dossier doc</param>
        /// <param name="responsibleDocId">DocId of the responsible</param>
        public void ValidateDossier(int? currentAuthorityId, F2Dossier orig, int? responsibleDocId)
        {
            // Unlocking is validated against the original's rules, not the new state. orig must be
            // non-null, and the rules are evaluated twice to get the message.
            if (!DocumentsLocked && orig.DocumentsLocked && !orig.CanEditDocumentsLockWithResult().Can) throw new ValidationException(orig.CanEditDocumentsLockWithResult().Message);
            // Uses the original's endorsement flag, because HasUnseenEndorsements is computed in
            // SQL and is stale on an incoming copy.
            if (Status == DossierStatusTypes.Closed && orig.HasUnseenEndorsements) throw new ValidationException(_("You cannot close the dossier because an unseen endorsement exists."));
            // Only an explicit true is rejected. Null or false pass.
            if (Archived == true && (IsPrivate || InLibrary || BinnedBy != null)) throw new ValidationException(_("Private, library and binned dossiers cannot be archived."));
            // A unit access type needs a responsible.
            if (!IsLegalAccessType(responsibleDocId)) throw new ValidationException(_("The access-type cannot be 'unit' when no responsible is selected."));
        }
        #endregion

        #region Events

        /// <summary>
        /// Used in cases where the client and server has changed documents without us having had a chance to created a new version.
        /// This is typically seen when the client has edited a new document.
        /// </summary>
        /// <param name="userId">This is expected to be the same as this.LastUpdatedByUserId</param>
        /// <param name="existingDoc">the document before is changes were made to it. The value of "FiledBy" is used to compare to staffId</param>
        /// <param name="staffId">the staffid doing the operation.</param>
        /// <returns></returns>
        public virtual bool CreateNewVersionOnDocumentChanged(int userId, int staffId, Document existingDoc)
        {
            // When there is no existing document, -1 is used as the filer, so any staffId differs
            // and a new version is requested.
            return CreateNewVersionOnDocumentChanged(userId, staffId, (existingDoc != null) ? existingDoc.FiledBy : -1);
        }

        /// <summary>
        /// Used in cases where the client and server has changed documents without us having had a chance to created a new version.
        /// This is typically seen when the client has edited a new document.
        /// </summary>
        /// <param name="userId">This is expected to be the same as this.LastUpdatedByUserId</param>
        /// <param name="docFiledBy">the document before is changes were made to it. The value of "FiledBy" is used to compare to staffId</param>
        /// <param name="staffId">the staffid doing the operation.</param>
        /// <returns></returns>
        public virtual bool CreateNewVersionOnDocumentChanged(int userId, int staffId, int docFiledBy)
        {
            // No version without write access, and none when this is not the active version.
            if (!this.WriteAccessToDossier) return false;
            if (!this.ActiveVersion) return false;

            // A new version is created when a different user last updated the dossier, or a
            // different staff member filed the document. The same user and the same filer reuse
            // the current version.
            return (LastUpdatedByUserId != userId || docFiledBy != staffId);
        }

        #endregion

        #region Denormalized recipients

        private void SetReceiverNames(List<string> receiverNames)
        {
            // The names are denormalized into one "; "-separated string for lists.
            ReceiverNames = StringUtility.Utility.Join("; ", receiverNames);
        }

        private void SetCCReceiverNames(List<string> ccNames)
        {
            CCReceiverNames = StringUtility.Utility.Join("; ", ccNames);
        }

        private void SetBCCReceiverNames(List<string> bccNames)
        {
            BCCReceiverNames = StringUtility.Utility.Join("; ", bccNames);
        }

        private void SetAllReceivers(List<string> receiverNames)
        {
            // Stores email addresses, not names, because it is fed by GetPartiesEmailStringList.
            AllRecivers = StringUtility.Utility.Join("; ", receiverNames);
        }

        /// <summary>
        /// Set the sender name from an EsdhParty
        /// </summary>
        /// <param name="sender"></param>
        public void SetSenderName(EsdhParty sender)
        {
            // A null sender clears the name to an empty string, not null. This makes SendEnabled
            // fail the sender check.
            if (sender != null)
                SenderName = sender.DisplayTitle;
            else
                SenderName = "";
        }

        public static List<string> GetPartiesAsStringList(List<PrivaVia.Product.F2.Common.Party.SearchParty> parties)
        {
            var result = new List<string>();
            // A null list gives an empty list. Null items are skipped.
            if (parties != null)
            {
                foreach (var party in parties)
                {
                    if (party != null)
                        result.Add(party.DisplayTitle);
                }
            }
            return result;
        }

        public static List<string> GetPartiesAsStringList(List<SimpleParty> parties)
        {
            var result = new List<string>();
            if (parties != null)
            {
                foreach (var party in parties)
                {
                    if (party != null)
                        result.Add(party.DisplayTitle);
                }
            }
            return result;
        }
        public static List<string> GetPartiesAsStringList(List<EsdhParty> parties)
        {
            var result = new List<string>();
            if (parties != null)
            {
                foreach (var party in parties)
                {
                    if (party != null)
                    {
                        // Same rule as SenderDisplayTitle. Registry parties, other than external
                        // organizations and distribution lists, show their plain Name. All others
                        // show DisplayTitle.
                        if (!((!party.IsOrganization || !party.IsExternal) && party.DocId != null) || party.IsDistributionList)
                        {
                            result.Add(party.DisplayTitle);
                        }
                        else
                        {
                            result.Add(party.Name);
                        }
                    }
                }
            }
            return result;
        }

        public static List<string> GetPartiesEmailStringList(List<EsdhParty> parties)
        {
            var result = new List<string>();
            if (parties != null)
            {
                foreach (var party in parties)
                {
                    // Parties with no email, or only whitespace, are left out.
                    if (party != null && !string.IsNullOrWhiteSpace(party.EMail))
                        result.Add(party.EMail);
                }
            }
            return result;
        }

        /// <summary>
        /// Set the receiver names from known party types
        /// </summary>
        public void SetReceiverNames(List<PrivaVia.Product.F2.Common.Party.SearchParty> receivingParties)
        {
            SetReceiverNames(GetPartiesAsStringList(receivingParties));
        }

        public void SetReceiverNames(List<SimpleParty> receivingParties)
        {
            SetReceiverNames(GetPartiesAsStringList(receivingParties));
        }
        public void SetReceiverNames(List<EsdhParty> receivingParties)
        {
            SetReceiverNames(GetPartiesAsStringList(receivingParties));
        }

        public void SetAllReceivers(List<EsdhParty> recivers)
        {
            SetAllReceivers(GetPartiesEmailStringList(recivers));
        }

        /// <summary>
        /// Set the CC receiver names from known party types
        /// </summary>
        public void SetCCReceiverNames(List<PrivaVia.Product.F2.Common.Party.SearchParty> receivingParties)
        {
            SetCCReceiverNames(GetPartiesAsStringList(receivingParties));
        }
        public void SetCCReceiverNames(List<SimpleParty> receivingParties)
        {
            SetCCReceiverNames(GetPartiesAsStringList(receivingParties));
        }
        public void SetCCReceiverNames(List<EsdhParty> receivingParties)
        {
            SetCCReceiverNames(GetPartiesAsStringList(receivingParties));
        }

        /// <summary>
        /// Set the BCC receiver names from known party types
        /// </summary>
        public void SetBCCReceiverNames(List<PrivaVia.Product.F2.Common.Party.SearchParty> receivingParties)
        {
            SetBCCReceiverNames(GetPartiesAsStringList(receivingParties));
        }
        public void SetBCCReceiverNames(List<SimpleParty> receivingParties)
        {
            SetBCCReceiverNames(GetPartiesAsStringList(receivingParties));
        }

        public void SetBCCReceiverNames(List<EsdhParty> receivingParties)
        {
            SetBCCReceiverNames(GetPartiesAsStringList(receivingParties));
        }

        public void SetKeywordsDisplayTitle(List<KeyWord> keywords)
        {
            // A null list stores null rather than an empty string.
            KeyWords = keywords == null ? null : StringUtility.Utility.Join("; ", keywords.Select(k => k.DisplayTitle));
        }

        public void SetSupplementaryCaseWorkersDisplayTitle(List<EsdhParty> parites)
        {
            // Throws on a null list, unlike the other setters.
            SupplementaryCaseWorkerNames = StringUtility.Utility.Join("; ", parites.Select(p => p.Name));
        }
        #endregion
    }
}
