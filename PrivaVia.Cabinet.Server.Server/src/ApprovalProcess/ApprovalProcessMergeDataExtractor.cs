/*
 * Builds the nested Hashtable of merge fields used to render an approval process together with its
 * dossier and the dossier's documents. ExtractMergeData first flattens the process, its
 * responsible, steps, approvers and info recipients into prefixed Hashtables, then attaches the
 * dossier data. Finally it runs the SanitizeAndPrepareForRendering overloads bottom-up. Those
 * overloads look up parties to add display titles and shortened text, and each replaces its node's
 * table with a sanitized copy in which dots in keys become underscores and blank strings become
 * null. Parents read their children's MergeData only after the children are sanitized, so the
 * nested lists point at the final tables.
 */
using PrivaVia.Cabinet.Server.Server.Dossier;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.Impersonation;
using PrivaVia.Castle;
using PrivaVia.EncodingTools;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.Impersonation;
using static PrivaVia.Product.F2.Common.NodeAccess;
using PrivaVia.StringUtility;
using PrivaVia.Utility;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ApprovalStatus = PrivaVia.Product.F2.Common.ApprovalProcess.ApprovalStatus;

namespace PrivaVia.Cabinet.Server.Server.ApprovalProcess
{
    /// <summary>
    /// Derives from BaseMergeDataExtractor, which supplies the CurrentUserInfo used below for party
    /// lookups and access checks.
    /// </summary>
    public class ApprovalProcessMergeDataExtractor : BaseMergeDataExtractor
    {
        /// <summary>
        /// Short alias so localized literals read as _("...") below.
        /// </summary>
        private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
        /// <summary>
        /// These limits include the three-character ellipsis added by GetEllipsedString, so a
        /// shortened comment is exactly 45 characters long.
        /// </summary>
        private const int ellipsedCommentMaxLength = 45;
        private const int ellipsedNameMaxLength = 28;
        private const int ellipsedStatusMaxLength = 15;

        public ApprovalProcessMergeDataExtractor() : base()
        {
        }

        /// <summary>
        /// Returns the process table with the sanitized dossier table under "dossier" and the
        /// rendered responsible and steps inside it; htmlEscapeMergefields is passed to every
        /// flattening call so escaped and raw values are not mixed.
        /// </summary>
        public Hashtable ExtractMergeData(PrivaVia.Cabinet.Server.Server.ApprovalProcess.ApprovalProcess process, bool htmlEscapeMergefields = false)
        {
            F2DossierHandler dossierHandler = new F2DossierHandler();
            var dossierMergeDataExtractor = new DossierMergeDataExtractor();
            ApprovalProcessMergeData.Process processMergeData = ExtractProcessMergeData(process, "approvalprocess_", htmlEscapeMergefields);
            F2Dossier dossier = dossierHandler.Read(process.DossierNodeId);
            // For a cancelled process, the documents fetched below are fetched with that flag.
            var dossierMergeData = dossierMergeDataExtractor.ExtractMergeData(dossier, htmlEscapeMergefields);

            // Date shortening runs on the raw dossier table, before the documents list is added
            // and before key sanitizing, so the per-document tables are not passed through it.
            if (MergeFieldAppSettings.TruncateDateMergeFields)
                dossierMergeData = DocumentMergeHelper.AllDatesToShortDateString(dossierMergeData, false);

            List<Document> documents = new F2DossierHandler().GetDocumentsForF2Dossier(dossier.NodeId, !process.CancelledDate.HasValue);
            List<Hashtable> documentMergeData = new List<Hashtable>();
            foreach (var document in documents)
            {
                documentMergeData.Add(new DocumentMergeDataExtractor().ExtractMergeData(document, htmlEscapeMergefields));
            }
            // The per-document tables are not sanitized themselves; SanitizeKeysAndValues below
            // copies this list unchanged as a non-string value.
            dossierMergeData["documents"] = documentMergeData;

            dossierMergeData = SanitizeKeysAndValues(dossierMergeData);
            processMergeData.MergeData["dossier"] = dossierMergeData;
            // Must come last: it replaces every nested MergeData with a new table, and the process
            // table receives "responsible" and "steps" only at that point.
            SanitizeAndPrepareForRendering(processMergeData);
            return processMergeData.MergeData;
        }

