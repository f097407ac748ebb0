/*
 * Records audit events in the ArchiveLog table, with optional from/to rows in ArchiveLogDetails,
 * and reads them back as ArchiveLogEntry lists for a case or a dossier. Public Write methods
 * choose an operation type and work out which case and dossier node the event belongs to, mostly
 * by reading node types and parents through NodeHandler. They build a description text and pass
 * everything to the private ArchiveLog insert, which returns the new row id, or null when that
 * operation type is switched off in settings. Writers that record a change pass that id on to
 * ArchiveLogDetails, which does nothing for a null id, so a disabled operation type also
 * suppresses its details. The only shared state is the set of disabled operation types, filled
 * once by the static constructor. GetArchiveLogEntries selects rows by casenodeid or
 * dossiernodeid, so the case and dossier ids a writer stores decide in which log an event appears.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using PrivaVia.Cabinet.Server.Server;
using PrivaVia.Cabinet.Server.Server.Case;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.Requisition;
using PrivaVia.Cabinet.Server.Server.TimeTracker;
using PrivaVia.Castle;
using PrivaVia.Database;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.Requisitions;
using PrivaVia.Utility;
using PrivaVia.Utility.StringExtensions;

namespace PrivaVia.Cabinet.Server.Log
{
    public static class LogDB
    {
        /// <summary>
        /// Text logger; in this class it only records the answer dossier's node id when a removed
        /// requisition answer has no document number.
        /// </summary>
        private static readonly PrivaVia.Log.ILog Logger = PrivaVia.Log.LogManager.GetLogger(typeof(LogDB));

        /// <summary>
        /// Localizing formatter called as _(format, args). The formatted, localized text is what
        /// gets stored, so a stored description keeps the wording that was in effect when the row
        /// was written. Composite keys such as operation + "#DistributedRequisitionLog" are passed
        /// through it as well.
        /// </summary>
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        public enum LogRequestType
        {
            LogRequestInDB = 0,
            DoNotLogRequestInDB = 1
        }

        /// <summary>
        /// Operation types switched off through LogAppSettings.DisabledLogPoints. ArchiveLog checks
        /// this set before every insert and returns null for a member, which callers treat as
        /// "nothing logged". It is filled only in the static constructor and only read afterwards.
        /// </summary>
        private static readonly ISet<ArchiveLogEntry.ArchiveLogOperationTypes> _disabledLogPoints = new HashSet<ArchiveLogEntry.ArchiveLogOperationTypes>();

        /// <summary>
        /// Runs once, before the first use of LogDB. A null setting leaves every operation type
        /// enabled.
        /// </summary>
        static LogDB()
        {
            string[] disabledLogPoints = LogAppSettings.DisabledLogPoints;

            if (disabledLogPoints != null)
            {
                foreach (string disabledLogPoint in disabledLogPoints)
                {
                    // ignoreCase is true, so "documentseen" and "DocumentSeen" both disable
                    // DocumentSeen. Enum.Parse also accepts a numeric string and returns that
                    // value as the enum. A name that matches no member makes Enum.Parse throw,
                    // which surfaces as a TypeInitializationException on the first call into
                    // LogDB.
                    Object parsedType = Enum.Parse(typeof (ArchiveLogEntry.ArchiveLogOperationTypes),
                                                   disabledLogPoint, true);
                    
                    if (parsedType != null)
                        _disabledLogPoints.Add((ArchiveLogEntry.ArchiveLogOperationTypes) parsedType);
                }
            }

        }

        /// <summary>
        /// Resolved from the container on each access, so every use asks the container again
        /// instead of holding a service instance. The user it yields is whatever the service's
        /// context holds at the time of the call.
        /// </summary>
        static PrivaVia.Product.F2.Common.CurrentUser.ICurrentUserService CurrentUserService
        {
            get { return PrivaVia.Castle.ObjectContainer.PrivaViaInstance.Resolve<PrivaVia.Product.F2.Common.CurrentUser.ICurrentUserService>(); }
        }

        /// <summary>
        /// Read fresh on every access, like CurrentUserService.
        /// </summary>
        static PrivaVia.Product.F2.Common.CurrentUser.ICurrentUserInformation CurrentUserInformation { get { return CurrentUserService.Context; } }

        /// <summary>
        /// The user from the service context. WriteRecallSentDossier and both WriteDocumentCopied
        /// overloads log under this user. GetArchiveLogEntries checks per-node read access for this
        /// user's StaffId rather than for a UserInfo passed in.
        /// </summary>
        static EsdhUserInfo CurrentUser
        {
            get { return CurrentUserInformation.CurrentUserInfo; }
        }

        /// <summary>
        /// Turns a value into display text. Null gives an empty string. A DateTime gives its short
        /// date (the "d" pattern) in the configured server culture, or in the current thread's
        /// culture when none is configured. Anything else gives its ToString().
        /// </summary>
        public static string GetStringDescription(object o)
        {
            string retVal = "";
            if (o != null)
            {
                if (o is System.DateTime)
                {
                    // The configured culture wins over the thread culture, so callers get one date
                    // format whichever thread runs them.
                    var culture = F2GeneralServerAppSettings.Culture.HasValue ? System.Globalization.CultureInfo.GetCultureInfo(F2GeneralServerAppSettings.Culture.Value) :
                        System.Threading.Thread.CurrentThread.CurrentCulture;

                    retVal = ((System.DateTime)o).ToString("d", culture);
                }
                else
                {
                    retVal = o.ToString();
                }
            }
            return retVal;
        }

        /// <summary>
        /// Logs a document view. The dossier is the document's parent, or the dossier above a chain
        /// of attached dossiers, found by reading the node tree. The case is that dossier's direct
        /// parent when that parent is a case. A document whose parent is neither a dossier nor an
        /// attached dossier is logged with null case and dossier ids, so it appears in no case or
        /// dossier log.
        /// </summary>
        public static long? WriteDocumentSeen(UserInfo userinfo, Document doc)
        {
            // Each level climbed costs two database reads: the parent id, then the parent's node
            // type.
            long? dossierNodeId = GetParentDossier(doc.NodeId);
            // Without a dossier there is nothing to climb from, so the case stays null as well.
            long? caseNodeId = dossierNodeId.HasValue ? GetCaseNodeIfAny(dossierNodeId.Value) : null;

            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.DocumentSeen,
                              userinfo, doc.NodeId, caseNodeId, dossierNodeId);
        }

        /// <summary>
        /// Writes the same move twice so that both dossiers' logs show it: once under the source
        /// dossier and once under the destination. Each dossier's parentId is stored as the case
        /// node id as it stands, without a node-type check. Both rows get identical details rows
        /// holding source and destination as "Title (case number)".
        /// </summary>
        public static void WriteDocumentMoved(UserInfo userinfo, Document document, F2Dossier sourceDossier, F2Dossier destinationDossier)
        {
            long? sourceLogId = ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.DocumentMoved, 
                    userinfo, document.NodeId, sourceDossier.parentId, sourceDossier.NodeId);
            long? destinationLogId = ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.DocumentMoved, 
                    userinfo, document.NodeId, destinationDossier.parentId, destinationDossier.NodeId);

            // Example: a dossier titled Budget with case number C-15 becomes "Budget (C-15)". A
            // null case number leaves "Budget ()".
            string sourceDossierNameAndNumber = sourceDossier.Title + " (" + sourceDossier.F2CaseNumber + ")";
            string destinationDossierNameAndNumber = destinationDossier.Title + " (" + destinationDossier.F2CaseNumber + ")";

            // ArchiveLogDetails returns at once for a null id, so when DocumentMoved is disabled
            // neither the rows nor their details are written.
            ArchiveLogDetails(sourceLogId, "document", "parent", sourceDossierNameAndNumber, destinationDossierNameAndNumber);
            ArchiveLogDetails(destinationLogId, "document", "parent", sourceDossierNameAndNumber, destinationDossierNameAndNumber);
        }

        /// <summary>
        /// Copy into an attached dossier. Source and destination rows and details are written as
        /// for a move. The destination is described by its attached-dossier title, the name of the
        /// node it is attached to, and that node's id, through a localized format.
        /// </summary>
        public static void WriteDocumentCopied(Document document, F2Dossier sourceDossier, AttachedDossier destinationDossier)
        {
            var userInfo = CurrentUserService.Context.CurrentUserInfo; //always acctual user, never impersonated

            var sourceLogId = ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.DocumentCopied, 
                userInfo, document.NodeId, sourceDossier.parentId, sourceDossier.NodeId);
            var destinationLogId = ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.DocumentCopied, 
                userInfo, document.NodeId, destinationDossier.parentId, destinationDossier.NodeId);

            string sourceDossierNameAndNumber = sourceDossier.Title + " (" + sourceDossier.F2CaseNumber + ")";
            // Example: title Notes attached to node Contract with id 812 gives "Notes (Attached to
            // dossier: Contract with nodeid:812 )", unless localization changes the wording.
            string destinationDossierNameAndNumber = _("{0} (Attached to dossier: {1} with nodeid:{2} )",destinationDossier.AttachedDossierTitle, destinationDossier.ParentNodeName, destinationDossier.parentId);

            ArchiveLogDetails(sourceLogId, "document", "parent", sourceDossierNameAndNumber, destinationDossierNameAndNumber);
            ArchiveLogDetails(destinationLogId, "document", "parent", sourceDossierNameAndNumber, destinationDossierNameAndNumber);
        }

        /// <summary>
        /// Copy between two ordinary dossiers. It writes the same two rows and details as
        /// WriteDocumentMoved, but under DocumentCopied and for the service's current user instead
        /// of a passed UserInfo.
        /// </summary>
        public static void WriteDocumentCopied(Document document, F2Dossier sourceDossier, F2Dossier destinationDossier)
        {
            var userInfo = CurrentUserService.Context.CurrentUserInfo; //always acctual user, never impersonated

            var sourceLogId = ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.DocumentCopied,
                userInfo, document.NodeId, sourceDossier.parentId, sourceDossier.NodeId);
            var destinationLogId = ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.DocumentCopied,
                userInfo, document.NodeId, destinationDossier.parentId, destinationDossier.NodeId);

            string sourceDossierNameAndNumber = sourceDossier.Title + " (" + sourceDossier.F2CaseNumber + ")";
            string destinationDossierNameAndNumber = destinationDossier.Title + " (" + destinationDossier.F2CaseNumber + ")";

            ArchiveLogDetails(sourceLogId, "document", "parent", sourceDossierNameAndNumber, destinationDossierNameAndNumber);
            ArchiveLogDetails(destinationLogId, "document", "parent", sourceDossierNameAndNumber, destinationDossierNameAndNumber);
        }
        
        /// <summary>
        /// Same dossier and case resolution as WriteDocumentSeen. The parent link is read from the
        /// node tree at the time of the call, so what is stored depends on where the document sits
        /// when this runs.
        /// </summary>
        public static long? WriteDocumentDeleted(UserInfo userinfo, Document doc)
        {
            long? dossierNodeId = GetParentDossier(doc.NodeId);
            long? caseNodeId = dossierNodeId.HasValue ? GetCaseNodeIfAny(dossierNodeId.Value) : null;

            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.DocumentDeleted,
                              userinfo, doc.NodeId, caseNodeId, dossierNodeId);
        }

        /// <summary>
        /// Same resolution as WriteDocumentSeen, under ManualPdfUploaded. No description is stored.
        /// </summary>
        public static long? WriteManualPdfUploaded(UserInfo userinfo, Document doc)
        {
            long? dossierNodeId = GetParentDossier(doc.NodeId);
            long? caseNodeId = dossierNodeId.HasValue ? GetCaseNodeIfAny(dossierNodeId.Value) : null;

            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.ManualPdfUploaded,
                              userinfo, doc.NodeId, caseNodeId, dossierNodeId);
        }

        /// <summary>
        /// Same resolution again. Which properties changed is not recorded, because no details row
        /// is written.
        /// </summary>
        public static long? WriteDocumentPropertiesChanged(UserInfo userinfo, Document doc)
        {
            long? dossierNodeId = GetParentDossier(doc.NodeId);
            long? caseNodeId = dossierNodeId.HasValue ? GetCaseNodeIfAny(dossierNodeId.Value) : null;

            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.ChangeDocumentProperties,
                              userinfo, doc.NodeId, caseNodeId, dossierNodeId);

        }

        /// <summary>
        /// Logs a new version and records the version step as a details row. It takes doc.Version
        /// as the new number, so the document must already carry the incremented version when this
        /// is called.
        /// </summary>
        public static void WriteCreateNewDocumentVersion(UserInfo userinfo, Document doc)
        { 
            long? dossierNodeId = GetParentDossier(doc.NodeId);
            long? caseNodeId = dossierNodeId.HasValue ? GetCaseNodeIfAny(dossierNodeId.Value) : null;

            long? logId = ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.CreateNewDocumentVersion, userinfo, doc.NodeId, caseNodeId, dossierNodeId);
            // Example: doc.Version 4 stores from "3" to "4". For version 1 the from value is "0".
            ArchiveLogDetails(logId, "Document", "Version", (doc.Version - 1).ToString(), doc.Version.ToString());
        }

        public static long? WriteDocumentCreated(UserInfo userinfo, Document doc)
        {
            long? dossierNodeId = GetParentDossier(doc.NodeId);
            long? caseNodeId = dossierNodeId.HasValue ? GetCaseNodeIfAny(dossierNodeId.Value) : null;
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.DocumentCreated,
                              userinfo, doc.NodeId, caseNodeId, dossierNodeId);
        }

        /// <summary>
        /// Quarantine events are logged as the system user from EmployeeHandler rather than as a
        /// caller's user, with the threat name as description. The dossier comes from the
        /// Document's own ParentNodeType and no case id is stored, so the row shows only in the
        /// dossier's log.
        /// </summary>
        public static long? WriteMalwareQuarantined(Document doc, string threatName)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.MalwareQuarantined,
                              Server.EmployeeHandler.GetSystemUser(), doc.NodeId, null, GetParentDossier(doc), description: threatName);
        }

        /// <summary>
        /// Same Document-based dossier lookup as WriteMalwareQuarantined; the case id is left null.
        /// </summary>
        public static long? WriteForcedCancelDocumentEdit(UserInfo userinfo, Document doc)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.ForcedCancelDocumentEdit,
                              userinfo, doc.NodeId, null, GetParentDossier(doc));
        }

        /// <summary>
        /// Public disclosure events are filed on the case node, which is both the logged node and
        /// the case id, so they appear in that case's log. Here the document title goes into the
        /// description.
        /// </summary>
        public static long? WriteNewPDFForPublicDisclosureDossierItemCreated(UserInfo userinfo, long caseNodeId, string documentTitle)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.NewPDFForPublicDisclosureDossierItemCreated,
                              userinfo, caseNodeId, caseNodeId, null, description: documentTitle);
        }

        public static long? WriteNewPublicDisclosureCreated(UserInfo userinfo, long caseNodeId)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.NewPublicDisclosureCreated,
                              userinfo, caseNodeId, caseNodeId, null);
        }

        public static long? WritePublicDisclosureContentSettingsSaved(UserInfo userinfo, long caseNodeId)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.PublicDisclosureContentSettingsSaved,
                              userinfo, caseNodeId, caseNodeId, null);
        }

        /// <summary>
        /// Dossier-related disclosure events also carry the dossier id, so they appear in the
        /// dossier's log as well as in the case's.
        /// </summary>
        public static long? WriteDossierAddedToPublicDisclosure(UserInfo userinfo, long caseNodeId, long dossierNodeId)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.DossierAddedToPublicDisclosure,
                              userinfo, caseNodeId, caseNodeId, dossierNodeId);
        }

        public static long? WriteDossierRemovedFromPublicDisclosure(UserInfo userinfo, long caseNodeId, long dossierNodeId)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.DossierRemovedFromPublicDisclosure,
                              userinfo, caseNodeId, caseNodeId, dossierNodeId);
        }

        /// <summary>
        /// The comment is stored unchanged as the description. An empty comment becomes NULL,
        /// because ArchiveLog stores empty descriptions as DBNull.
        /// </summary>
        public static long? WriteCommentToPublicDisclosureDossierAdded(UserInfo userinfo, long caseNodeId, long dossierNodeId, string comment)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.CommentToPublicDisclosureDossierAdded,
                              userinfo, caseNodeId, caseNodeId, dossierNodeId, description: comment);
        }

        public static long? WritePublicDisclosureDossierExcluded(UserInfo userinfo, long caseNodeId, long dossierNodeId)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.PublicDisclosureDossierExcluded,
                              userinfo, caseNodeId, caseNodeId, dossierNodeId);
        }

        /// <summary>
        /// Document, requisition and endorsement include/exclude events store only the case. No
        /// item id is written, so rows for different items of the same kind differ only in time and
        /// user.
        /// </summary>
        public static long? WritePublicDisclosureDocumentExcluded(UserInfo userinfo, long caseNodeId)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.PublicDisclosureDocumentExcluded,
                              userinfo, caseNodeId, caseNodeId, null);
        }

        public static long? WritePublicDisclosureRequisitionExcluded(UserInfo userinfo, long caseNodeId)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.PublicDisclosureRequisitionExcluded,
                              userinfo, caseNodeId, caseNodeId, null);
        }

        public static long? WritePublicDisclosureEndorsementExcluded(UserInfo userinfo, long caseNodeId)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.PublicDisclosureEndorsementExcluded,
                              userinfo, caseNodeId, caseNodeId, null);
        }

        public static long? WritePublicDisclosureDossierIncluded(UserInfo userinfo, long caseNodeId, long dossierNodeId)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.PublicDisclosureDossierIncluded,
                              userinfo, caseNodeId, caseNodeId, dossierNodeId);
        }

        public static long? WritePublicDisclosureDocumentIncluded(UserInfo userinfo, long caseNodeId)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.PublicDisclosureDocumentIncluded,
                              userinfo, caseNodeId, caseNodeId, null);
        }

        public static long? WritePublicDisclosureRequisitionIncluded(UserInfo userinfo, long caseNodeId)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.PublicDisclosureRequisitionIncluded,
                              userinfo, caseNodeId, caseNodeId, null);
        }

        public static long? WritePublicDisclosureEndorsementIncluded(UserInfo userinfo, long caseNodeId)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.PublicDisclosureEndorsementIncluded,
                              userinfo, caseNodeId, caseNodeId, null);
        }

        public static long? WriteCommentToPublicDisclosureDocumentAdded(UserInfo userinfo, long caseNodeId, string comment)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.CommentToPublicDisclosureDocumentAdded,
                              userinfo, caseNodeId, caseNodeId, null, description: comment);
        }

        public static long? WriteCommentToPublicDisclosureRequisitionAdded(UserInfo userinfo, long caseNodeId, string comment)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.CommentToPublicDisclosureRequisitionAdded,
                              userinfo, caseNodeId, caseNodeId, null, description: comment);
        }

        public static long? WriteCommentToPublicDisclosureEndorsementAdded(UserInfo userinfo, long caseNodeId, string comment)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.CommentToPublicDisclosureEndorsementAdded,
                              userinfo, caseNodeId, caseNodeId, null, description: comment);
        }

        /// <summary>
        /// Finalization is logged on the case alone, with no description.
        /// </summary>
        public static long? WritePublicDisclosureFinalized(UserInfo userinfo, long caseNodeId)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.PublicDisclosureFinalized,
                              userinfo, caseNodeId, caseNodeId, null);
        }

        /// <summary>
        /// Logged on the source case, with the target case number and title in the description.
        /// Nothing is written on the target case here.
        /// </summary>
        public static long? WritePublicDisclosureCopied(UserInfo userinfo, long fromCaseNodeId, string copiedToF2CaseNumber, string copiedToCaseTitle)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.PublicDisclosureCopied,
                              userinfo, fromCaseNodeId, fromCaseNodeId, null, description: _("PublicDisclosure copied to case '{0}: {1}'", copiedToF2CaseNumber, copiedToCaseTitle));
        }

        /// <summary>
        /// Mirror of WritePublicDisclosureCopied, logged on the receiving case with the source
        /// case's number and title.
        /// </summary>
        public static long? WritePublicDisclosureImported(UserInfo userinfo, long caseNodeId, F2Case importedFromF2Case)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.PublicDisclosureImported,
                              userinfo, caseNodeId, caseNodeId, null, description: _("PublicDisclosure imported from case '{0}: {1}'", importedFromF2Case.F2CaseNumber, importedFromF2Case.Title));
        }

        public static long? WritePublicDisclosurePDFCreated(UserInfo userinfo, long caseNodeId, long dossierNodeId)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.PublicDisclosurePDFCreated,
                              userinfo, caseNodeId, caseNodeId, dossierNodeId);
        }

        /// <summary>
        /// Approval process events are filed on the dossier with a null case id.
        /// GetArchiveLogEntries therefore shows them in the dossier's log but not in the case's,
        /// whose query matches casenodeid.
        /// </summary>
        public static long? WriteApprovalProcessCreated(UserInfo userinfo, long dossierNodeId, long approvalId)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.ApprovalProcessCreated,
                              userinfo, dossierNodeId, null, dossierNodeId);
        }

        public static long? WriteApprovalProcessDesignUpdated(UserInfo userinfo, long dossierNodeId, long approvalId)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.ApprovalProcessDesignUpdated,
                              userinfo, dossierNodeId, null, dossierNodeId);
        }

        public static long? WriteApprovalProcessStarted(UserInfo userinfo, long dossierNodeId, long approvalId)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.ApprovalProcessStarted,
                              userinfo, dossierNodeId, null, dossierNodeId);
        }

        /// <summary>
        /// Example: step 2 with nextStep 3 gives "Approved at step: 2 - next step: 3". With
        /// nextStep null, the next step reads as the localized "Finished".
        /// </summary>
        public static long? WriteApprovalProcessApproved(UserInfo userinfo, long dossierNodeId, long approvalId, int approvalStep, int? nextStep)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.ApprovalProcessApproved,
                              userinfo, dossierNodeId, null, dossierNodeId, description: _("Approved at step: {0} - next step: {1}", approvalStep, !nextStep.HasValue ? _("Finished") : nextStep.Value.ToString()));
        }

        /// <summary>
        /// Builds a three-part description: the step returned from, the return target, and the
        /// localized name of the return action.
        /// </summary>
        public static long? WriteApprovalProcessReturned(UserInfo userinfo, long dossierNodeId, long approvalId, int returnerStep, int? returnToStep, long? returnToApproverNodeId, Product.F2.Common.ApprovalProcess.ReturnProgressEnum? returnProgress)
        {
            // When returnToStep has a value, returnToApproverNodeId must have one too, because its
            // .Value is read to look up the approver's display title. Otherwise the target is the
            // localized "Responsible". A null returnProgress gives an empty string from
            // Nullable.ToString, which is then handed to the localizer as an empty key.
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.ApprovalProcessReturned,
                              userinfo, dossierNodeId, null, dossierNodeId, description: _("Returned from step: {0} - returned to {1} - with action '{2}'", returnerStep, returnToStep.HasValue ? _("{0} at step {1}", EsdhPartyHandler.GetNodeParty(returnToApproverNodeId.Value, userinfo).DisplayTitle, returnToStep.Value.ToString()) : _("Responsible"), _(returnProgress.ToString())));
        }

        /// <summary>
        /// Example: resumeStep 2 and nextStep null give "Resumed from step 2 with action:
        /// '&lt;action&gt;' - next step: Finished". A null resumeStep reads as "Responsible".
        /// </summary>
        public static long? WriteApprovalProcessResumed(UserInfo userinfo, long dossierNodeId, long approvalId, int? resumeStep, int? nextStep, Product.F2.Common.ApprovalProcess.ReturnProgressEnum? returnProgress)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.ApprovalProcessResumed,
                              userinfo, dossierNodeId, null, dossierNodeId, description: _("Resumed from {0} with action: '{1}' - next step: {2}", resumeStep.HasValue ? _("step {0}", resumeStep.Value.ToString()) : _("Responsible"), _(returnProgress.ToString()), nextStep.HasValue ? nextStep.Value.ToString() : _("Finished")));
        }

        /// <summary>
        /// Here a null nextStep reads as "Responsible", not "Finished" as in the approve and resume
        /// texts.
        /// </summary>
        public static long? WriteApprovalProcessRetracted(UserInfo userinfo, long dossierNodeId, long approvalId, int oldStep, int? nextStep)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.ApprovalProcessRetracted,
                              userinfo, dossierNodeId, null, dossierNodeId, description: _("Retracted from step {0} - next step: {1}", oldStep, nextStep.HasValue ? nextStep.Value.ToString() : _("Responsible")));
        }

        /// <summary>
        /// Cancel, uncancel and delete each store a fixed localized word as description, with no
        /// step information.
        /// </summary>
        public static long? WriteApprovalProcessCancelled(UserInfo userinfo, long dossierNodeId, long approvalId)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.ApprovalProcessCancelled,
                              userinfo, dossierNodeId, null, dossierNodeId, description: _("cancelled"));
        }

        public static long? WriteApprovalProcessUnCancelled(UserInfo userinfo, long dossierNodeId, long approvalId)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.ApprovalProcessUnCancelled,
                              userinfo, dossierNodeId, null, dossierNodeId, description: _("Uncancelled"));
        }

        public static long? WriteApprovalProcessDeleted(UserInfo userinfo, long dossierNodeId, long approvalId)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.ApprovalProcessDeleted,
                              userinfo, dossierNodeId, null, dossierNodeId, description: _("Deleted"));
        }

        public static long? WriteApprovalProcessSeen(UserInfo userinfo, long dossierNodeId, long approvalId, int approvalStep, string approverDisplayTitle)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.ApprovalProcessSeen,
                              userinfo, dossierNodeId, null, dossierNodeId, description: _("Seen at step {0} for {1}", approvalStep, approverDisplayTitle));
        }

        /// <summary>
        /// The Manager-origin variants reuse the Approved, Returned and Seen operation types with a
        /// fixed description instead of step details. Only that text tells them apart from the
        /// regular entries.
        /// </summary>
        public static long? WriteApprovalProcessApprovedFromManager(UserInfo userinfo, long dossierNodeId, long approvalId)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.ApprovalProcessApproved,
                              userinfo, dossierNodeId, null, dossierNodeId, description: _("Approved from F2 Manager"));
        }

        public static long? WriteApprovalProcessReturnedFromManager(UserInfo userinfo, long dossierNodeId, long approvalId)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.ApprovalProcessReturned,
                              userinfo, dossierNodeId, null, dossierNodeId, description: _("Returned from F2 Manager"));
        }

        public static long? WriteApprovalProcessSeenFromManager(UserInfo userinfo, long dossierNodeId, long approvalId)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.ApprovalProcessSeen,
                              userinfo, dossierNodeId, null, dossierNodeId, description: _("Seen from F2 Manager"));
        }

        /// <summary>
        /// Hands an unformatted, unlocalized pattern to WriteApprovalProcessOverruled. The stored
        /// description keeps its {0} and {1} placeholders, and the two user ids are kept in a
        /// details row instead.
        /// </summary>
        public static long? WriteApprovalProcessOverruleApproverReplace(UserInfo userinfo, long dossierNodeId, long approvalId, string fromUserId, string toUserId)
        {
            return WriteApprovalProcessOverruled(userinfo, dossierNodeId, approvalId, "{0} was replaced by {1} as approver", fromUserId, toUserId);
        }

        /// <summary>
        /// Passes null as the new user, so the details row's to value is stored as NULL.
        /// </summary>
        public static long? WriteApprovalProcessOverruleApproverRemove(UserInfo userinfo, long dossierNodeId, long approvalId, string fromUserId)
        {
            return WriteApprovalProcessOverruled(userinfo, dossierNodeId, approvalId, "{0} was removed as approver", fromUserId, null);
        }

        /// <summary>
        /// Stores the literal text "Step {0} was removed". When a step number is given, it goes
        /// into a details row under attribute stepSequenceNumber, with no to value.
        /// </summary>
        public static long? WriteApprovalProcessOverruleStepRemove(UserInfo userinfo, long dossierNodeId, long approvalId, int? stepSequenceNumber)
        {
            var logId = ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.ApprovalProcessOverruled,
                                   userinfo, dossierNodeId, null, dossierNodeId, description: "Step {0} was removed");

            // A null step writes the main row only; the returned id is the same either way.
            if (stepSequenceNumber != null)
                ArchiveLogDetails(logId, "int?", "stepSequenceNumber", stepSequenceNumber.ToString(), null);

            return logId;
        }

        /// <summary>
        /// Shared by the overrule variants. It writes one ApprovalProcessOverruled row on the
        /// dossier and, when fromUserId is set, a details row holding the from and to user ids.
        /// </summary>
        public static long? WriteApprovalProcessOverruled(UserInfo userinfo, long dossierNodeId, long approvalId, string desc, string fromUserId, string toUserId)
        {
            var logId = ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.ApprovalProcessOverruled,
                                   userinfo, dossierNodeId, null, dossierNodeId, description: desc);

            // With no from user, no details row is written, even if toUserId is set.
            if (fromUserId != null)
                ArchiveLogDetails(logId, "int?", "userId", fromUserId, toUserId);

            return logId;
        }

        /// <summary>
        /// Logs a secretariat change on the dossier, with the actor's name as part name and its
        /// DocId as part id. It then records the changed attribute's old and new values as text.
        /// </summary>
        public static long? WriteApprovalSecretariatAction(UserInfo userinfo, long dossierNodeId, object fromValue, object toValue, string attributeName, Server.ApprovalProcess.ISecretariatActor secretariatActor)
        {
            var logId =  ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.ApprovalSecretariatAction,
                userinfo, dossierNodeId, null, dossierNodeId, 
                partName: secretariatActor.Name,
                description: _("Approval secretariat action"),
                partId: secretariatActor.DocId);

            // Null values stay null instead of becoming text. ArchiveLogDetails stores them, like
            // empty strings, as NULL.
            ArchiveLogDetails(logId, "ApprovalSecretariat", attributeName, fromValue != null ? fromValue.ToString() : null, toValue != null ? toValue.ToString() : null);
            return logId;
        }

        /// <summary>
        /// Flag variant. The numeric flag ids are turned into flag objects through DynamicEnums, so
        /// both the titles and the raw ids are stored in the details row.
        /// </summary>
        public static long? WriteApprovalSecretariatFlagAction(UserInfo userinfo, long dossierNodeId, int? fromValue, int? toValue, string attributeName, Server.ApprovalProcess.ISecretariatActor secretariatActor)
        {
            // A null id skips the lookup. The ?.Title below also copes with a null result from the
            // lookup.
            var fromFlag = fromValue != null ? DynamicEnums.Impl.GetApprovalSecretariatFlag(fromValue.Value, true) : null;
            var toFlag =  toValue != null ? DynamicEnums.Impl.GetApprovalSecretariatFlag(toValue.Value, true) : null;

            var logId = ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.ApprovalSecretariatAction,
                userinfo, dossierNodeId, null, dossierNodeId,
                partName: secretariatActor.Name,
                description: _("Approval secretariat action"),
                partId: secretariatActor.DocId);

            // fromValue and toValue fill the fromId and toId columns, so the change can still be
            // read by id if a flag's title changes later.
            ArchiveLogDetails(logId, "ApprovalSecretariat", attributeName, fromFlag?.Title, toFlag?.Title, fromValue, toValue);
            return logId;
        }

        /// <summary>
        /// Short description text for endorsement rows. Null becomes empty, which ArchiveLog stores
        /// as NULL. A text longer than 50 characters is cut with Truncate(50, "") and gets "..."
        /// appended, so a 50-character text is kept whole and a 51-character text is shortened.
        /// </summary>
        private static string GetEndorsementSummary(Server.Endorsement.Endorsement endorsement)
        {
            string retVal = endorsement.Description ?? "";
            if (retVal.Length > 50)
                retVal = retVal.Truncate(50, "") + "...";
            return retVal;
        }

        /// <summary>
        /// Endorsement events take the case id from the node itself if it is a case, otherwise from
        /// its direct parent if that is a case. The dossier id is set only when the node itself is
        /// a dossier. An endorsement on a case node therefore lands in the case log only.
        /// </summary>
        public static long? WriteEndorsementCreated(UserInfo userinfo, Server.Endorsement.Endorsement endorsement)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.CreateEndorsement,
                              userinfo, endorsement.NodeId, GetCaseNodeIfAny(endorsement.NodeId), GetNodeIdIfDossier(endorsement.NodeId), description: GetEndorsementSummary(endorsement));
        }

        public static long? WriteEndorsementEdited(UserInfo userinfo, Server.Endorsement.Endorsement endorsement)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.EditEndorsement,
                              userinfo, endorsement.NodeId, GetCaseNodeIfAny(endorsement.NodeId), GetNodeIdIfDossier(endorsement.NodeId), description: GetEndorsementSummary(endorsement));
        }

        public static long? WriteEndorsementDeleted(UserInfo userinfo, Server.Endorsement.Endorsement endorsement)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.DeleteEndorsement,
                              userinfo, endorsement.NodeId, GetCaseNodeIfAny(endorsement.NodeId), GetNodeIdIfDossier(endorsement.NodeId), description: GetEndorsementSummary(endorsement));
        }

        public static long? WriteEndorsementSeen(UserInfo userinfo, Server.Endorsement.Endorsement endorsement)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.EndorsementSeen,
                              userinfo, endorsement.NodeId, GetCaseNodeIfAny(endorsement.NodeId), GetNodeIdIfDossier(endorsement.NodeId), description: GetEndorsementSummary(endorsement));
        }

        /// <summary>
        /// Older requisitions have their description cut to 50 characters with no ellipsis, unlike
        /// endorsement and note texts.
        /// </summary>
        private static string GetOldRequisitionSummary(OldRequisition oldRequisition)
        {
            return (oldRequisition.Description ?? "").Truncate(50, "");
        }

        /// <summary>
        /// Both dates use ToShortDateString, which formats with the current thread's culture, not
        /// the configured culture used by GetStringDescription. A missing date reads as the
        /// localized "no deadline".
        /// </summary>
        private static string GetRequisitionDeadlineChangedDescription(DateTime? oldDeadline, DateTime? newDeadline)
        {
            var oldDeadlineString = oldDeadline == null ? _("no deadline") : oldDeadline.Value.ToShortDateString();
            var newDeadlineString = newDeadline == null ? _("no deadline") : newDeadline.Value.ToShortDateString();
            var retVal = _("old deadline: {0}, new deadline: {1}", oldDeadlineString, newDeadlineString);
            return retVal;
        }

        /// <summary>
        /// Newer requisitions are summarised by their display title only.
        /// </summary>
        private static string GetRequisitionSummary(RequisitionDTO requisition)
        {
            return requisition.DisplayTitle;
        }

        /// <summary>
        /// The operation is localized through a key with the suffix #DistributedRequisitionLog.
        /// Example: title T and operation X give "T (" + localized "X#DistributedRequisitionLog" +
        /// ")".
        /// </summary>
        private static string GetRequisitionSummary(DistributedRequisitionDTO requisition, string operation)
        {
            return requisition.DisplayTitle + " (" + _(operation + "#DistributedRequisitionLog") + ")";
        }

        private static string GetRequisitionSummary(Requisition requisition)
        {
            return requisition.DisplayTitle;
        }

        /// <summary>
        /// Appends ": Sent to: name" only when a receiver user name is set; otherwise the summary
        /// is just the title.
        /// </summary>
        private static string GetRequisitionSentSummary(RequisitionDTO requisition)
        {
            return GetRequisitionSummary(requisition) +
                   (requisition.ReceiverUserName == null ? "" : ": " + _("Sent to: {0}", requisition.ReceiverUserName));
        }

        /// <summary>
        /// Same shape as the sent summary, with "Distributed to" as the label.
        /// </summary>
        private static string GetRequisitionDistributionSummary(RequisitionDTO requisition)
        {
            return GetRequisitionSummary(requisition) +
                   (requisition.ReceiverUserName == null ? "" : ": " + _("Distributed to: {0}", requisition.ReceiverUserName));
        }

        /// <summary>
        /// The result reads "Old deadline: &lt;date&gt; New deadline: &lt;date&gt; &lt;title&gt;".
        /// A missing date leaves an empty slot between the labels instead of a placeholder text.
        /// </summary>
        private static string GetRequisitionForcedChangeDeadlineSummary(RequisitionDTO requisition, DateTime? oldDeadline)
        {
            return _("Old deadline: ") + (oldDeadline.HasValue ? oldDeadline.Value.ToShortDateString() : "") + " " + _("New deadline: ") +
                   (requisition.Deadline.HasValue ? requisition.Deadline.Value.ToShortDateString() : "") + " " + requisition.DisplayTitle;
        }

        /// <summary>
        /// A missing old or new internal deadline reads as the localized "no deadline", as in the
        /// older deadline description.
        /// </summary>
        private static string GetRequisitionInternalDeadlineChangedSummary(RequisitionDTO requisition, DateTime? oldDeadline)
        {
            return _("{0}: internal deadline change: {1} to {2}", requisition.DisplayTitle,
                     oldDeadline?.ToShortDateString() ?? _("no deadline"),
                     requisition.InternalDeadline?.ToShortDateString() ?? _("no deadline"));
        }

        /// <summary>
        /// The old name comes from the caller and the new one from requisition.ReceiverUserName, so
        /// the requisition must already hold the new receiver.
        /// </summary>
        private static string GetRequisitionForcedChangeReceiverSummary(RequisitionDTO requisition, string oldReceiverName)
        {
            return requisition.DisplayTitle + ". " + _("Receiver changed from '{0}' to '{1}'. Accept nullified.",
                                                       oldReceiverName, requisition.ReceiverUserName);
        }

        /// <summary>
        /// Text for the requisition side of a removed answer. With a document number, the text
        /// names the answer by that number. Without one, the answer's node id goes to the text log
        /// and the stored message carries no answer id.
        /// </summary>
        private static string GetRequisitionAnswerRemoved_RequisitionSummary(RequisitionDTO requisition, long? answerDossierDocumentNumber, long answerDossierNodeId)
        {
            if (answerDossierDocumentNumber != null)
                return _("Answer dossier (Id: {0}) removed from requisition (Id: {1}).", answerDossierDocumentNumber, requisition.DisplayTitle);
            else
            {
                Logger.Info(
                    $"Answer dossier with nodeId {answerDossierNodeId} removed from requisition (Id: {requisition.DisplayTitle})");
                return _("Answer dossier removed from requisition (Id: {0}).", requisition.DisplayTitle);
            }
        }
        /// <summary>
        /// Text for the answer dossier's side. It names the requisition by its Id, while the
        /// requisition-side text uses its display title.
        /// </summary>
        private static string GetRequisitionAnswerRemoved_AnswerDossierSummary(RequisitionDTO requisition)
        {
            return _("Removed as answer to requisition (Id: {0}).", requisition.Id);
        }

        /// <summary>
        /// Requisition events use the requisition node as both the logged node and the dossier id,
        /// with the case resolved from the node or its direct parent. They appear in the log
        /// fetched for that node and, when a case is found, in the case log.
        /// </summary>
        public static long? WriteOldRequisitionCreated(UserInfo userinfo, OldRequisition requisition)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.CreateRequisition,
                              userinfo, requisition.NodeId, GetCaseNodeIfAny(requisition.NodeId), requisition.NodeId, description: GetOldRequisitionSummary(requisition));
        }

        public static long? WriteOldRequisitionEdited(UserInfo userinfo, OldRequisition requisition)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.EditRequisition,
                              userinfo, requisition.NodeId, GetCaseNodeIfAny(requisition.NodeId), requisition.NodeId, description: GetOldRequisitionSummary(requisition));
        }

        /// <summary>
        /// The old deadline comes from the caller and the new one from requisition.DeadLine, so
        /// call this after the new deadline is set on the object.
        /// </summary>
        public static long? WriteOldRequisitionDeadlineEdited(UserInfo userinfo, OldRequisition requisition, DateTime? originalDeadline)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.EditRequisitionDeadline,
                              userinfo, requisition.NodeId, GetCaseNodeIfAny(requisition.NodeId), requisition.NodeId, description: GetRequisitionDeadlineChangedDescription(originalDeadline, requisition.DeadLine));
        }

        public static long? WriteOldRequisitionDeleted(UserInfo userinfo, OldRequisition requisition)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.DeleteRequisition,
                              userinfo, requisition.NodeId, GetCaseNodeIfAny(requisition.NodeId), requisition.NodeId, description: GetOldRequisitionSummary(requisition));
        }

        public static long? WriteOldRequisitionSeen(UserInfo userinfo, OldRequisition requisition)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.RequisitionSeen,
                              userinfo, requisition.NodeId, GetCaseNodeIfAny(requisition.NodeId), requisition.NodeId, description: GetOldRequisitionSummary(requisition));
        }

        /// <summary>
        /// Newer requisition events follow the same node, case and dossier rule as the older ones,
        /// with the display title as description.
        /// </summary>
        public static long? WriteNewRequisitionCreated(UserInfo userinfo, RequisitionDTO requisition)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.CreateNewRequisition,
                              userinfo, requisition.NodeId, GetCaseNodeIfAny(requisition.NodeId), requisition.NodeId, description: GetRequisitionSummary(requisition));
        }

        public static long? WriteNewRequisitionEdited(UserInfo userinfo, RequisitionDTO requisition)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.EditNewRequisition,
                              userinfo, requisition.NodeId, GetCaseNodeIfAny(requisition.NodeId), requisition.NodeId, description: GetRequisitionSummary(requisition));
        }

        /// <summary>
        /// Sent and distributed events add the receiver to the title when one is set.
        /// </summary>
        public static long? WriteNewRequisitionSent(UserInfo userinfo, RequisitionDTO requisition)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.RequisitionSent,
                              userinfo, requisition.NodeId, GetCaseNodeIfAny(requisition.NodeId), requisition.NodeId, description: GetRequisitionSentSummary(requisition));
        }

        public static long? WriteNewRequisitionDistributed(UserInfo userinfo, RequisitionDTO requisition)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.RequisitionDistributed,
                              userinfo, requisition.NodeId, GetCaseNodeIfAny(requisition.NodeId), requisition.NodeId, description: GetRequisitionDistributionSummary(requisition));
        }

        public static long? WriteNewRequisitionDeleted(UserInfo userinfo, RequisitionDTO requisition)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.DeleteNewRequisition,
                              userinfo, requisition.NodeId, GetCaseNodeIfAny(requisition.NodeId), requisition.NodeId, description: GetRequisitionSummary(requisition));
        }

        /// <summary>
        /// Expression-bodied forms of the same pattern; only the operation type differs.
        /// </summary>
        public static long? WriteNewRequisitionRetracted(UserInfo userinfo, RequisitionDTO requisition)
        => ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.RequisitionRetracted,
                              userinfo, requisition.NodeId, GetCaseNodeIfAny(requisition.NodeId), requisition.NodeId, description: GetRequisitionSummary(requisition));

        public static long? WriteNewRequisitionRejected(UserInfo userinfo, RequisitionDTO requisition)
        => ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.RequisitionRejected,
                              userinfo, requisition.NodeId, GetCaseNodeIfAny(requisition.NodeId), requisition.NodeId, description: GetRequisitionSummary(requisition));

        public static long? WriteNewRequisitionExecutionCommentSaved(UserInfo userinfo, RequisitionDTO requisition)
        => ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.RequisitionExecutionCommentSaved,
                              userinfo, requisition.NodeId, GetCaseNodeIfAny(requisition.NodeId), requisition.NodeId, description: GetRequisitionSummary(requisition));

        public static long? WriteNewRequisitionExecutorSet(UserInfo userinfo, RequisitionDTO requisition)
        => ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.RequisitionExecutorSet,
                              userinfo, requisition.NodeId, GetCaseNodeIfAny(requisition.NodeId), requisition.NodeId, description: GetRequisitionSummary(requisition));

        public static long? WriteNewRequisitionSeen(UserInfo userinfo, RequisitionDTO requisition)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.SeeNewRequisition,
                              userinfo, requisition.NodeId, GetCaseNodeIfAny(requisition.NodeId), requisition.NodeId, description: GetRequisitionSummary(requisition));
        }

        public static long? WriteNewRequisitionAnswerCreated(UserInfo userinfo, RequisitionDTO requisition)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.RequisitionAnswerCreated,
                              userinfo, requisition.NodeId, GetCaseNodeIfAny(requisition.NodeId), requisition.NodeId, description: GetRequisitionSummary(requisition));
        }

        /// <summary>
        /// The description holds both deadlines; the new one is read from requisition.Deadline at
        /// call time.
        /// </summary>
        public static long? WriteNewRequisitionForcedChangeDeadline(UserInfo userinfo, RequisitionDTO requisition, DateTime? oldDeadline)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.ForcedChangeDeadlineRequisition,
                              userinfo, requisition.NodeId, GetCaseNodeIfAny(requisition.NodeId), requisition.NodeId, description: GetRequisitionForcedChangeDeadlineSummary(requisition, oldDeadline));
        }

        public static long? WriteNewRequisitionForcedChangedReceiver(UserInfo userinfo, RequisitionDTO requisition, string oldReceiverName)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.ForcedChangedReceiverRequisition,
                              userinfo, requisition.NodeId, GetCaseNodeIfAny(requisition.NodeId), requisition.NodeId, description: GetRequisitionForcedChangeReceiverSummary(requisition, oldReceiverName));
        }

        public static long? WriteNewRequisitionExecuted(UserInfo userinfo, RequisitionDTO requisition)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.RequisitionExecuted,
                              userinfo, requisition.NodeId, GetCaseNodeIfAny(requisition.NodeId), requisition.NodeId, description: GetRequisitionSummary(requisition));
        }

        public static long? WriteNewRequisitionAssessed(UserInfo userinfo, RequisitionDTO requisition)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.RequisitionAssessed,
                              userinfo, requisition.NodeId, GetCaseNodeIfAny(requisition.NodeId), requisition.NodeId, description: GetRequisitionSummary(requisition));
        }

        public static long? WriteNewRequisitionReceiverAssessed(UserInfo userinfo, RequisitionDTO requisition)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.RequisitionReceiverAssessed,
                              userinfo, requisition.NodeId, GetCaseNodeIfAny(requisition.NodeId), requisition.NodeId, description: GetRequisitionSummary(requisition));
        }

        public static long? WriteNewRequisitionInternalDeadlineEdited(UserInfo userinfo, RequisitionDTO requisition, DateTime? oldInternalDeadline)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.RequisitionInternalDeadlineChanged,
                              userinfo, requisition.NodeId, GetCaseNodeIfAny(requisition.NodeId), requisition.NodeId, description: GetRequisitionInternalDeadlineChangedSummary(requisition, oldInternalDeadline));
        }

        /// <summary>
        /// External and received requisition events use the same node rule, whether they take a
        /// RequisitionDTO or a Requisition.
        /// </summary>
        public static long? WriteExternalRequisitionReceived(UserInfo userinfo, RequisitionDTO requisition)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.ExternalRequisitionReceived,
                              userinfo, requisition.NodeId, GetCaseNodeIfAny(requisition.NodeId), requisition.NodeId, description: GetRequisitionSummary(requisition));
        }

        public static long? WriteExternalRequisitionCreated(UserInfo userinfo, RequisitionDTO requisition)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.ExternalRequisitionCreated,
                              userinfo, requisition.NodeId, GetCaseNodeIfAny(requisition.NodeId), requisition.NodeId, description: GetRequisitionSummary(requisition));
        }

        public static long? WriteRequisitionReceivedInExternalAuthority(UserInfo userinfo, Requisition requisition)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.RequisitionReceivedInExternalAuthority,
                              userinfo, requisition.NodeId, GetCaseNodeIfAny(requisition.NodeId), requisition.NodeId, description: GetRequisitionSummary(requisition));
        }

        public static long? WriteRequisitionSynchronizationReceived(UserInfo userinfo, Requisition requisition)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.RequisitionSynchronizationReceived,
                              userinfo, requisition.NodeId, GetCaseNodeIfAny(requisition.NodeId), requisition.NodeId, description: GetRequisitionSummary(requisition));
        }

        public static long? WriteRequisitionAnswerFromExternalReceived(UserInfo userinfo, Requisition requisition)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.RequisitionAnswerFromExternalReceived,
                              userinfo, requisition.NodeId, GetCaseNodeIfAny(requisition.NodeId), requisition.NodeId, description: GetRequisitionSummary(requisition));
        }

        public static long? WriteRequisitionAnswerFromExternalAdded(UserInfo userinfo, RequisitionDTO requisition)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.RequisitionAnswerFromExternalAdded,
                              userinfo, requisition.NodeId, GetCaseNodeIfAny(requisition.NodeId), requisition.NodeId, description: GetRequisitionSummary(requisition));
        }

        public static long? WriteRequisitionAnswerSent(UserInfo userinfo, Requisition requisition)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.RequisitionAnswerSent,
                              userinfo, requisition.NodeId, GetCaseNodeIfAny(requisition.NodeId), requisition.NodeId, description: GetRequisitionSummary(requisition));
        }

        public static long? WriteRequisitionInfoMailCreated(UserInfo userinfo, Requisition requisition)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.RequisitionInfoMailCreated,
                              userinfo, requisition.NodeId, GetCaseNodeIfAny(requisition.NodeId), requisition.NodeId, description: GetRequisitionSummary(requisition));
        }

        /// <summary>
        /// The localized operation text is shown in parentheses after the title.
        /// </summary>
        public static long? WriteDistributedRequisitionUpdated(UserInfo userinfo, DistributedRequisitionDTO requisition, string operation)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.DistributedRequisitionUpdated,
                              userinfo, requisition.NodeId, GetCaseNodeIfAny(requisition.NodeId), requisition.NodeId, description: GetRequisitionSummary(requisition, operation));
        }

        /// <summary>
        /// The caller's message is stored unchanged as the description.
        /// </summary>
        public static long? WriteDistributedRequisitionOperationInvalid(UserInfo userinfo, DistributedRequisition requisition, string message)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.DistributedRequisitionOperationInvalid,
                              userinfo, requisition.NodeId, GetCaseNodeIfAny(requisition.NodeId), requisition.NodeId, description: message);
        }

        public static long? WriteDistributedRequisitionOperationFailed(UserInfo userinfo, DistributedRequisition requisition, string message)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.DistributedRequisitionOperationFailed,
                              userinfo, requisition.NodeId, GetCaseNodeIfAny(requisition.NodeId), requisition.NodeId, description: message);
        }

        public static long? WriteDistributedRequisitionReceived(UserInfo userinfo, DistributedRequisitionDTO requisition)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.DistributedRequisitionReceived,
                              userinfo, requisition.NodeId, GetCaseNodeIfAny(requisition.NodeId), requisition.NodeId, description: GetRequisitionSummary(requisition));
        }

        /// <summary>
        /// The answer-dossier side has its own method, WriteRequisitionAnswerRemoved_AnswerDossier,
        /// with the matching text.
        /// </summary>
        public static long? WriteRequisitionAnswerRemoved_Requisition(UserInfo userinfo, RequisitionDTO requisition, long? answerDossierDocumentNumber, long answerDossierNodeId)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.RequisitionAnswerRemoved,
                              userinfo, requisition.NodeId, GetCaseNodeIfAny(requisition.NodeId), requisition.NodeId, description: GetRequisitionAnswerRemoved_RequisitionSummary(requisition, answerDossierDocumentNumber,answerDossierNodeId));
        }

        /// <summary>
        /// Filed on the answer dossier node, with the case resolved from it.
        /// </summary>
        public static long? WriteRequisitionAnswerRemoved_AnswerDossier(UserInfo userinfo, long answerDossierNodeId, RequisitionDTO requisition)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.RequisitionAnswerRemoved,
                              userinfo, answerDossierNodeId, GetCaseNodeIfAny(answerDossierNodeId), answerDossierNodeId, description: GetRequisitionAnswerRemoved_AnswerDossierSummary(requisition));
        }

        /// <summary>
        /// Filed on the answer dossier, not on the requisition, with the requisition's title as
        /// description.
        /// </summary>
        public static long? WriteDossierAssociatedAsRequisitionAnswer(UserInfo userinfo, RequisitionDTO requisition)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.DossierAssociatedAsRequisitionAnswer,
                              userinfo, requisition.AnswerDossierNodeId, GetCaseNodeIfAny(requisition.AnswerDossierNodeId), requisition.AnswerDossierNodeId, description: GetRequisitionSummary(requisition));
        }

        /// <summary>
        /// Dossier events use the dossier as the logged node and as the dossier id. The case is the
        /// dossier's direct parent when that parent is a case.
        /// </summary>
        public static long? WriteDossierPropertiesChanged(UserInfo userinfo, long dossierNodeId)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.ChangeDossierProperties,
                              userinfo, dossierNodeId, GetCaseNodeIfAny(dossierNodeId), dossierNodeId);
        }
        
        /// <summary>
        /// Filed with no case id, so a deleted mail shows only in the dossier's log.
        /// </summary>
        public static long? WriteMailDeleted(UserInfo userinfo, long dossierNodeId)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.DeleteMail,
                              userinfo, dossierNodeId, null, dossierNodeId);
        }

        /// <summary>
        /// The party name is passed positionally as partName, which ArchiveLog cuts to 255
        /// characters, and its type goes to nodePartyType. GetArchiveLogEntries hides add/remove
        /// dossier-party rows whose type is PartyType.AdditionalUnit.
        /// </summary>
        public static long? WriteAddDossierParty(UserInfo userinfo, long dossierNodeId, EsdhParty party)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.AddPartyToDossier,
                              userinfo, dossierNodeId, GetCaseNodeIfAny(dossierNodeId), dossierNodeId, party.Name, partType: party.Type);
        }

        public static long? WriteDeleteDossierParty(UserInfo userinfo, long dossierNodeId, EsdhPartyWithId party)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.RemovePartyFromDossier,
                              userinfo, dossierNodeId, GetCaseNodeIfAny(dossierNodeId), dossierNodeId, party.Name, partType: party.Type);
        }

        /// <summary>
        /// Plain dossier creation, with no description.
        /// </summary>
        public static long? WriteCreateDossier(UserInfo userinfo, long dossierNodeId)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.CreateDossier,
                              userinfo, dossierNodeId, GetCaseNodeIfAny(dossierNodeId), dossierNodeId);
        }

        /// <summary>
        /// The folder name is the description. The default empty string is stored as NULL.
        /// </summary>
        public static long? WriteCreateDossierFromMail(UserInfo userinfo, long dossierNodeId, string fromFolderName = "")
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.CreateDossierFromMail,
                              userinfo, dossierNodeId, GetCaseNodeIfAny(dossierNodeId), dossierNodeId, description: fromFolderName);
        }

        public static long? WriteCreateDossierFromScanner(UserInfo userinfo, long dossierNodeId, string fromFolderName = "")
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.CreateDossierFromScanner,
                              userinfo, dossierNodeId, GetCaseNodeIfAny(dossierNodeId), dossierNodeId, description: fromFolderName);
        }

        /// <summary>
        /// Logged under the plain CreateDossier type, so it differs from WriteCreateDossier only in
        /// its description.
        /// </summary>
        public static long? WriteCreateDossierFromOther(UserInfo userinfo, long dossierNodeId, string description = "")
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.CreateDossier,
                userinfo, dossierNodeId, GetCaseNodeIfAny(dossierNodeId), dossierNodeId, description: description);
        }

        public static long? WriteCreateDossierFromFolder(UserInfo userinfo, long dossierNodeId)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.CreateDossierFromFolder,
                              userinfo, dossierNodeId, GetCaseNodeIfAny(dossierNodeId), dossierNodeId);
        }

        public static long? WriteJournalizeEmail(UserInfo userinfo, long dossierNodeId)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.JournalizeEmail,
                              userinfo, dossierNodeId, GetCaseNodeIfAny(dossierNodeId), dossierNodeId);
        }
        
        /// <summary>
        /// Logs a dossier moving between cases. It writes one ReJournalize row under each case that
        /// is given, both with the same source-to-destination details. GetArchiveLogEntries leaves
        /// ReJournalize out of dossier logs, so these rows show only in the two case logs.
        /// </summary>
        public static void WriteRejournalize(UserInfo userinfo, F2Case sourceCase, F2Case destinationCase, long dossierNodeId)
        {
            long? sourceLogId = default(long?);
            long? destinationLogId = default(long?);
            // Example: case 17 titled Roads gives "17: Roads". A missing case gives an empty
            // string, which the details row stores as NULL.
            string source = sourceCase != null ? sourceCase.F2CaseNumber + ": " + sourceCase.Title : "";
            string destination = destinationCase != null ? destinationCase.F2CaseNumber + ": " + destinationCase.Title : "";

            // A null source or destination case skips that side entirely. With both null, nothing
            // is written.
            if (sourceCase != null)
            {
                sourceLogId = ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.ReJournalize,
                      userinfo, dossierNodeId, sourceCase.NodeId, dossierNodeId);
                ArchiveLogDetails(sourceLogId, "esdhDossier", "parent", source, destination);
            }
            if (destinationCase != null)
            {
                destinationLogId = ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.ReJournalize,
                      userinfo, dossierNodeId, destinationCase.NodeId, dossierNodeId);
                ArchiveLogDetails(destinationLogId, "esdhDossier", "parent", source, destination);
            }
        }

        public static long? WriteDossierDeleted(UserInfo userinfo, long dossierNodeId)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.DeleteDossier,
                              userinfo, dossierNodeId, GetCaseNodeIfAny(dossierNodeId), dossierNodeId);
        }

        public static long? WriteNewDossierVersionCreated(UserInfo userinfo, long dossierNodeId)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.CreateNewDossierVersion,
                              userinfo, dossierNodeId, GetCaseNodeIfAny(dossierNodeId), dossierNodeId);
        }

        public static long? WriteSendDossier(UserInfo userinfo, long dossierNodeId)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.SendDossier,
                              userinfo, dossierNodeId, GetCaseNodeIfAny(dossierNodeId), dossierNodeId);
        }

        public static long? WriteResendDossier(UserInfo userinfo, long dossierNodeId)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.ResendDossier,
                              userinfo, dossierNodeId, GetCaseNodeIfAny(dossierNodeId), dossierNodeId);
        }

        /// <summary>
        /// Dossier views are recorded, but GetArchiveLogEntries leaves DossierSeen out of its rows
        /// without details.
        /// </summary>
        public static long? WriteDossierSeen(long dossierNodeId, UserInfo userinfo)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.DossierSeen, userinfo, dossierNodeId, caseNodeId: GetCaseNodeIfAny(dossierNodeId), dossierNodeId: dossierNodeId);
        }

        /// <summary>
        /// The organisation title goes into partName, so the unit is stored by name only, cut to
        /// 255 characters.
        /// </summary>
        public static long? WriteDossierReadForUnit(long dossierNodeId, string organizationTitle, UserInfo userinfo)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.DossierReadForUnit, userinfo, dossierNodeId, caseNodeId: GetCaseNodeIfAny(dossierNodeId), dossierNodeId: dossierNodeId, partName: organizationTitle);
        }

        public static long? WriteDossierUnreadForUnit(long dossierNodeId, string organizationTitle, UserInfo userinfo)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.DossierUnreadForUnit, userinfo, dossierNodeId, caseNodeId: GetCaseNodeIfAny(dossierNodeId), dossierNodeId: dossierNodeId, partName: organizationTitle);
        }

        public static long? WriteDossierStausChanged(long dossierNodeId, UserInfo userinfo)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.DossierStatusChanged, userinfo, dossierNodeId, caseNodeId: GetCaseNodeIfAny(dossierNodeId), dossierNodeId: dossierNodeId);
        }

        /// <summary>
        /// The four unit inbox and desktop writers differ only in operation type, and each passes
        /// the unit name as partName.
        /// </summary>
        public static long? WriteDossierAddedToUnitInbox(long dossierNodeId, UserInfo userInfo, string unitName) => 
            WriteMovementOfDossierForUnitLocation(ArchiveLogEntry.ArchiveLogOperationTypes.DossierAddedToUnitInbox, dossierNodeId, userInfo,unitName);

        public static long? WriteDossierAddedToUnitDesktop(long dossierNodeId, UserInfo userInfo, string unitName) =>
            WriteMovementOfDossierForUnitLocation(ArchiveLogEntry.ArchiveLogOperationTypes.DossierAddedToUnitDesktop, dossierNodeId, userInfo,unitName);

        public static long? WriteDossierRemovedFromUnitInbox(long dossierNodeId, UserInfo userInfo, string unitName) =>
            WriteMovementOfDossierForUnitLocation(ArchiveLogEntry.ArchiveLogOperationTypes.DossierRemovedFromUnitInbox, dossierNodeId, userInfo, unitName);

        public static long? WriteDossierRemovedFromUnitDesktop(long dossierNodeId, UserInfo userInfo, string unitName) =>
            WriteMovementOfDossierForUnitLocation(ArchiveLogEntry.ArchiveLogOperationTypes.DossierRemovedFromUnitDesktop, dossierNodeId, userInfo, unitName);
        
        /// <summary>
        /// Shared body for the unit location writers: the dossier is the node and dossier id, and
        /// the case is resolved from it.
        /// </summary>
        private static long? WriteMovementOfDossierForUnitLocation(ArchiveLogEntry.ArchiveLogOperationTypes action, long dossierNodeId, UserInfo userInfo, string unitName)
        {
            return ArchiveLog(action, userInfo, dossierNodeId, GetCaseNodeIfAny(dossierNodeId), dossierNodeId, partName: unitName);
        }

        public static long? WriteDossierArchivedChanged(long dossierNodeId, UserInfo userinfo) => 
            ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.DossierArchivedChanged, userinfo, dossierNodeId, caseNodeId: GetCaseNodeIfAny(dossierNodeId), dossierNodeId: dossierNodeId);
        
        /// <summary>
        /// The source dossier's document number is stored as text in the description.
        /// </summary>
        public static long? WriteCopyDossierToCase(UserInfo userinfo, long dossierNodeId, long sourceDossierDocumentNumber)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.CreateDossierCopyToNewCase, userinfo, dossierNodeId, caseNodeId: GetCaseNodeIfAny(dossierNodeId), dossierNodeId: dossierNodeId, description: sourceDossierDocumentNumber.ToString());
        }

        public static long? WriteDossierImportFinished(UserInfo userinfo, long dossierNodeId)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.DossierImportFinished, userinfo, dossierNodeId, caseNodeId: GetCaseNodeIfAny(dossierNodeId), dossierNodeId: dossierNodeId);
        }

        /// <summary>
        /// Forced cancel is filed without a case id, so it shows only in the dossier's log.
        /// </summary>
        public static long? WriteForcedCancelDossierEdit(UserInfo userinfo, long dossierNodeId)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.ForcedCancelDossierEdit, userinfo, dossierNodeId, caseNodeId: null, dossierNodeId: dossierNodeId, partName: null, description: null);
        }
        
        /// <summary>
        /// Takes no user parameter; the row is written for the service's current user.
        /// </summary>
        public static long? WriteRecallSentDossier(long dossierNodeId)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.RecalledSentDossier, CurrentUser, dossierNodeId, caseNodeId: null, dossierNodeId: dossierNodeId, partName: null, description: null);
        }

        /// <summary>
        /// Extension data creation is filed as if the node were a dossier, whatever its type.
        /// Compare WriteExtensionDataUpdated, which branches on the node type.
        /// </summary>
        public static long? WriteExtensionDataCreated(ExtensionData data, UserInfo userinfo)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.ExtensionDataCreated, userinfo, data.NodeId, caseNodeId: null, dossierNodeId: data.NodeId, partName: null, description: null);
        }

        /// <summary>
        /// Branches on the int NodeType. A dossier gets the dossier id; any other node type is
        /// stored as the case id. In both cases the process name is the description.
        /// </summary>
        public static long? WriteExtensionDataUpdated(ExtensionData data, UserInfo userinfo)
        {
            if (data.NodeType == (int) NodeTypes.EsdhDossier)
                return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.ExtensionDataUpdated, userinfo, data.NodeId, caseNodeId: null, dossierNodeId: data.NodeId, partName: null, description: data.ProcessName);
            else
                return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.ExtensionDataUpdated, userinfo, data.NodeId, data.NodeId, dossierNodeId: null, partName: null, description: data.ProcessName);
        }

        /// <summary>
        /// The record, row and list writers below follow one rule: an EsdhDossier node is stored as
        /// the dossier id with no case, and any other type as the case id with no dossier.
        /// </summary>
        public static long? WriteExtensionRecordUpdated(long nodeId, NodeTypes type, UserInfo userinfo)
        {
            if (type == NodeTypes.EsdhDossier)
                return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.ExtensionRecordUpdated, userinfo, nodeId, caseNodeId: null, dossierNodeId: nodeId, partName: null, description: null);
            else
                return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.ExtensionRecordUpdated, userinfo, nodeId, nodeId, dossierNodeId: null, partName: null, description: null);
        }

        public static long? WriteExtensionRecordCreated(long nodeId, NodeTypes type, UserInfo userinfo)
        {
            if (type == NodeTypes.EsdhDossier)
                return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.ExtensionRecordCreated, userinfo, nodeId, caseNodeId: null, dossierNodeId: nodeId, partName: null, description: null);
            else
                return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.ExtensionRecordCreated, userinfo, nodeId, nodeId, dossierNodeId: null, partName: null, description: null);
        }

        public static long? WriteExtensionRecordDeleted(long nodeId, NodeTypes type, UserInfo userinfo)
        {
            if (type == NodeTypes.EsdhDossier)
                return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.ExtensionRecordDeleted, userinfo, nodeId, caseNodeId: null, dossierNodeId: nodeId, partName: null, description: null);
            else
                return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.ExtensionRecordDeleted, userinfo, nodeId, nodeId, dossierNodeId: null, partName: null, description: null);
        }

        public static long? WriteExtensionRowUpdated(long nodeId, NodeTypes type, UserInfo userinfo)
        {
            if (type == NodeTypes.EsdhDossier)
                return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.ExtensionRowUpdated, userinfo, nodeId, caseNodeId: null, dossierNodeId: nodeId, partName: null, description: null);
            else
                return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.ExtensionRowUpdated, userinfo, nodeId, nodeId, dossierNodeId: null, partName: null, description: null);
        }

        public static long? WriteExtensionRowAdded(long nodeId, NodeTypes type, string listName, UserInfo userinfo)
        {
            if (type == NodeTypes.EsdhDossier)
                return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.ExtensionRowAdded, userinfo, nodeId, caseNodeId: null, dossierNodeId: nodeId, partName: null, description: listName);
            else
                return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.ExtensionRowAdded, userinfo, nodeId, nodeId, dossierNodeId: null, partName: null, description: listName);
        }

        /// <summary>
        /// Example: list Items at position 3 gives the description "Items[3]".
        /// </summary>
        public static long? WriteExtensionRowDeleted(long nodeId, NodeTypes type, string listName, int position, UserInfo userinfo)
        {
            if (type == NodeTypes.EsdhDossier)
                return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.ExtensionRowDeleted, userinfo, nodeId, caseNodeId: null, dossierNodeId: nodeId, partName: null, description: listName + "[" + position + "]");
            else
                return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.ExtensionRowDeleted, userinfo, nodeId, nodeId, dossierNodeId: null, partName: null, description: listName + "[" + position + "]");
        }

        public static long? WriteExtensionListDeleted(long nodeId, NodeTypes type, string listName, UserInfo userinfo)
        {
            if (type == NodeTypes.EsdhDossier)
                return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.ExtensionListDeleted, userinfo, nodeId, caseNodeId: null, dossierNodeId: nodeId, partName: null, description: listName);
            else
                return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.ExtensionListDeleted, userinfo, nodeId, nodeId, dossierNodeId: null, partName: null, description: listName);
        }

        /// <summary>
        /// Case events use the case node as both logged node and case id, with no dossier, so they
        /// appear in the case log only.
        /// </summary>
        public static long? WriteCreateCase(UserInfo userinfo, long caseNodeId)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.CreateEsdhCase,
                              userinfo, caseNodeId, caseNodeId, null, null);
        }

        public static long? WriteCasePropertiesChanged(UserInfo userinfo, long caseNodeId)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.ChangeCaseProperties,
                              userinfo, caseNodeId, caseNodeId, null, null);
        }

        /// <summary>
        /// Unlike dossier-party rows, case-party rows of any party type pass the AdditionalUnit
        /// filter in GetArchiveLogEntries, because that filter names only the dossier-party
        /// operation types.
        /// </summary>
        public static long? WriteAddCaseParty(UserInfo userinfo, long caseNodeId, EsdhParty party)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.AddPartyToCase,
                              userinfo, caseNodeId, caseNodeId, null, partName: party.Name, partType: party.Type);
        }

        public static long? WriteDeleteCaseParty(UserInfo userinfo, long caseNodeId, EsdhPartyWithId party)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.RemovePartyFromCase,
                              userinfo, caseNodeId, caseNodeId, null, partName: party.Name, partType: party.Type);
        }

        /// <summary>
        /// GetNodeIdIfDossier fills the dossier id only when the passed node is a dossier, so a
        /// stamp on a dossier also appears in that dossier's log. The passed id is stored as the
        /// case id either way.
        /// </summary>
        public static long? WriteQualityStampCreated(UserInfo userinfo, long caseNodeId)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.CreatedQualityStamp,
                              userinfo, caseNodeId, caseNodeId, GetNodeIdIfDossier(caseNodeId));
        }

        public static long? WriteQualityStampDescriptionChanged(UserInfo userinfo, long caseNodeId)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.ChangedQualityStampDescription,
                              userinfo, caseNodeId, caseNodeId, GetNodeIdIfDossier(caseNodeId));
        }

        public static long? WriteQualityStampDeleted(UserInfo userinfo, long caseNodeId)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.DeletedQualityStamp,
                              userinfo, caseNodeId, caseNodeId, GetNodeIdIfDossier(caseNodeId));
        }

        public static long? WriteCaseFolderCaseCreated(UserInfo userinfo, long caseNodeId, string folder)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.AddFolderToCase,
                              userinfo, caseNodeId, caseNodeId, null, description: folder);
        }

        /// <summary>
        /// Old and new folder names both go into the localized description; no details row is
        /// written.
        /// </summary>
        public static long? WriteRenameCaseFolder(UserInfo userinfo, long caseNodeId, string oldFolder, string newFolder)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.RenameCaseFolder,
                              userinfo, caseNodeId, caseNodeId, null, description: _("Folder renamed from '{0}' to '{1}'", oldFolder, newFolder));
        }

        /// <summary>
        /// Folder name and both parents are written into one description text.
        /// </summary>
        public static long? WriteCaseFolderMoved(UserInfo userinfo, long caseNodeId, string folder, string oldParent, string newParent)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.MovaCaseFolder,
                              userinfo, caseNodeId, caseNodeId, null, description: _("Folder '{0}' moved from '{1}' to '{2}'", folder, oldParent, newParent));
        }

        public static long? WriteDeleteCaseFolder(UserInfo userinfo, long caseNodeId, string folder)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.DeleteCaseFolder,
                              userinfo, caseNodeId, caseNodeId, null, description: folder);
        }

        public static long? WriteCaseSeen(UserInfo userinfo, long caseNodeId)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.CaseSeen,
                              userinfo, caseNodeId, caseNodeId, null);
        }

        public static long? WriteCaseImportFinished(UserInfo userinfo, long caseNodeId)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.CaseImportFinished,
                              userinfo, caseNodeId, caseNodeId, null);
        }

        /// <summary>
        /// Same parent-dossier and case lookup as the other document writers.
        /// </summary>
        public static long? WriteAttachedToOutgoingMail(UserInfo userinfo, Document doc)
        {
            long? dossierNodeId = GetParentDossier(doc.NodeId);
            long? caseNodeId = dossierNodeId.HasValue ? GetCaseNodeIfAny(dossierNodeId.Value) : null;

            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.AttachedToOutgoingMail, userinfo, doc.NodeId, caseNodeId, dossierNodeId);
        }

        /// <summary>
        /// The receivers text is stored in partName, so ArchiveLog keeps at most its first 255
        /// characters.
        /// </summary>
        public static long? WriteMailForwarded(UserInfo userinfo, long forwardDossierNodeId, string receivers)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.MailForwarded,
                              userinfo, forwardDossierNodeId, GetCaseNodeIfAny(forwardDossierNodeId), forwardDossierNodeId, partName: receivers);
        }

        public static long? WriteNewMailCreated(UserInfo userinfo, long dossierNodeId)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.NewMailCreated,
                              userinfo, dossierNodeId, GetCaseNodeIfAny(dossierNodeId), dossierNodeId);
        }

        /// <summary>
        /// party.NodeId.Value throws InvalidOperationException when the party has no node id, so
        /// only parties bound to a node can be logged.
        /// </summary>
        public static long? WriteNodePartyUpdated(UserInfo userinfo, EsdhParty party)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.NodePartyUpdated,
                              userinfo, party.NodeId.Value, GetCaseNodeIfAny(party.NodeId.Value), party.NodeId.Value, party.Name, partType: party.Type);
        }

        /// <summary>
        /// A keyword on a case is filed with the case id only. On any other node, that node becomes
        /// the dossier id and the case is resolved from it.
        /// </summary>
        public static long? WriteKeyWordAdded(KeyWord kw, UserInfo userInfo)
        {
            long? logId = null;
            var keyword = kw.KeyWordTitle;
            // This branch costs one node-type read, plus for non-cases the reads inside
            // GetCaseNodeIfAny.
            if (IsEsdhCase(kw.NodeId))
                logId = ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.KeyWordAdded,
                                   userInfo, kw.NodeId, kw.NodeId, null, description: keyword);
            else
                logId = ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.KeyWordAdded,
                                                      userInfo, kw.NodeId, GetCaseNodeIfAny(kw.NodeId),
                                                      kw.NodeId, description: keyword);

            return logId;
        }

        /// <summary>
        /// Same case-or-other split as WriteKeyWordAdded, under KeyWordRemoved.
        /// </summary>
        public static long? WriteKeyWordRemoved(KeyWord kw, UserInfo userInfo)
        {
            long? logId = null;
            var keyword = kw.KeyWordTitle;
            if (IsEsdhCase(kw.NodeId))
                logId = ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.KeyWordRemoved,
                                                      userInfo, kw.NodeId, kw.NodeId, null, description: keyword);
            else
                logId = ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.KeyWordRemoved,
                                                      userInfo, kw.NodeId, GetCaseNodeIfAny(kw.NodeId),
                                                      kw.NodeId, description: keyword);

            return logId;
        }

        /// <summary>
        /// The logged node is the dossier when one is given, otherwise the case. The access group's
        /// display title is the description.
        /// </summary>
        public static long? WriteAccessGroupAdded(NodeAccess nodeAccess, long? dossierNodeID, long? caseNodeId, UserInfo userinfo)
        {
            // Example: dossier null and case 40 log node 40; dossier 55 and case 40 log node 55.
            // With both null the row has no node, and the inner join on node in
            // GetArchiveLogEntries drops it.
            long? logId = dossierNodeID ?? caseNodeId;
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.AccessGroupAdded,
                                                       userinfo, logId, caseNodeId, dossierNodeID, description: nodeAccess.DisplayTitle);
        }

        public static long? WriteAccessGroupRemoved(NodeAccess nodeAccess, long? dossierNodeID, long? caseNodeId, UserInfo userinfo)
        {
            long? logId = dossierNodeID ?? caseNodeId;
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.AccessGroupRemoved,
                                                       userinfo, logId, caseNodeId, dossierNodeID, description: nodeAccess.DisplayTitle);
        }

        /// <summary>
        /// Search entries carry no node, case or dossier id, so GetArchiveLogEntries never returns
        /// them. The search arguments go into their own column.
        /// </summary>
        public static long? WriteArchiveSearchArguments(string searchArguments, UserInfo userInfo)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.ArchiveSearch,
                userInfo, null, null, null, searchArguments: searchArguments);
        }

        /// <summary>
        /// Resolves the owning dossier from the document's own parent type. A parent of type
        /// AttachedDossier or NemSMSDelivered is followed one step further through the node tree. Any other parent
        /// type gives null.
        /// </summary>
        private static long? GetParentDossier(Document doc)
        {
            //For documents we know that parent is only documents for a short while
            //Therefore we do not need to look further up the tree. 
            if (doc.ParentNodeType == (int)NodeTypes.EsdhDossier)
                return doc.parentId;
            // An attached-dossier parent is resolved through the long overload. That overload
            // reads the attached dossier's own parent and keeps climbing while it meets attached
            // dossiers.
            if(doc.ParentNodeType == (int) NodeTypes.AttachedDossier)
                return GetParentDossier(doc.parentId);
            else if (doc.ParentNodeType == (int)NodeTypes.NemSMSDelivered)
                return GetParentDossier(doc.parentId);
            // Any other parent type, a case for example, gives no dossier, so the log row has no
            // dossier id.
            return null;
        }

        /// <summary>
        /// Adding, removing and changing a task guide resolve the case through GetCaseNodeIfAny, so
        /// a node that is neither a case nor a case's child gets a null case id. The task writers
        /// from WriteChangedTaskCompletionStatus onward store caseNodeId as given.
        /// </summary>
        public static long? WriteTaskGuideAdded(EsdhUserInfo userInfo, long caseNodeId, string taskGuideTitle)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.AddedTaskGuideToCase, userInfo, caseNodeId, caseNodeId: GetCaseNodeIfAny(caseNodeId), dossierNodeId: null, description: taskGuideTitle);
        }

        public static long? WriteTaskGuideRemoved(EsdhUserInfo userInfo, long caseNodeId, string taskTitle)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.DeletedTaskGuideFromCase, userInfo, caseNodeId, caseNodeId: GetCaseNodeIfAny(caseNodeId), dossierNodeId: null, description: taskTitle);
        }

        public static long? WriteTaskGuideChanged(EsdhUserInfo userInfo, long caseNodeId, string taskTitle)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.TaskGuideChanged, userInfo, caseNodeId, caseNodeId: GetCaseNodeIfAny(caseNodeId), dossierNodeId: null, description: taskTitle);
        }

        /// <summary>
        /// Task, note, form and field-data events are filed on the case only, with the given text
        /// as description.
        /// </summary>
        public static long? WriteChangedTaskCompletionStatus(UserInfo userInfo, long caseNodeId, string taskTitle)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.ChangedTaskCompletionStatus, userInfo, caseNodeId, caseNodeId: caseNodeId, dossierNodeId: null, description: taskTitle);
        }

        public static long? WriteCreatedSimpleNote(UserInfo userInfo, long caseNodeId, string taskTitle)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.CreatedSimpleNote, userInfo, caseNodeId, caseNodeId: caseNodeId, dossierNodeId: null, description: taskTitle);
        }

        public static long? WriteUpdatedSimpleNote(UserInfo userInfo, long caseNodeId, string taskTitle)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.UpdatedSimpleNote, userInfo, caseNodeId, caseNodeId: caseNodeId, dossierNodeId: null, description: taskTitle);
        }

        public static long? WriteUpdatedTaskGuideFieldData(UserInfo userInfo, long caseNodeId, string fieldDataKey)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.UpdatedTaskGuideFieldData, userInfo, caseNodeId, caseNodeId: caseNodeId, dossierNodeId: null, description: fieldDataKey);
        }

        public static long? WriteCreatedTaskGuideFieldData(UserInfo userInfo, long caseNodeId, string fieldDataKey)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.CreatedTaskGuideFieldData, userInfo, caseNodeId, caseNodeId: caseNodeId, dossierNodeId: null, description: fieldDataKey);
        }

        public static long? WriteUpdatedTaskGuideGroupActive(UserInfo userInfo, long caseNodeId, string groupName)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.UpdatedTaskGuideGroupActive, userInfo, caseNodeId, caseNodeId: caseNodeId, dossierNodeId: null, description: groupName);
        }

        public static long? WriteAddedAssignedDossierToTask(UserInfo userInfo, long caseNodeId, string taskTitle)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.AssignedDossierToTask, userInfo, caseNodeId, caseNodeId: caseNodeId, dossierNodeId: null, description: taskTitle);
        }

        public static long? WriteRemovedAssignedDossierFromTask(UserInfo userInfo, long caseNodeId, string taskTitle)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.UnassignedDossierFromTask, userInfo, caseNodeId, caseNodeId: caseNodeId, dossierNodeId: null, description: taskTitle);
        }

        public static long? WriteCreatedNewFormVersion(UserInfo userInfo, long caseNodeId, string formTitle)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.CreatedNewFormVersion, userInfo, caseNodeId, caseNodeId: caseNodeId, dossierNodeId: null, description: formTitle);
        }

        public static long? WriteDeletedFormVersion(UserInfo userInfo, long caseNodeId, string formTitle)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.DeletedFormVersion, userInfo, caseNodeId, caseNodeId: caseNodeId, dossierNodeId: null, description: formTitle);
        }

        public static long? WriteExecutedTask(UserInfo userInfo, long caseNodeId, string taskTitle)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.ExecutedTask, userInfo, caseNodeId, caseNodeId: caseNodeId, dossierNodeId: null, description: taskTitle);
        }

        public static long? WriteExecutedTaskAction(UserInfo userInfo, long caseNodeId, string actionAndTaskDescription)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.ExecutedTaskAction, userInfo, caseNodeId, caseNodeId: caseNodeId, dossierNodeId: null, description: actionAndTaskDescription);
        }

        public static long? WriteExecutedRubyDebugScript(UserInfo userInfo, long caseNodeId, string description)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.ExecutedRubyDebugScript, userInfo, caseNodeId, caseNodeId: caseNodeId, dossierNodeId: null, description: description);
        }

        /// <summary>
        /// The caller chooses the operation type, and the disabled-points check applies to
        /// whichever type is passed.
        /// </summary>
        public static long? WriteTaskGuideScriptOperation(UserInfo userInfo, long caseNodeId, string scriptName, ArchiveLogEntry.ArchiveLogOperationTypes operationType)
        {
            return ArchiveLog(operationType, userInfo, caseNodeId, caseNodeId: caseNodeId, dossierNodeId: null, description: scriptName);
        }

        public static long? WriteNoteCreated(EsdhUserInfo userInfo, F2Chat chat, F2ChatEntry entry)
        {
            return WriteNoteLog(userInfo, chat, entry, ArchiveLogEntry.ArchiveLogOperationTypes.NoteCreated);
        }

        public static long? WriteNoteDeleted(EsdhUserInfo userInfo, F2Chat chat, F2ChatEntry entry)
        {
            return WriteNoteLog(userInfo, chat, entry, ArchiveLogEntry.ArchiveLogOperationTypes.NoteDeleted);
        }

        /// <summary>
        /// Note rows are filed on the chat's parent node. The case is resolved from that node, and
        /// a dossier id is set only when the node is a dossier.
        /// </summary>
        private static long? WriteNoteLog(EsdhUserInfo userInfo, F2Chat chat, F2ChatEntry entry, ArchiveLogEntry.ArchiveLogOperationTypes operationType)
        {
            // A missing entry gives an empty text, which ArchiveLog stores as a NULL description.
            string referenceToText = entry == null ? "" : entry.Text;
            // Texts over 50 characters are cut by Truncate(50, "") and get "..." appended, as for
            // endorsements.
            if (referenceToText.Length > 50)
                referenceToText = referenceToText.Truncate(50, "") + "...";
            return ArchiveLog(operationType, userInfo, chat.ParentNodeId, caseNodeId:GetCaseNodeIfAny(chat.ParentNodeId),
                dossierNodeId:GetNodeIdIfDossier(chat.ParentNodeId), description: referenceToText);
        }

        /// <summary>
        /// Time registrations are filed on their case node and keep the registration's Id in
        /// timeRegistrationId.
        /// </summary>
        public static long? WriteTimeRegistrationCreated(EsdhUserInfo userInfo, TimeRegistration timeRegistration)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.TimeRegistrationCreated, userInfo,
                caseNodeId: timeRegistration.CaseNodeId, nodeId: timeRegistration.CaseNodeId, dossierNodeId: null, timeRegistrationId: timeRegistration.Id);
        }

        public static long? WriteTimeRegistrationEdited(EsdhUserInfo userInfo, TimeRegistration timeRegistration)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.TimeRegistrationEdited, userInfo,
                caseNodeId: timeRegistration.CaseNodeId, nodeId: timeRegistration.CaseNodeId, dossierNodeId: null, timeRegistrationId: timeRegistration.Id);
        }

        /// <summary>
        /// Deletion also stores the caller's description; creation and editing store none.
        /// </summary>
        public static long? WriteTimeRegistrationDeleted(EsdhUserInfo userInfo, TimeRegistration timeRegistration, string description)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.TimeRegistrationDeleted, userInfo,
                caseNodeId: timeRegistration.CaseNodeId, nodeId: timeRegistration.CaseNodeId, dossierNodeId: null, description: description, timeRegistrationId: timeRegistration.Id);
        }

        /// <summary>
        /// The acting user is the one logged; the outbox owner is stored only by name, in partName.
        /// </summary>
        public static long? WriteDossierManuallyRemovedFromOutbook(EsdhUserInfo actingUserInfo, EsdhParty outboxOwner, long dossierNodeId)
        {
            return ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.DossierManuallyRemovedFromOutbox, actingUserInfo, nodeId: dossierNodeId, caseNodeId: null, partName: outboxOwner.Name, dossierNodeId: dossierNodeId);
        }

        /// <summary>
        /// Logs a unit's flag change on the dossier. The unit is stored by title, looked up from
        /// unitDocId, in partName and by id in partId. The details row keeps both flag names and
        /// both flag ids.
        /// </summary>
        public static long? WriteDossierUnitFlagChanged(EsdhUserInfo actingUserInfo, long dossierNodeId, int unitDocId, string flagChangedFromName, string flagChangedToName, int? flagChangedFromId, int? flagChangedToId)
        {
            var logId = ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.DossierUnitFlagChanged, actingUserInfo, nodeId: dossierNodeId, caseNodeId: GetCaseNodeIfAny(dossierNodeId), partName: Server.EsdhPartyHandler.GetDocTitle(unitDocId), dossierNodeId: dossierNodeId, partId: unitDocId);
            ArchiveLogDetails(logId, "F2Dossier", "UnitFlag", flagChangedFromName, flagChangedToName, flagChangedFromId, flagChangedToId);
            return logId;
        }

        /// <summary>
        /// Deadlines are written as short dates with ToString("d") in the current thread's culture.
        /// A null deadline gives a null details value.
        /// </summary>
        public static long? WriteDossierUnitDeadlineChanged(EsdhUserInfo actingUserInfo, long dossierNodeId, int unitDocId, DateTime? deadlineChangedFrom, DateTime? deadlineChangedTo)
        {
            var logId = ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes.DossierUnitDeadlineChanged, actingUserInfo, nodeId: dossierNodeId, caseNodeId: GetCaseNodeIfAny(dossierNodeId), partName: Server.EsdhPartyHandler.GetDocTitle(unitDocId), dossierNodeId: dossierNodeId, partId: unitDocId);
            ArchiveLogDetails(logId, "F2Dossier", "UnitDeadline", deadlineChangedFrom?.ToString("d"), deadlineChangedTo?.ToString("d"));
            return logId;
        }

        /// <summary>
        /// Climbs from a node to the first dossier above it. A dossier parent ends the search, an
        /// attached-dossier parent continues from there, and any other parent type ends with null.
        /// Example: document 9 under attached dossier 8 under dossier 7 returns 7 after two levels.
        /// </summary>
        private static long? GetParentDossier(long nodeId)
        {
            long? parentDossier = null;
            // The parent id and its type are read separately, so each level costs two database
            // reads.
            long parent = NodeHandler.ReadNodeParentId(nodeId);
            var parentType = NodeHandler.ReadNodeType(parent);
            if(parentType == NodeTypes.EsdhDossier)
                parentDossier = parent;
            else if (parentType == NodeTypes.AttachedDossier)
                parentDossier = GetParentDossier(parent);

            return parentDossier;
        }

        /// <summary>
        /// Finds the case for a node by looking at most one level up: the node itself if it is a
        /// case, otherwise its parent if that is a case, otherwise null. Example: dossier 7 under
        /// case 3 gives 3, but a document under dossier 7 gives null, because its parent is a
        /// dossier.
        /// </summary>
        private static long? GetCaseNodeIfAny(long? nodeId)
        {
            if (nodeId == null) return null;
            else if(IsEsdhCase(nodeId.Value)) return nodeId;
            else
            {
                long parentId = NodeHandler.ReadNodeParentId(nodeId.Value);
                if (NodeHandler.ReadNodeType(parentId) == NodeTypes.EsdhCase) return parentId;
                else return null;
            }
        }

        /// <summary>
        /// Returns the id unchanged when the node is a dossier, and null for any other type.
        /// </summary>
        private static long? GetNodeIdIfDossier(long nodeId)
        {
            if (NodeHandler.ReadNodeType(nodeId) == NodeTypes.EsdhDossier) return nodeId;
            else return null;
        }

        /// <summary>
        /// One node-type read per call; GetCaseNodeIfAny and the keyword writers build on it.
        /// </summary>
        private static bool IsEsdhCase(long nodeId)
        {
            return NodeHandler.ReadNodeType(nodeId) == NodeTypes.EsdhCase;
        }

        /// <summary>
        /// Single insert point for ArchiveLog rows. It returns the identity of the new row, or
        /// returns null without touching the database when the operation type is disabled. Callers
        /// pass that value to ArchiveLogDetails, which skips a null id. Optional arguments that are
        /// left out are stored as NULL.
        /// </summary>
        private static long? ArchiveLog(ArchiveLogEntry.ArchiveLogOperationTypes operationType, UserInfo userinfo, 
            long? nodeId, long? caseNodeId, long? dossierNodeId, string partName = null, 
            string description = null, PartyType? partType = null, string searchArguments = null, long? timeRegistrationId = null, int? partId = null)
        {
            if (_disabledLogPoints.Contains(operationType))
                return null;

            // The batch inserts the row and then selects SCOPE_IDENTITY(), so ExecuteScalar yields
            // the id of the row inserted in this same scope.
            string query = @"INSERT INTO ArchiveLog (staffid, operationtype, operationtypetext, nodeid, casenodeid, dossiernodeid, partName, description, nodePartyType, searcharguments, logOnUserStaffId, timeRegistrationId, partId, ExternalActor)
                     VALUES (@staffId, @operationType, @operationTypeText, @nodeId, @caseNodeId, @dossierNodeId, @partName, @description, @nodePartyType, @searchArguments, @logOnUserStaffId, @timeRegistrationId, @partId, @externalActor);
                     select SCOPE_IDENTITY()";
            DBHandler dBHandler = new DBHandler();
            SqlCommand sqlCommand = dBHandler.BuildCommand(query);
            // StaffId is the effective user. When impersonating, the logged-on user goes
            // separately into logOnUserStaffId below.
            sqlCommand.Parameters.AddWithValue("@staffId", userinfo.StaffId);
            // The enum is stored as its numeric value, with its readable name in the next column.
            sqlCommand.Parameters.AddWithValue("@operationType", operationType);
            // The name table is indexed by the enum's numeric value, so it needs an entry at every
            // value used as an operation type.
            sqlCommand.Parameters.AddWithValue("@operationTypeText", ArchiveLogEntry.ArchiveLogOperationTypesToString[((int)operationType)]);
            // Nullable ids map to DBNull when absent. The explicit BigInt type keeps the parameter
            // typed even when its value is DBNull.
            sqlCommand.Parameters.AddWithValue("@nodeId", nodeId == null ? (object)DBNull.Value : nodeId);
            sqlCommand.Parameters["@nodeId"].SqlDbType = System.Data.SqlDbType.BigInt;
            sqlCommand.Parameters.AddWithValue("@caseNodeId", caseNodeId == null ? (object)DBNull.Value : caseNodeId);
            sqlCommand.Parameters["@caseNodeId"].SqlDbType = System.Data.SqlDbType.BigInt;
            sqlCommand.Parameters.AddWithValue("@dossierNodeId", dossierNodeId == null ? (object)DBNull.Value : dossierNodeId);
            sqlCommand.Parameters["@dossierNodeId"].SqlDbType = System.Data.SqlDbType.BigInt;
            // Null or empty part names become NULL, and longer names are cut to their first 255
            // characters. Example: a 300-character receiver list keeps characters 0 to 254.
            sqlCommand.Parameters.AddWithValue("@partName", !string.IsNullOrEmpty(partName) ? (partName.Length <= 255 ? partName : partName.Substring(0, 255)) : (object)DBNull.Value);
            sqlCommand.Parameters["@partName"].SqlDbType = System.Data.SqlDbType.NVarChar;
            sqlCommand.Parameters["@partName"].Size = 4000;
            // Descriptions and search arguments are not shortened here. Empty strings are stored
            // as NULL, like missing ones.
            sqlCommand.Parameters.AddWithValue("@description", !string.IsNullOrEmpty(description) ? (object)description : (object)DBNull.Value);
            sqlCommand.Parameters["@description"].SqlDbType = System.Data.SqlDbType.NVarChar;
            sqlCommand.Parameters["@description"].Size = 4000;
            // partType is boxed as the PartyType enum and sent as its integer value under the Int
            // type.
            sqlCommand.Parameters.AddWithValue("@nodePartyType", partType == null ? (object)DBNull.Value : partType);
            sqlCommand.Parameters["@nodePartyType"].SqlDbType = System.Data.SqlDbType.Int;
            sqlCommand.Parameters.AddWithValue("@searchArguments", !string.IsNullOrEmpty(searchArguments) ? (object)searchArguments : (object)DBNull.Value);
            sqlCommand.Parameters["@searchArguments"].SqlDbType = System.Data.SqlDbType.NVarChar;
            sqlCommand.Parameters["@searchArguments"].Size = 4000;
            // LogOnUserStaffId.Value is read only when IsImpersonating is true, so an
            // impersonating UserInfo must carry that id.
            sqlCommand.Parameters.AddWithValue("@logOnUserStaffId", userinfo.IsImpersonating ? userinfo.LogOnUserStaffId.Value : (object)DBNull.Value);
            sqlCommand.Parameters.AddWithValue("@timeRegistrationId", timeRegistrationId == null ? (object)DBNull.Value : timeRegistrationId);
            sqlCommand.Parameters["@timeRegistrationId"].SqlDbType = System.Data.SqlDbType.BigInt;
            sqlCommand.Parameters.AddWithValue("@partId", partId != null ? partId : (object)DBNull.Value);
            sqlCommand.Parameters["@partId"].SqlDbType = System.Data.SqlDbType.Int;
            // The user's ExternalActor text is copied as is; null or empty is stored as NULL.
            sqlCommand.Parameters.AddWithValue("@externalActor", !string.IsNullOrEmpty(userinfo.ExternalActor) ? userinfo.ExternalActor : (object)DBNull.Value);
            sqlCommand.Parameters["@externalActor"].SqlDbType = System.Data.SqlDbType.NVarChar;
            sqlCommand.Parameters["@externalActor"].Size = 255;
            // SCOPE_IDENTITY() returns a numeric(38,0) value, which arrives as a boxed decimal. It
            // is unboxed as decimal first and then converted to long.
            var retval = (long)(decimal)dBHandler.ExecuteScalar(sqlCommand);
            return retval;
        }

        /// <summary>
        /// Returns the log for a case or a dossier, chosen by the node's type: a case node matches
        /// rows by casenodeid, any other node by dossiernodeid. Rows without details and rows with
        /// details are read in one union query. For cases, entries on nodes the current user cannot
        /// read are then dropped, and node-id values for task assignment are turned into node
        /// names.
        /// </summary>
        public static List<ArchiveLogEntry> GetArchiveLogEntries(long nodeId, bool includeDocumentViews, bool skipAccessCheck = false)
        {
            var retList = new List<ArchiveLogEntry>();

            // Node id 0 returns an empty list without any database access or access check.
            if (nodeId == 0)
                return retList;

            // Any non-case node is treated as a dossier, both for the access check and for the
            // query filter.
            bool isCase = NodeHandler.ReadNodeType(nodeId) == NodeTypes.EsdhCase;

            // Check access
            if (!skipAccessCheck)
            {
                // The read results are discarded; the calls are made only for their own effect,
                // and skipAccessCheck bypasses them.
                if (isCase)
                    new CaseService().ProtectedRead(nodeId, false);
                else
                    new F2DossierHandler().ProtectedRead(nodeId, true);
            }

            // The first part returns rows without details. It hides add/remove dossier-party rows
            // for AdditionalUnit parties, every type in OperationTypesWithLogDetailsString,
            // DossierSeen, CaseSeen, DocumentSeen unless includeDocumentViews is set, and
            // ReJournalize for dossiers. The inner joins on node and employees drop rows with no
            // matching node or staff. The second part joins archivelogdetails, so a log row with
            // two details rows gives two entries; UNION removes duplicates, but the details id
            // keeps those entries distinct.
            string query = @"select archivelog.Id,
                            eventtime, 
                            emp.name username,
                            logOnUser.name logOnUserName,
                            ExternalActor,
                            operationtype,
                            esdhDossierBase.title dossiertitle,
                            node.name nodename,
                            case node.nodetype
                              when " + ((int)NodeTypes.Document) + @" then (select title from documents where nodeid = archivelog.nodeid and active = 1)
                              when " + ((int)NodeTypes.EsdhCase) + @" then (select title from esdhcasebase where nodeid = archivelog.nodeid)
                              when " + ((int)NodeTypes.EsdhDossier) + @" then (select title from esdhdossierbase where nodeid = archivelog.nodeid)
                            end nodetitle,
                            partId,
                            partname,
                            nodePartyType,
                            description,
                            null objecttype,
                            null attributename,
                            null [from],
                            null [to],
                            searcharguments,
                            archivelog.nodeid,
                            null archiveLogDetailsId
                       from archivelog 
                            join node on archivelog.nodeid=node.id
                            join employees emp on emp.staffid=archivelog.staffid
                            left outer join employees logOnUser on logOnUser.staffId = logOnUserStaffId
                            left outer join esdhDossierBase on archivelog.dossiernodeid=esdhDossierBase.nodeid
                      where " + ((isCase) ? "casenodeid = @nodeId" : "dossiernodeid = @nodeId") + @"
                        and not ( archivelog.operationtype in (" + ((int)ArchiveLogEntry.ArchiveLogOperationTypes.AddPartyToDossier) + ", " + ((int)ArchiveLogEntry.ArchiveLogOperationTypes.RemovePartyFromDossier) + @")
                                  and NodePartyType = " + ((int)PartyType.AdditionalUnit) + @")
                        and (archivelog.operationtype not in (" + ArchiveLogEntry.OperationTypesWithLogDetailsString + ", " +
                              ((int)ArchiveLogEntry.ArchiveLogOperationTypes.DossierSeen) + ", " +
                              ((int)ArchiveLogEntry.ArchiveLogOperationTypes.CaseSeen) + @"))
                              " + (includeDocumentViews ? "" : " and operationtype <> " +
                              ((int)ArchiveLogEntry.ArchiveLogOperationTypes.DocumentSeen)) +
                              (isCase ? "" : "and archivelog.operationtype != " +
                              ((int)ArchiveLogEntry.ArchiveLogOperationTypes.ReJournalize)) +
                            @"union
                       select archivelog.Id,
                            eventtime, 
                            emp.name username,
                            logOnUser.name logOnUserName,
                            ExternalActor,
                            operationtype,
                            esdhDossierBase.title dossiertitle,
                            node.name nodename,
                            case node.nodetype
                              when " + ((int)NodeTypes.Document) + @" then (select title from documents where nodeid = archivelog.nodeid and active = 1)
                              when " + ((int)NodeTypes.EsdhCase) + @" then (select title from esdhcasebase where nodeid = archivelog.nodeid)
                              when " + ((int)NodeTypes.EsdhDossier) + @" then (select title from esdhdossierbase where nodeid = archivelog.nodeid)
                            end nodetitle,
                            partId,
                            partname,
                            nodePartyType,
                            description,
                            objecttype,
                            attributename,
                            [from],
                            [to],
                            searcharguments,
                            archivelog.nodeid,
                            archivelogdetails.id archiveLogDetailsId
                       from archivelog 
                            join archivelogdetails on archivelogdetails.archivelogid=archivelog.id
                            join node on archivelog.nodeid=node.id
                            join employees emp on emp.staffid=archivelog.staffid
                            left outer join employees logOnUser on logOnUser.staffId = logOnUserStaffId
                            left outer join esdhDossierBase on archivelog.dossiernodeid=esdhDossierBase.nodeid
                      where " + ((isCase) ? "casenodeid = @nodeId" : "dossiernodeid = @nodeId") + @"
                        and (archivelog.operationtype in (" + ArchiveLogEntry.OperationTypesWithLogDetailsString + @"))" +
                            (includeDocumentViews ? "" : " and operationtype <> " + ((int)ArchiveLogEntry.ArchiveLogOperationTypes.DocumentSeen)) +
                              (isCase ? "" : "and archivelog.operationtype != " + ((int)ArchiveLogEntry.ArchiveLogOperationTypes.ReJournalize));

            var dbHandler = new DBHandler();
            var command = dbHandler.BuildCommand(query);
            // Enum values are inlined into the query as integers; only the node id is passed as a
            // parameter.
            command.Parameters.AddWithValue("@nodeId", nodeId);

            // The union produces a single result set, so only the first table is read.
            var ds = dbHandler.SqlQuery(command);
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                // Every nullable column is mapped from DBNull to null, and nodePartyType is read
                // as int and cast to PartyType. The Id and nodeid columns have to arrive as bigint
                // for the (long) unboxing to succeed.
                var logEntry = new ArchiveLogEntry(
                    (long) dr["Id"],
                    (DateTime)dr["eventtime"],
                    (string)dr["username"],
                    (string)(dr["logOnUserName"] == DBNull.Value ? null : dr["logOnUserName"]),
                    (string)(dr["ExternalActor"] == DBNull.Value ? null : dr["ExternalActor"]),
                    (ArchiveLogEntry.ArchiveLogOperationTypes)dr["operationtype"],
                    (string)(dr["dossiertitle"] == DBNull.Value ? null : dr["dossiertitle"]),
                    (string)dr["nodename"],
                    (string)(dr["nodetitle"] == DBNull.Value ? null : dr["nodetitle"]),
                    (int?)(dr["partId"] == DBNull.Value ? null : dr["partId"]),
                    (string)(dr["partname"] == DBNull.Value ? null : dr["partname"]),
                    (PartyType?)(dr["nodePartyType"] != DBNull.Value ? (PartyType)(int)dr["nodePartyType"] : default(PartyType?)),
                    (string)(dr["description"] == DBNull.Value ? null : dr["description"]),
                    (string)(dr["objecttype"] == DBNull.Value ? null : dr["objecttype"]),
                    (string)(dr["attributename"] == DBNull.Value ? null : dr["attributename"]),
                    (string)(dr["from"] == DBNull.Value ? null : dr["from"]),
                    (string)(dr["to"] == DBNull.Value ? null : dr["to"]),
                    (string)(dr["searcharguments"] == DBNull.Value ? null : dr["searcharguments"]),
                    (long?)(dr["nodeid"] == DBNull.Value ? null : dr["nodeid"]),
                    (long?)(dr["archiveLogDetailsId"] == DBNull.Value ? null : dr["archiveLogDetailsId"]));

                retList.Add(logEntry);
            }

            // Skip log entries that refer to nodes that the currentuser does not have access to
            if (isCase)
            {
                // Access is checked once per distinct node id rather than once per row. A failed
                // check removes every entry for that node.
                List<long> nodeIds = retList.Where(e => e.NodeId.HasValue).Select(e => e.NodeId.Value).Distinct().ToList();
                foreach (var nodeid in nodeIds)
                    if (!AccessHandler.AccessRightRead(nodeid, CurrentUser.StaffId))
                        retList.RemoveAll(e => e.NodeId == nodeid);
            }

            // Change TextFrom and ToValue for some of te logged operations
            foreach (var logEntry in retList)
            {
                // For AssignedDossierToTask, ToValue holds a node id as text. It is parsed with
                // long.Parse and paired with that node's name for display, so a null or
                // non-numeric ToValue on such a row throws here.
                if (ToValueAsNodeIdTypes().Contains(logEntry.OperationType))
                    logEntry.ToValueAsNodeIdTitle = NodeHandler.ReadNodeName(long.Parse(logEntry.ToValue));
                // Same conversion for the from value of UnassignedDossierFromTask rows.
                if(FromValueAsNodeIdTypes().Contains(logEntry.OperationType))
                    logEntry.FromValueAsNodeIdTitle = NodeHandler.ReadNodeName(long.Parse(logEntry.FromValue));

            }

            return retList;
        }

        /// <summary>
        /// Operation types whose details to value is a node id. A new iterator is created and
        /// enumerated for each entry checked.
        /// </summary>
        private static IEnumerable<ArchiveLogEntry.ArchiveLogOperationTypes> ToValueAsNodeIdTypes()
        {
            yield return ArchiveLogEntry.ArchiveLogOperationTypes.AssignedDossierToTask;
        }

        private static IEnumerable<ArchiveLogEntry.ArchiveLogOperationTypes> FromValueAsNodeIdTypes()
        {
            yield return ArchiveLogEntry.ArchiveLogOperationTypes.UnassignedDossierFromTask;
        }
        /// <summary>
        /// Text-only overload; the fromId and toId columns are stored as NULL.
        /// </summary>
        public static void ArchiveLogDetails(long? logId, string objectType, string attributeName, string from, string to)
        {
            ArchiveLogDetails(logId, objectType, attributeName, from, to, null, null);
        }

        /// <summary>
        /// Adds one from/to row under an existing ArchiveLog id. A null id, as returned when the
        /// operation type is disabled, writes nothing. From and to values longer than 999
        /// characters are cut to 999, and empty values are stored as NULL.
        /// </summary>
        public static void ArchiveLogDetails(
            long? logId, string objectType, string attributeName, string from, string to, int? fromId, int? toId)
        {
            if (logId == null)
                return;

            // Example: a 1,200-character title keeps its first 999 characters. A null value passes
            // through unchanged, because the lifted comparison is false for null.
            if (from?.Length > 999)
                from = from.Substring(0, 999);

            if (to?.Length > 999)
                to = to.Substring(0, 999);

            // Nothing is read back, so no id for the details row reaches callers.
            string query = @"INSERT INTO ArchiveLogDetails (archivelogId, objecttype, attributename, [from], [to], fromId, toId)
        VALUES (@archivelogId, @objecttype, @attributeName, @from, @to, @fromId, @toId)";

            var dbHandler = new DBHandler();
            var command = dbHandler.BuildCommand(query);
            command.Parameters.AddWithValue("@archivelogId", logId);
            // objecttype is sent with an inferred type, while the other text columns are pinned to
            // NVarChar with size 4000.
            command.Parameters.AddWithValue("@objecttype", objectType != null ? (object)objectType : (object)DBNull.Value);
            command.Parameters.AddWithValue("@attributeName", attributeName != null ? (object)attributeName : (object)DBNull.Value);
            command.Parameters["@attributeName"].SqlDbType = System.Data.SqlDbType.NVarChar;
            command.Parameters["@attributeName"].Size = 4000;
            command.Parameters.AddWithValue("@from", !string.IsNullOrEmpty(from) ? (object)from : (object)DBNull.Value);
            command.Parameters["@from"].SqlDbType = System.Data.SqlDbType.NVarChar;
            command.Parameters["@from"].Size = 4000;
            command.Parameters.AddWithValue("@to", !string.IsNullOrEmpty(to) ? (object)to : (object)DBNull.Value);
            command.Parameters["@to"].SqlDbType = System.Data.SqlDbType.NVarChar;
            command.Parameters["@to"].Size = 4000;
            // The int ids are stored as given; nothing here checks that they match the from and to
            // texts.
            command.Parameters.AddWithValue("@fromId", fromId.HasValue ? (object)fromId.Value : (object)DBNull.Value);
            command.Parameters.AddWithValue("@toId", toId.HasValue ? (object)toId.Value : (object)DBNull.Value);
            dbHandler.ExecuteNonQuery(command);
        }

    }
}