        private void SanitizeAndPrepareForRendering(ApprovalProcessMergeData.Process process)
        {
            // Children are sanitized first because each call swaps in a new Hashtable; collecting
            // MergeData before this would keep the unsanitized tables.
            SanitizeAndPrepareForRendering(process.Responsible);
            foreach (var step in process.Steps)
            {
                SanitizeAndPrepareForRendering(step);
            }

            process.MergeData = SanitizeKeysAndValues(process.MergeData);

            // Added after sanitizing, so this text is not turned into null even when blank.
            if (process.ProcessObj != null && process.ProcessObj.ApprovalType.HasValue)
                process.MergeData["approvalprocess_approvaltypetext"] = DynamicEnums.Impl.GetApprovalProcessType(process.ProcessObj.ApprovalType.Value);

            process.MergeData["responsible"] = process.Responsible.MergeData;
            process.MergeData["steps"] = process.Steps.Select(s => s.MergeData).ToList();
        }

        private void SanitizeAndPrepareForRendering(ApprovalProcessMergeData.Responsible responsible)
        {
            // The party lookup uses the dossier node, not the responsible object, so the display
            // title can be set even when ResponsibleObj is null.
            EsdhParty node = EsdhPartyHandler.GetResponsible(responsible.DossierNodeId, this.CurrentUserInfo);

            if (node != null)
            {
                responsible.MergeData["responsible_displaytitle"] = node.DisplayTitle;

                if (responsible.ResponsibleObj != null)
                {
                    // Reads responsible_comment, which may already hold the Currently Approving
                    // placeholder set in ExtractResponsibleMergeData, so the shortened form
                    // follows that placeholder.
                    responsible.MergeData["responsible_ellipsedComment"] = GetEllipsedString(responsible.MergeData["responsible_comment"] as string, ellipsedCommentMaxLength);
                    responsible.MergeData["responsible_ellipsedName"] = GetEllipsedString(responsible.ResponsibleObj.ApprovalResponsibleName, ellipsedNameMaxLength);
                }
            }

            responsible.MergeData = SanitizeKeysAndValues(responsible.MergeData);
        }

        private void SanitizeAndPrepareForRendering(ApprovalProcessMergeData.Step step)
        {
            foreach (var approver in step.Approvers)
            {
                SanitizeAndPrepareForRendering(approver);
            }

            foreach (var infoRecipient in step.InfoRecipients)
            {
                SanitizeAndPrepareForRendering(infoRecipient);
            }

            // The approver and recipient lists are added after sanitizing, so they hold the
            // children's new tables and are copied as-is.
            step.MergeData = SanitizeKeysAndValues(step.MergeData);

            step.MergeData["approvers"] = step.Approvers.Select(a => a.MergeData).ToList();
            step.MergeData["inforecipients"] = step.InfoRecipients.Select(a => a.MergeData).ToList();
        }

        private void SanitizeAndPrepareForRendering(ApprovalProcessMergeData.Approver approver)
        {
            // Without a node party id no lookup is made, and the table only gets its keys and
            // blank values sanitized.
            if (approver.ApproverObj != null && approver.ApproverObj.ApproverNodePartyId.HasValue)
            {

                EsdhParty party = EsdhPartyHandler.GetNodeParty(approver.ApproverObj.ApproverNodePartyId.Value, this.CurrentUserInfo);
                if (party != null)
                {
                    approver.MergeData["approver_ellipsedComment"] = GetEllipsedString(approver.MergeData["approver_comment"] as string, ellipsedCommentMaxLength);
                    approver.MergeData["approver_displaytitle"] = party.DisplayTitle;
                    approver.MergeData["approver_ellipsedName"] = GetEllipsedString(approver.ApproverObj.ApproverName, ellipsedNameMaxLength);
                }
            }
            approver.MergeData = SanitizeKeysAndValues(approver.MergeData);
        }

        /// <summary>
        /// Strings longer than the limit are cut so the result, ellipsis included, is exactly
        /// stringMaxLength characters; shorter or equal strings and null come back unchanged. For a
        /// 40-character name and limit 28, balance is 40 - 28 + 3 = 15, so the first 25 characters
        /// are kept and "..." is appended, giving 28.
        /// </summary>
        private string GetEllipsedString(string str, int stringMaxLength)
        {
            if (str == null)
                return null;

            string retString = str;

            string ellipse = "...";

            if (str.Length > stringMaxLength)
            {
                int balance = str.Length - stringMaxLength + ellipse.Length;
                retString = str.Substring(0, str.Length - balance) + ellipse;
            }
            return retString;
        }


        private void SanitizeAndPrepareForRendering(ApprovalProcessMergeData.InfoRecipient infoRecipient)
        {
            if (infoRecipient.RecipientObj != null)
            {
                EsdhParty party = EsdhPartyHandler.GetNodeParty(infoRecipient.RecipientObj.RecipientNodePartyId, this.CurrentUserInfo);
                if (party != null)
                {
                    infoRecipient.MergeData["inforecipient_displaytitle"] = party.DisplayTitle;
                    // Reads the seen remark; for a recipient blanked in ExtractRecipientsMergeData
                    // the value is "", which comes back as "" here and then becomes null in the
                    // sanitize step below.
                    infoRecipient.MergeData["inforecipient_ellipsedComment"] = GetEllipsedString(infoRecipient.MergeData["inforecipient_seenremark"] as string, ellipsedCommentMaxLength);
                    infoRecipient.MergeData["inforecipient_ellipsedName"] = GetEllipsedString(infoRecipient.RecipientObj.RecipientName, ellipsedNameMaxLength);
                }
            }

            infoRecipient.MergeData = SanitizeKeysAndValues(infoRecipient.MergeData);
        }

        /// <summary>
        /// Returns a new table rather than editing src, so callers must store the result. Each key
        /// has '.' replaced by '_', and any string value that is empty or whitespace becomes null;
        /// other values, including nested tables and lists, are copied by reference. Keys are cast
        /// to string, and two keys that differ only by '.' versus '_', such as "a.b" and "a_b", map
        /// to the same key, so Hashtable.Add throws ArgumentException.
        /// </summary>
        private Hashtable SanitizeKeysAndValues(Hashtable src)
        {
            Hashtable hashtable = new Hashtable();

            foreach (string key in src.Keys)
            {
                string altKey = SanitizeKey(key);
                object v = src[key];
                if (v is string)
                    hashtable.Add(altKey, string.IsNullOrWhiteSpace(v as string) ? null : v);
                else
                    hashtable.Add(altKey, v);
            }

            return hashtable;
        }

        private string SanitizeKey(string key)
        {
            return key.Replace('.', '_');
        }

        private ApprovalProcessMergeData.Process ExtractProcessMergeData(PrivaVia.Cabinet.Server.Server.ApprovalProcess.ApprovalProcess process, string prefix, bool htmlEscapeMergefields = false)
        {
            ApprovalProcessMergeData.Process processData = new ApprovalProcessMergeData.Process() { ProcessObj = process };

            processData.MergeData = HashtableUtil.ConvertObjectToHashtable(process, true, false, true, prefix, "", false, htmlEscapeMergefields: htmlEscapeMergefields);

            // The process is at its responsible when it has started, has not finished and has no
            // current step; a started, unfinished process with CurrentStepId 7 is at step 7
            // instead, giving false.
            var isAtResponsible = process?.StartDate != null && process.FinishedDate == null && process.CurrentStepId == null;
            processData.MergeData[$"{prefix}atresponsible"] = isAtResponsible;


            // The approval document text is only loaded for processes that are not cancelled, so a
            // cancelled process has no approvalprocess_document key at all.
            if (!process.CancelledDate.HasValue)
                processData.MergeData[$"{prefix}document"] = GetApprovalProcessDocumentContent(process);


            processData.Steps = ExtractStepsMergeData(process.Steps, process.CurrentStepId, "approvalstep_", htmlEscapeMergefields);

            // Write access to the dossier decides below whether the responsible's stored comment
            // and instruction are shown.
            processData.Responsible = ExtractResponsibleMergeData(
                process.Responsible,
                process.DossierNodeId,
                isAtResponsible,
                AccessHandler.AccessRightWrite(process.DossierNodeId, CurrentUserInfo),
                htmlEscapeMergefields
            );

            return processData;
        }

        /// <summary>
        /// Returns null when no approval process document is found for the dossier; otherwise the
        /// template bytes from the out parameter are decoded to a string, and the format is not
        /// used.
        /// </summary>
        private string GetApprovalProcessDocumentContent(PrivaVia.Cabinet.Server.Server.ApprovalProcess.ApprovalProcess process)
        {
            byte[] tem;
            string format;
            string templateData = null;
            Document document = DocHandler.GetApprovalProcessDocument(process.DossierNodeId, out tem, out format, CurrentUserInfo);
            if (document != null)
                templateData = EncodingUtility.GetString(tem, false);

            return templateData;
        }

        private ApprovalProcessMergeData.Responsible ExtractResponsibleMergeData(ApprovalResponsible responsible, long dossierNodeId, bool atResponsible, bool writeAccessToDossier, bool htmlEscapeMergefields = false)
        {
            ApprovalProcessMergeData.Responsible responsibleData = new ApprovalProcessMergeData.Responsible() { ResponsibleObj = responsible, DossierNodeId = dossierNodeId};

            responsibleData.MergeData = HashtableUtil.ConvertObjectToHashtable(responsible, true, false, true, "responsible_", "", false, htmlEscapeMergefields: htmlEscapeMergefields);

            // While the process waits on the responsible, users without write access to the
            // dossier get the placeholder in place of the stored comment and instruction.
            if (atResponsible && !writeAccessToDossier)
            {
                responsibleData.MergeData["responsible_comment"] = _(" * Currently Approving * ");
                responsibleData.MergeData["responsible_instruction"] = _(" * Currently Approving * ");
            }

            // Only Cancelled and None get a text; any other status leaves
            // responsible_approvalstatus null, which also makes responsible_ellipsedStatus null.
            string approvalStatus = null;
            if (responsible.ApprovalStatus == ApprovalStatus.Cancelled)
                approvalStatus = EnumLocalizer.GetEnumDescription(typeof(ApprovalStatus), responsible.ApprovalStatus, true);
            else if (responsible.ApprovalStatus == ApprovalStatus.None)
                approvalStatus = _("Pending the start of the approval process");


            // Encoded here by hand because this value is set after the flattening call that
            // applies htmlEscapeMergefields.
            if (approvalStatus != null && htmlEscapeMergefields)
                approvalStatus = HtmlTagCleaner.ConvertText2HTML(System.Web.HttpUtility.HtmlEncode(approvalStatus));

            responsibleData.MergeData["responsible_approvalstatus"] = approvalStatus;
            responsibleData.MergeData["responsible_ellipsedStatus"] = GetEllipsedString(responsibleData.MergeData["responsible_approvalstatus"] as string, ellipsedStatusMaxLength);
            responsibleData.MergeData["responsible_atresponsible"] = atResponsible;

            return responsibleData;
        }

        private List<ApprovalProcessMergeData.Step> ExtractStepsMergeData(List<ApprovalStep> steps, long? currentStepId, string prefix, bool htmlEscapeMergefields = false)
        {
            List<ApprovalProcessMergeData.Step> retVal = new List<ApprovalProcessMergeData.Step>();

            foreach (var step in steps)
            {
                ApprovalProcessMergeData.Step stepData = new ApprovalProcessMergeData.Step() { StepObj = step };

                stepData.MergeData = HashtableUtil.ConvertObjectToHashtable(step, true, false, true, prefix, "", false, htmlEscapeMergefields: htmlEscapeMergefields);

                // True only for the step whose Id equals a non-null currentStepId; with no current
                // step every step gets false, and its approvers are treated as not at the active
                // step.
                stepData.MergeData[$"{prefix}currentstep"] = currentStepId != null && step.Id == currentStepId;
                stepData.Approvers = ExtractApproversMergeData(step.Approvers, currentStepId != null && step.Id == currentStepId, htmlEscapeMergefields);

                stepData.InfoRecipients = ExtractRecipientsMergeData(step.InfoRecipients, $"inforecipient_", htmlEscapeMergefields);

                // Recipient names are joined with a ", " separator through SmartJoin into a single
                // text field for the step.
                stepData.MergeData[$"{prefix}inforecipientstext"] = StringUtility.Utility.SmartJoin("", "", ", ", step.InfoRecipients.Select(r => r.RecipientName).ToArray());

                retVal.Add(stepData);
            }

            return retVal;
        }


        private List<ApprovalProcessMergeData.Approver> ExtractApproversMergeData(List<Approver> approvers, bool isAtActiveStep, bool htmlEscapeMergefields = false)
        {
            List<ApprovalProcessMergeData.Approver> retVal = new List<ApprovalProcessMergeData.Approver>();

            // The impersonation list is built once per call, before the loop, and reused for each
            // approver of the step.
            ICurrentUserInformation ctx = ObjectContainer.Instance.Resolve<ICurrentUserService>().Context;
            List<OnBehalfOfApprovalsAccessRight> impersonations =
                new ImpersonationHandler().GetImpersonationsForUser(ctx.CurrentUserInfo.StaffId, ImpersonationScope.Approvals)
                                          .Where(i => i.Scope == ImpersonationScope.Approvals)
                                          .Select(i => new OnBehalfOfApprovalsAccessRight(i.OnBehalfOfStaffId, i.OnBehalfOfUserId))
                                          .ToList();

            foreach (var approver in approvers)
            {
                ApprovalProcessMergeData.Approver approverData = new ApprovalProcessMergeData.Approver() { ApproverObj = approver };

                approverData.MergeData = HashtableUtil.ConvertObjectToHashtable(approver, true, false, true, "approver_", "", false, htmlEscapeMergefields: htmlEscapeMergefields);



                // Together with cur below, the current user counts as this approver when the
                // approver's doc id equals the current user id or the user id of someone the
                // current user acts for in approvals.
                bool isOnbehalfOf = approver.ApproverDocId.HasValue && impersonations != null && impersonations.Any(a => a.UserId == approver.ApproverDocId.Value);
                // An approver at the active step who has neither approved nor rejected is treated
                // as still approving.
                bool comment = isAtActiveStep && approver.ApprovalStatus != ApprovalStatus.Approved && approver.ApprovalStatus != ApprovalStatus.Rejected;
                bool cur = approver.ApproverDocId == ctx.CurrentUserId || (approver.ApproverDocId.HasValue && isOnbehalfOf);

                // Other users get the placeholder in place of that approver's comment and
                // instruction while the approval is open; the approver, or someone acting for
                // them, keeps the stored text.
                if (comment && !cur)
                {
                    approverData.MergeData["approver_comment"] = _(" * Currently Approving * ");
                    approverData.MergeData["approver_instruction"] = _(" * Currently Approving * ");
                }
                // Open approvers get the localized "approves" text; all others get the localized
                // description of their status, HTML-encoded when htmlEscapeMergefields is set,
                // since this overwrites the flattened value.
                if (comment)
                    approverData.MergeData["approver_approvalstatus"] = _("approves");
                else
                    approverData.MergeData["approver_approvalstatus"] = htmlEscapeMergefields ? HtmlTagCleaner.ConvertText2HTML(System.Web.HttpUtility.HtmlEncode(EnumLocalizer.GetEnumDescription(typeof(ApprovalStatus), approver.ApprovalStatus, true))) : EnumLocalizer.GetEnumDescription(typeof(ApprovalStatus), approver.ApprovalStatus, true);

                // The status limit of 15 includes the ellipsis, so a longer description keeps its
                // first 12 characters plus "...".
                approverData.MergeData["approver_ellipsedStatus"] = GetEllipsedString(approverData.MergeData["approver_approvalstatus"] as string, ellipsedStatusMaxLength);


                retVal.Add(approverData);
            }

            return retVal;
        }

        private List<ApprovalProcessMergeData.InfoRecipient> ExtractRecipientsMergeData(List<ApprovalInfoRecipient> recipients, string prefix, bool htmlEscapeMergefields = false)
        {
            List<ApprovalProcessMergeData.InfoRecipient> retVal = new List<ApprovalProcessMergeData.InfoRecipient>();

            ICurrentUserInformation ctx = ObjectContainer.Instance.Resolve<ICurrentUserService>().Context;
            // Built in the same way as for approvers, once per call, and reused for each recipient
            // of the step.
            List<OnBehalfOfApprovalsAccessRight> impersonations =
                new ImpersonationHandler().GetImpersonationsForUser(ctx.CurrentUserInfo.StaffId, ImpersonationScope.Approvals)
                                          .Where(i => i.Scope == ImpersonationScope.Approvals)
                                          .Select(i => new OnBehalfOfApprovalsAccessRight(i.OnBehalfOfStaffId, i.OnBehalfOfUserId))
                                          .ToList();

            foreach (var recipient in recipients)
            {
                ApprovalProcessMergeData.InfoRecipient recipientData = new ApprovalProcessMergeData.InfoRecipient() { RecipientObj = recipient };
                recipientData.MergeData = HashtableUtil.ConvertObjectToHashtable(recipient, true, false, true, prefix, "", false, htmlEscapeMergefields: htmlEscapeMergefields);



                bool isOnbehalfOf = recipient.RecipientDocId.HasValue && impersonations != null && impersonations.Any(a => a.UserId == recipient.RecipientDocId.Value);

                bool cur = recipient.RecipientDocId == ctx.CurrentUserId || (recipient.RecipientDocId.HasValue && isOnbehalfOf);

                // For an unseen recipient viewed by anyone other than that recipient or someone
                // acting for them, the seen remark is set to "", which sanitizing later turns into
                // null.
                if (!recipient.Seen && !cur)
                    recipientData.MergeData[$"{prefix}seenremark"] = "";


                retVal.Add(recipientData);
            }

            return retVal;
        }
    }
}
