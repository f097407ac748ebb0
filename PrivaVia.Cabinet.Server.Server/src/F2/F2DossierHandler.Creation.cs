/*
 * Creates new draft dossiers and returns either the node id or the dossier read back after saving.
 * The string-based overload turns the receiver, cc and bcc address strings into party lists and
 * passes them to the list-based CreateNewEmptyDossier. That overload saves a bare F2Dossier first,
 * because every later step needs its NodeId. It then adds the HTML dossier document, attachments,
 * creator, sender, receivers, optional mail body version, responsible party, mail options,
 * approval process and delivery options, and finally recomputes access. All steps act for the user
 * in CurrentUserInfo, and some are switched by DossierAppSettings.
 */
using DossierOperations = PrivaVia.Product.F2.Common.DossierOperations;
namespace PrivaVia.Cabinet.Server.Server.F2
{
    using PrivaVia.Cabinet.Server.Server.ApprovalProcess;
    using PrivaVia.Cabinet.Server.Server.Dossier;
    using PrivaVia.Cabinet.Server.Server.F2UserSettingsService;
    using PrivaVia.Cabinet.Server.Server.License;
    using PrivaVia.Cabinet.Server.Server.Members;
    using PrivaVia.Cabinet.Server.Server.NgDP;
    using PrivaVia.Cabinet.Server.Server.Signatures;
    using PrivaVia.Database;
    using PrivaVia.Database.Generic;
    using PrivaVia.ErrorHandling;
    using PrivaVia.EncodingTools;
    using PrivaVia.HtmlAgilityPack;
    using PrivaVia.Log;
    using PrivaVia.StringUtility;
    using PrivaVia.Product.F2.Common;
    using PrivaVia.Product.F2.Common.ApprovalProcess;
    using PrivaVia.Product.F2.Common.Dossiers;
    using PrivaVia.Product.F2.Common.DossierOperations;
    using PrivaVia.Product.F2.Common.ExtraEmails;
    using PrivaVia.Product.F2.Common.F2UserSettings;
    using PrivaVia.Product.F2.Common.Members;
    using PrivaVia.Product.F2.Common.Signatures;
    using PrivaVia.Utility;
    using EsdhPartyHandler = PrivaVia.Cabinet.Server.Server.EsdhPartyHandler;
    using PrivaVia.Utility.StringExtensions;
    using CsvHelper;
    using ValidationException = PrivaVia.ErrorHandling.ValidationException;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Text;

    public partial class F2DossierHandler : EsdhDossierBaseHandler
    {
        /// <summary>
        /// Creates a new dossier and reads it (runs internal method and the reads it). It creates a new dossier with an empty document.
        /// </summary>
        /// <param name="dossierName">Name of the new dossier.</param>
        /// <param name="caseNode">Node of the case to save in.</param>
        /// <param name="isPrivate"> Is the new dossier private.</param>
        /// <param name="dossiersToAttach"> Dossiers that should be attached to the new dossier</param>
        /// <param name="attachType"> AttachType for dossiersToAttach</param>
        /// <param name="receiverEmails"> Semicolon-separated values of email addresses of the receivers of the dossier.</param>
        /// <param name="language"> The language for special documents.</param>
        /// <param name="ignoreCaseHelp">Ignores the case help setting for this dossier.</param>
        /// <returns>The dossier.</returns>
        public F2Dossier CreateAndReadNewDossier(String dossierName, long? caseNode, bool isPrivate = false, List<long> dossiersToAttach = null, AttachType attachType = AttachType.Dossier, string receiverEmails = null, string language = null, bool ignoreCaseHelp = false, bool doCreateMessageIds = true)
        {
            // Delegates to the string-based overload, so omitted options keep that overload's
            // defaults: not incoming mail, no scanner and a special document is created. The saved
            // node is then read back by id.
            var nodeId = this.CreateNewEmptyDossier(dossierName, caseNode, isPrivate: isPrivate, dossiersToAttach: dossiersToAttach, attachType: attachType, receiverEmails: receiverEmails, language: language, ignoreCaseHelp: ignoreCaseHelp, doCreateMessageIds: doCreateMessageIds);
            // Reading after creation returns the stored state, including the parties and options
            // written after the initial Create call.
            return this.Read(nodeId);
        }

        /// <summary>
        /// Creates a new empty dossier
        /// </summary>
        /// <param name="args"> Dossier arguments.</param>
        /// <returns>The newly created dossier.</returns>
        public F2Dossier CreateNewEmptyDossier(NewEmptyDossierArgs args)
        {
            // The fourth positional argument is isFromScanner and is fixed to false here.
            // updateDossierNodeAccesAction is not passed, so node access is recomputed at the end
            // of creation.
            var nodeId = this.CreateNewEmptyDossier(args.Title, args.CaseNodeId, args.IsIncomingMail, false, args.UseUserAsCreator, args.IsPrivate, args.AccessType, args.CreateDossierDocument, args.DossiersToAttach, args.AttachType, args.ReceiverEmails, args.CcEmails, args.BccEmails, args.MailBody, args.MailBodyIsHtml, args.Language, args.IgnoreCaseHelp, insertDefaultSignature: args.InsertDefaultSignature, approvalTemplateId: args.ApprovalProcessTemplateId, newEmptyApproval : args.NewEmptyApproval, approvalProcessDeadline : args.ApprovalProcessDeadline, respectApprovalDeadline: args.RespectApprovalDeadline, deliveryType: args.DeliveryType, copyFormatOptionsToAttachedDossiersDocuments: args.CopyFormatOptionsToAttachedDossiersDocuments, doCreateMessageIds: args.doCreateMessageIds);
           
            // The dossier is read back rather than built from args, so the returned object
            // reflects everything the creation steps persisted.
            var dossier = this.Read(nodeId);

            // IsOutgoingMail is a separate flag from IsIncomingMail. When it is set, the default
            // sender is applied to the read dossier after creation has already run its own sender
            // logic.
            if (args.IsOutgoingMail)
            {
                var sender = GetDefaultSender();
                bool hasSetSender;
                // hasSetSender reports whether the sender was applied. SenderName is copied onto
                // the returned object only in that case, so the caller sees the new name without
                // another read.
                EsdhPartyHandler.SetSender(dossier, sender, EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccess, CurrentUserInfo, out hasSetSender, false);
                if (hasSetSender) dossier.SenderName = sender.Name;
            }

            return dossier;
        }

        /// <summary>
        /// Returns the single internal receiver of the current authority when it is an organization
        /// whose matching extra email has ReplyFromExtraEmail set; otherwise it returns the default
        /// sender. For example, two internal receivers give a count of 2, so the default sender is
        /// used. The chosen receiver object is modified in place, so the caller's list sees the new
        /// name and email too.
        /// </summary>
        private EsdhParty SetSenderWithExtraEmailCheck(List<EsdhParty> receivers)
        {
            // Internal means not external and internal to the current authority. This is a
            // deferred query, so Count() and First() each enumerate receivers again.
            var recInternals = receivers.Where(p => !p.IsExternal && p.IsInternalToAuthority(CurrentUserInfo.AuthorityId));

            if (recInternals.Count() == 1)
            {
                var recInternal = recInternals.First();
                if (recInternal.IsOrganization && recInternal.DocId.HasValue)
                {
                    // The extra email is looked up by the organization's DocId together with the
                    // receiver's current address.
                    var orgExtraEmail = FindExtraEmail(recInternal.DocId.Value, recInternal.EMail);

                    if (orgExtraEmail != null && orgExtraEmail.ReplyFromExtraEmail)
                    {
                        // The receiver takes the extra email's name and address and is flagged as
                        // an extra email, so the reply goes out from that address.
                        recInternal.Name = orgExtraEmail.Name;
                        recInternal.EMail = orgExtraEmail.Email;
                        recInternal.IsExtraEmail = true;
                        return recInternal;
                    }
                }
            }
            return GetDefaultSender();
        }

        /// <summary>
        /// Gets the default sender, either the current user or the user's organization.
        /// </summary>
        /// <returns>The default sender.</returns>
        private EsdhParty GetDefaultSender()
        {
            // Only DefaultSenderEnum.CurrentUser yields the user as a party; any other value
            // yields the user's organization. OrganizationId.Value throws if the user has no
            // organization.
            var defaultSender = GetDefaultSenderToBeUsed();
            return defaultSender == DefaultSenderEnum.CurrentUser
                ? EsdhPartyHandler.GetUserAsEsdhParty(CurrentUserInfo.OrganizationId.Value, CurrentUserInformation.CurrentUserId, CurrentUserInfo, false, false)
                : EsdhPartyHandler.GetOrganizationAsEsdhParty(CurrentUserInfo.OrganizationId.Value, CurrentUserInfo, true);
        }

        /// <summary>
        /// Gets the default sender type from the app settings if they overwrite the user's setting, otherwise from the user's settings.
        /// </summary>
        /// <returns>The default sender type.</returns>
        private DefaultSenderEnum GetDefaultSenderToBeUsed()
        {
            // When the app setting forces the default sender, its value overrides the user's own
            // choice. The bool cast throws if the setting holds no value.
            if ((bool)DossierAppSettings.OverwriteUserDefaultSender)
                return (DefaultSenderEnum)DossierAppSettings.DefaultSender;

            // Default-constructed args are passed, and the DefaultSender of the returned settings
            // is used.
            return F2UserSettingsService.GetSettingsForUser(new GetF2UserSettingsArgs()).DefaultSender;
        }

        /// <summary>
        /// Creates a new dossier and returns the node id.
        /// </summary>
        /// <param name="dossierName">Name of the new dossier.</param>
        /// <param name="caseNodeId">Node ID of the case to create the new dossier in.</param>
        /// <param name="isIncommingMail">Is the new dossier created from an incomming mail?</param>
        /// <param name="useUserAsCreator">Should the user be used as the creator of the dossier instead of the default organization</param>
        /// <param name="isPrivate">Is the new dossier private.</param>
        /// <param name="accessTypeArg">Access type of new dossier.</param>
        /// <param name="createSpecialDocument">Should the dossier document be added to the dossier.</param>
        /// <param name="dossiersToAttach">Dossiers that should be attached to the new dossier.</param>
        /// <param name="attachType">AttachType for dossierToAttach.</param>
        /// <param name="language">The language for special documents.</param>
        /// <param name="skipCreateLocation">if true, set no source / destination location on the dossier</param>
        /// <param name="ignoreCaseHelp">Ignores the case help setting for this dossier.</param>
        /// <returns>Node ID of newly created dossier.</returns>
        public long CreateNewEmptyDossier(
            string dossierName,
            long? caseNodeId = null,
            bool isIncommingMail = false,
            bool isFromScanner = false,
            bool useUserAsCreator = false,
            bool isPrivate = false,
            F2Dossier.AccessTypes? accessTypeArg = null,
            bool createSpecialDocument = true,
            List<long> dossiersToAttach = null,
            AttachType attachType = AttachType.Dossier,
            string receiverEmails = null,
            string ccEmails = null,
            string bccEmails = null,
            string mailBody = null,
            bool mailBodyIsHtml = false,
            string language = null,
            bool ignoreCaseHelp = false,
            bool skipCreateLocation = false,
            bool insertDefaultSignature = false,
            long? approvalTemplateId = null,
            bool newEmptyApproval = false,
            DateTime? approvalProcessDeadline = null,
            bool respectApprovalDeadline = false,
            DossierOperations.DeliveryTypes deliveryType = DossierOperations.DeliveryTypes.None,
            bool copyFormatOptionsToAttachedDossiersDocuments = false,
            EsdhPartyHandler.UpdateDossierNodeAccesAction updateDossierNodeAccesAction = EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccess,
            bool doCreateMessageIds = true
            )
        {
            // Null or empty input gives null rather than an empty sequence. The core overload
            // treats null as "no parties of this kind".
            IEnumerable<EsdhParty> EsdhPartiesParser(string emailAddresses)
            {
                if (!string.IsNullOrEmpty(emailAddresses)) return this.GetPartiesFromEmailAddresses(emailAddresses, isIncommingMail);
                return null;
            }
            IEnumerable<EsdhParty> receiversParsed = EsdhPartiesParser(receiverEmails);
            IEnumerable<EsdhParty> ccReceiversParsed = EsdhPartiesParser(ccEmails);
            IEnumerable<EsdhParty> bccReceiversParsed = EsdhPartiesParser(bccEmails);
            // The as casts pass each parsed sequence on only when it is a List instance; a null
            // result stays null and counts as no receivers of that kind.
            return this.CreateNewEmptyDossier(
                    dossierName,
                    receiversParsed as List<EsdhParty>,
                    ccReceiversParsed as List<EsdhParty>,
                    bccReceiversParsed as List<EsdhParty>,
                    caseNodeId,
                    isIncommingMail,
                    isFromScanner,
                    useUserAsCreator,
                    isPrivate,
                    accessTypeArg,
                    createSpecialDocument,
                    dossiersToAttach,
                    attachType,
                    mailBody,
                    mailBodyIsHtml,
                    language,
                    ignoreCaseHelp,
                    skipCreateLocation,
                    insertDefaultSignature,
                    approvalTemplateId,
                    newEmptyApproval,
                    approvalProcessDeadline,
                    respectApprovalDeadline,
                    deliveryType,
                    copyFormatOptionsToAttachedDossiersDocuments,
                    updateDossierNodeAccesAction,
                    doCreateMessageIds
                    );
        }

        /// <summary>
        /// Creates a new dossier.
        /// </summary>
        /// <param name="receivers">The receivers of the dossier</param>
        /// <param name="ccReceivers">The cc receivers of the dossier</param>
        /// <param name="bccReceivers">The bcc receivers of the dossier</param>
        /// <param name="dossierName">Name of the new dossier.</param>
        /// <param name="caseNodeId">Node ID of the case to create the new dossier in.</param>
        /// <param name="isIncommingMail">Is the new dossier created from an incomming mail?</param>
        /// <param name="useUserAsCreator"> Should the user be used as the creator of the dossier instead of the default organization </param>
        /// <param name="isPrivate">Is the new dossier private.</param>
        /// <param name="accessTypeArg">Access type of new dossier.</param>
        /// <param name="createSpecialDocument">Should the dossier document be added to the dossier.</param>
        /// <param name="dossiersToAttach">Dossiers that should be attached to the new dossier.</param>
        /// <param name="attachType">AttachType for dossierToAttach.</param>
        /// <param name="language">The language for special documents.</param>
        /// <param name="skipCreateLocation">if true, set no source / destination location on the dossier</param>
        /// <param name="ignoreCaseHelp">Ignores the case help setting for this dossier.</param>
        /// <returns>Node ID of newly created dossier.</returns>
        public long CreateNewEmptyDossier(
            string dossierName,
            List<EsdhParty> receivers,
            List<EsdhParty> ccReceivers,
            List<EsdhParty> bccReceivers,
            long? caseNodeId = null,
            bool isIncommingMail = false,
            bool isFromScanner = false,
            bool useUserAsCreator = false,
            bool isPrivate = false,
            F2Dossier.AccessTypes? accessTypeArg = null,
            bool createSpecialDocument = true,
            List<long> dossiersToAttach = null,
            AttachType attachType = AttachType.Dossier,
            string mailBody = null,
            bool mailBodyIsHtml = false,
            string language = null,
            bool ignoreCaseHelp = false,
            bool skipCreateLocation = false,
            bool insertDefaultSignature = false,
            long? approvalTemplateId = null,
            bool newEmptyApproval = false,
            DateTime? approvalProcessDeadline = null,
            bool respectApprovalDeadline = false,
            DossierOperations.DeliveryTypes deliveryType = DossierOperations.DeliveryTypes.None,
            bool copyFormatOptionsToAttachedDossiersDocuments = false,
            EsdhPartyHandler.UpdateDossierNodeAccesAction updateDossierNodeAccesAction = EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccess,
            bool doCreateMessageIds = true
            )
        {
            // Whitespace-only titles are rejected before anything is saved, so a failed validation
            // leaves no partial dossier.
            if (string.IsNullOrWhiteSpace(dossierName))
                throw new ValidationException(_("Cannot save dossier without a title"));

            // With DontAlwaysAssignCreatorAsResponsible false, the creator is always made
            // responsible. With it true, the creator is made responsible only when the caller
            // explicitly asks for AccessTypes.All. The bool cast throws if the setting has no
            // value.
            bool assignCreatorAsResponsible = !(bool)DossierAppSettings.DontAlwaysAssignCreatorAsResponsible || accessTypeArg == F2Dossier.AccessTypes.All;
            // An explicit access type wins; otherwise the default is derived from the responsible
            // flag computed above.
            F2Dossier.AccessTypes accessType = accessTypeArg ?? F2Dossier.GetDossierDefaultAccessType(assignCreatorAsResponsible);

            // The organization folder of the current authority scopes the document number sequence
            // allocated below. AuthorityId.Value throws if the authority is unset.
            var organizationFolderId = EsdhOrganization.GetOrganizationFolderNodeId(CurrentUserInfo.AuthorityId.Value);

            F2Dossier newDossier = new F2Dossier();
            // The limitation type starts as the highest-priority item of the M4Limitation dynamic
            // enum.
            newDossier.M4LimitationType = DynamicEnumHandler.GetMaxPriorityEnumTypeItemId("M4Limitation");

            var licenseService = new LicenseService();
            // Document access type is set only when that feature is licensed; otherwise it keeps
            // the F2Dossier default.
            if (licenseService.LicenseInformation.DocumentAccessLicensed) newDossier.DocumentAccessType = DynamicEnumHandler.GetMinPriorityEnumTypeItemId("F2DocumentAccess");

            // The parent is chosen in order: an explicit case node, then the user's personal
            // folder for private dossiers, then the user's draft folder.
            if (caseNodeId.HasValue)
                newDossier.parentId = caseNodeId.Value;
            else if (isPrivate)
                newDossier.parentId = CurrentUserInfo.PersonalFolderNodeId;
            else
                newDossier.parentId = UserHandler.GetDraftFolderForUser();

            // Titles longer than 255 characters are cut before saving. For example, a
            // 300-character title is stored truncated, and the warning logs the full original.
            newDossier.Title = dossierName.Truncate(255);
            if (dossierName.Length > 255) logger.WarnFormat("The dossiers title was truncated because it has more than 255 characters. The original title was '{0}'", dossierName);
            //Set the name property so the folder gets saved with the right name when stashing
            newDossier.Name = newDossier.Title;
            newDossier.DossierType = DossierTypes.DraftDossier;
            // The number comes from a database sequence per organization folder, so it is
            // allocated before the dossier is created.
            newDossier.DocumentNumber = GetNextDocumentNumber(organizationFolderId);
            newDossier.VersionNumber = 1;
            newDossier.ActiveVersion = true;
            newDossier.Archived = false;
            // Whether case help is enabled depends on the private flag and the caller's request to
            // ignore case help.
            newDossier.CaseHelp = new ClientCaseHelpHandler().CaseHelpEnabledForNewDossier(isPrivate, ignoreCaseHelp);
            newDossier.Status = DossierStatusTypes.InProgress;
            newDossier.AccessType = accessType;
            // Incoming mail makes the dossier inbound; every other creation path makes it
            // outbound.
            newDossier.DocumentType = isIncommingMail
                ? F2Dossier.DocumentTypes.Inbound
                : F2Dossier.DocumentTypes.Outbound;
            newDossier.IsImportedFromMail = isIncommingMail;
            newDossier.IsImportedFromScanner = isFromScanner;
            // Create returns the persisted dossier, and it replaces the local instance because
            // every later step relies on its NodeId.
            newDossier = this.Create(newDossier, doCreateMessageIds: doCreateMessageIds);
            SignatureDTO defaultSignature = null;
            // A missing new-dossier signature is not an error. NonCriticalServerException is
            // logged at info level, and the dossier is created without a signature.
            if ((insertDefaultSignature))
            {
                try
                {
                    defaultSignature = SignatureService.GetSignature(new GetSignatureArgument(SignatureTypes.NewDossier));
                }
                catch (NonCriticalServerException)
                {
                    logger.InfoFormat("Signature not found for new dossier");
                }
            }

            // The fetched signature is used only inside the special document. When
            // createSpecialDocument is false, the signature is fetched but never inserted.
            if (createSpecialDocument)
                this.CreateSpecialDocument(newDossier.NodeId, language, defaultSignature);

            // A null or empty list skips attaching entirely.
            if (dossiersToAttach != null && dossiersToAttach.Any())
                this.AttachDossiers(attachType, dossiersToAttach, newDossier, copyFormatOptionsToAttachedDossiersDocuments);

            EsdhParty creator;
            // Incoming mail is attributed to the organization unless the caller asks for the user.
            // Every other case uses the current user as creator.
            if (isIncommingMail && !useUserAsCreator)
            {
                // The int cast on OrganizationId throws if the user has no organization.
                creator = EsdhPartyHandler.GetOrganizationAsEsdhParty((int)CurrentUserInfo.OrganizationId, CurrentUserInfo, true);
            }
            else
            {
                creator = EsdhPartyHandler.GetUserAsEsdhParty(CurrentUserInfo.OrganizationId, CurrentUserInformation.CurrentUserId, CurrentUserInfo, false, false);
            }

            // Each party update in this method passes the HandledByMe action. Node access is then
            // recomputed once at the end, and only if the caller asked for it.
            EsdhPartyHandler.SetCreator(newDossier, creator, EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe, this.CurrentUserInfo, skipCreateLocation);

            // A null list and an empty list are treated the same.
            bool hasNoReceivers = receivers == null || receivers.Count == 0;
            bool hasNoCcReceivers = ccReceivers == null || ccReceivers.Count == 0;
            bool hasNoBccReceivers = bccReceivers == null || bccReceivers.Count == 0;

            // True when any of the to, cc or bcc lists has at least one party. For example, a
            // cc-only dossier still counts as having receivers.
            bool hasReceivers = !hasNoReceivers || !hasNoCcReceivers || !hasNoBccReceivers;

            // The sender is set here only when parties exist. The no-receiver case is handled
            // further down, so SetSender runs at most once in this method.
            if (hasReceivers)
            {
                EsdhParty sender = GetDefaultSender();
                EsdhPartyHandler.SetSender(newDossier, sender, EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe, CurrentUserInfo, out var _, skipCreateLocation);
            }

            // Collects every to, cc and bcc party so the combined list can be stored on the
            // dossier once.
            List<EsdhParty> allParties = new List<EsdhParty>();

            // NgDP delivery saves default NgDP data with the default sender and the to-receivers,
            // which may be null.
            if(deliveryType ==  DeliveryTypes.NgDP)
            {
                var sender = GetDefaultSender();
                NgDPDossierDataService.SaveDefault(sender, newDossier.NodeId, receivers);
            }
            if (!hasNoReceivers)
            {
                // Writes the to-parties to the party store; the next line copies their names onto
                // the in-memory dossier for the later Update.
                EsdhPartyHandler.SetReceivers(newDossier, receivers, EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe, CurrentUserInfo);
                newDossier.SetReceiverNames(receivers);
                allParties.AddRange(receivers);
            }

            if (!hasNoCcReceivers)
            {
                // The cc handling mirrors the to-receivers: the party store is written first, then
                // the names on the dossier object.
                EsdhPartyHandler.SetCCList(newDossier, ccReceivers, EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe, CurrentUserInfo);
                newDossier.SetCCReceiverNames(ccReceivers);
                allParties.AddRange(ccReceivers);
            }

            if (!hasNoBccReceivers)
            {
                // The bcc handling follows the same pattern as to and cc.
                EsdhPartyHandler.SetBccList(newDossier, bccReceivers, EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe, CurrentUserInfo);
                newDossier.SetBCCReceiverNames(bccReceivers);
                allParties.AddRange(bccReceivers);
            }

            // The combined list is stored only when at least one party was added.
            if (allParties.Count > 0)
                newDossier.SetAllReceivers(allParties);

            // Persists the receiver name fields set on the in-memory dossier. When there are no
            // parties, there are no such changes, so the update is skipped.
            if (hasReceivers)
                dossierHandler.Update(newDossier);

            // A mail body replaces the dossier document's content with a new version. If no
            // dossier document exists, for example because createSpecialDocument was false, the
            // body is dropped.
            if (!string.IsNullOrEmpty(mailBody))
            {              
                var dossierDoc = DocHandler.GetChildDocumentByF2DocumentType(newDossier.NodeId, F2DocumentType.DossierDocument, CurrentUserInfo);

                if (dossierDoc != null)
                {
                    // The version number is bumped in memory, and the extension is forced to .html
                    // to match the new HTML content.
                    dossierDoc.Version += 1;
                    dossierDoc.FileExtension = ".html";

                    //Fix HTML if the content sent is not formated as HTML
                    string FixedMailBody = mailBodyIsHtml ? mailBody : Htmlize(mailBody);
                    
                    // The charset declaration is set to UTF-8 to match the bytes written below.
                    FixedMailBody = HtmlEncodingUtility.SetEncodingInHtml(FixedMailBody, Encoding.UTF8);

                    var bytesUTF8withBOM = EncodingUtility.GetBytesForUTF8WithBOM(FixedMailBody);

                    // The MD5 is computed over the exact bytes stored, including the BOM.
                    string md5 = Document.ContentMd5(bytesUTF8withBOM);

                    // Stores the new content as another version of the existing dossier document.
                    DocHandler.CreateDocumentVersion(dossierDoc, bytesUTF8withBOM, md5, CurrentUserInfo, false, false, false);
                }
            }

            // Set default sender if there are no receivers
            if (!hasReceivers && !isIncommingMail && !isFromScanner && !useUserAsCreator)
            {
                // Reached only when there are no parties, the dossier is neither incoming nor
                // scanned, and the caller did not ask for the user as creator.
                var sender = GetDefaultSender();
                EsdhPartyHandler.SetSender(newDossier, sender, EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe, CurrentUserInfo, out var _, skipCreateLocation);
            }
            // The responsible party is the same party set as creator above, either the
            // organization or the user.
            if (assignCreatorAsResponsible)
                EsdhPartyHandler.SetResponsible(newDossier, creator, EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe, CurrentUserInfo, false);

            // Mail options with the user's SecureSend setting are saved only for non-incoming
            // dossiers.
            if (!isIncommingMail)
            {

                F2UserSettings userSettings = F2UserSettingsHandler.GetSettingsForUser();
                new DossierMailOptionsHandler().Save(newDossier.NodeId, userSettings.SecureSend);
            }

            // A template id takes precedence over newEmptyApproval; with neither set, no approval
            // process is created.
            if (approvalTemplateId.HasValue)
            {
                ApprovalProcessService.CreateApprovalProcess(new CreateApprovalProcessArgs { ApprovalProcessTemplate_Id = approvalTemplateId, DossierNodeId = newDossier.NodeId, Language = language, Deadline = approvalProcessDeadline, RespectApprovalDeadline = respectApprovalDeadline }, recreateFromMessage: false);
            }
            else if(newEmptyApproval)
            {
                ApprovalProcessService.CreateApprovalProcess(new CreateApprovalProcessArgs { DossierNodeId = newDossier.NodeId, Language = language, Deadline = approvalProcessDeadline, RespectApprovalDeadline = respectApprovalDeadline }, recreateFromMessage: false);
            }

            var userSettingsArgs = new GetF2UserSettingsArgs();
            // These settings supply the cleanup defaults when delivery options are created below.
            F2UserSettings settings = F2UserSettingsService.GetSettingsForUser(userSettingsArgs);

            // HasReceivers reflects only the to-list, not the cc or bcc lists.
            var deliveryoptionsArgs = new GetDeliveryOptionsArgs
            {
                DossierNodeId = newDossier.NodeId,
                HasReceivers = !hasNoReceivers
            };
            DeliveryOptionsDTO deliveryoptions = DeliveryOptionsService.GetDeliveryOptions(deliveryoptionsArgs);

            // Missing options are created with the requested delivery type and the user's cleanup
            // flags. Existing options are updated only when the type differs, and an equal type
            // leaves them unchanged.
            if (deliveryoptions == null)
                DeliveryOptionsService.UpdateDeliveryType(new DeliveryOptionsDTO(newDossier.NodeId, settings.CleanupWhenSending, settings.ConfirmCleanupWhenSending, deliveryType));
            else if (deliveryoptions.DeliveryType != deliveryType)
            {
                deliveryoptions.DeliveryType = deliveryType;
                DeliveryOptionsService.UpdateDeliveryType(deliveryoptions);
            }
            // An organizational-unit creator is itself the responsible unit. Otherwise the unit is
            // looked up on the dossier, and it may be null.
            var responsibleUnitNodeId = creator.IsOrganizationalUnit ? creator.DocId : EsdhPartyHandler.GetResponsibleUnitWithId(newDossier.NodeId)?.DocId;

            // The access type representation is written with the HandledByMe action, like the
            // party updates above.
            EsdhPartyHandler.UpdateDossierAccessTypeRepresentation(newDossier, newDossier.AccessType, responsibleUnitNodeId, EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe, CurrentUserInfo);
            // Node access is recomputed once, after all parties and options are in place, unless
            // the caller chose to handle it.
            if (updateDossierNodeAccesAction == EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccess)
                AccessHandler.UpdateDossierNodeAccess(newDossier.NodeId);

            return newDossier.NodeId;
        }

        /// <summary>
        /// Gets the next document number from the database function
        /// </summary>
        /// <param name="organizationFolderNodeId">The reference folder for the organization entity</param>
        /// <returns>The next document number</returns>
        private long GetNextDocumentNumber(long organizationFolderNodeId)
        {
            // Allocates the next value of the DocumentNumber sequence scoped to the given
            // organization folder.
            return DbSequenceHandler.AllocateSequenceNumber(organizationFolderNodeId, "DocumentNumber");
        }

        /// <summary>
        /// Attaches dossiers to a dossier
        /// </summary>
        /// <param name="attachType"> Attachment type, reference or a copy.</param>
        /// <param name="dossiersToAttach"> Dossiers to be attached to the dossier</param>
        /// <param name="newDossier"> The dossier that the other dossiers should be attached to.</param>
        private void AttachDossiers(AttachType attachType, List<long> dossiersToAttach, F2Dossier newDossier, bool copyFormatOptionsToAttachedDossiersDocuments)
        {
            // CopyAttachments copies each source dossier's documents, including its special
            // document. For three source ids there are three calls, each with copyMultibleDossiers
            // true; for a single id the flag is false.
            if (attachType == AttachType.CopyAttachments)
            {
                foreach (var dossierToCopy in dossiersToAttach)
                {
                    CopyDossierDocuments(dossierToCopy, newDossier.NodeId, copySpecialDocument: true, copyAttachedDocuments: true, excludeExternalRequisitionXml: false, copyMultibleDossiers: dossiersToAttach.Count > 1, copyFormatOptionsToAttachedDossiersDocuments);
                }
            }
            else
            {
                // AttachedDossierHandler.Create fills this mapping from source document id to new
                // document id; the format-option copy below depends on it.
                Dictionary<long, long> documentIdMapping = new Dictionary<long, long>();
                // The PDF flag is true only for AttachType.PDF, and attached content is inserted
                // at the bottom of the dossier.
                new AttachedDossierHandler().Create(dossiersToAttach, newDossier.NodeId, attachType == AttachType.PDF, NodeHandler.DocumentInsertPosition.Bottom, copyFormatOptionsToAttachedDossiersDocuments, documentIdMapping);

                // Format options are copied here only for the non-copy attach types. The copy path
                // passes the flag into CopyDossierDocuments instead.
                if (copyFormatOptionsToAttachedDossiersDocuments) UpdateFormatOptionsOnDocuments(dossiersToAttach, documentIdMapping, newDossier.NodeId);
            }
        }

        private void UpdateFormatOptionsOnDocuments(List<long> dossiersToAttach, Dictionary<long, long> documentIdMapping, long toDossierNodeId)
        {
            var documentFormatOptionsHandler = new DocumentFormatOptionsHandler();
            var dossierMailOptionsHandler = new DossierMailOptionsHandler();
            // The user's SecureSend setting is read once and reused whenever missing mail options
            // must be created on the target.
            var userHasSecureSendSetting = F2UserSettingsHandler.GetSettingsForUser().SecureSend;

            foreach (var fromDossierNodeId in dossiersToAttach)
            {
                CopyFormatOptionsFromDossier(dossierMailOptionsHandler, documentFormatOptionsHandler, documentIdMapping, toDossierNodeId, fromDossierNodeId, userHasSecureSendSetting);
            }
        }

        private void CopyFormatOptionsFromDossier(DossierMailOptionsHandler dossierMailOptionsHandler, DocumentFormatOptionsHandler documentFormatOptionsHandler, Dictionary<long, long> documentIdMapping, long toDossierNodeId, long fromDossierNodeId, bool userSecureSendSetting)
        {
            // A source dossier without mail options has no document format options to copy, so it
            // is skipped.
            var fromDossierOptions = dossierMailOptionsHandler.GetMailOptionsForDossier(fromDossierNodeId);
            if (fromDossierOptions == null) return;
            var formatOptionsOnDocuments = documentFormatOptionsHandler.GetFormatOptionsForMailOptions(fromDossierOptions.Id);

            foreach (var formatOption in formatOptionsOnDocuments)
            {
                // Format options for documents with no entry in the mapping are skipped, since
                // they have no counterpart in the target dossier.
                if (!documentIdMapping.TryGetValue(formatOption.Documents_DocumentId, out long documentId)) { continue; }

                // Each new or updated option is saved immediately, one document at a time.
                var formatOptionToSave = this.GetNewFormatOptions(dossierMailOptionsHandler, documentFormatOptionsHandler, formatOption, toDossierNodeId, documentIdMapping, userSecureSendSetting, documentId);
                documentFormatOptionsHandler.Save(formatOptionToSave);
            }
        }

        private DocumentFormatOptions GetNewFormatOptions(DossierMailOptionsHandler dossierMailOptionsHandler, DocumentFormatOptionsHandler documentFormatOptionHandler, DocumentFormatOptions formatOption, long toDossierNodeId, Dictionary<long, long> documentIdMapping, bool usersSecureSendSetting, long documentId)
        {
            // Looks up any options already on the copied document using the mapped id; that id
            // equals the documentId argument.
            var newFormatOption = documentFormatOptionHandler.GetFormatOptionsForDocument(documentIdMapping[formatOption.Documents_DocumentId]);

            if (newFormatOption != null)
            {
                // Existing options on the copied document only take the source document's
                // attachment format.
                newFormatOption.UpdateFormatOption(formatOption.DocumentAttachmentFormat);
            }
            else
            {
                // Without existing options, the target dossier needs mail options to link to. They
                // are created with the user's SecureSend value when absent, then loaded back by
                // their new id.
                var dossierMailOptions = dossierMailOptionsHandler.GetMailOptionsForDossier(toDossierNodeId);

                if (dossierMailOptions == null)
                {
                    long id = dossierMailOptionsHandler.Save(toDossierNodeId, usersSecureSendSetting);
                    dossierMailOptions = dossierMailOptionsHandler.Get(id);
                }

                // The user's default attachment format is read by staff id and stored with the
                // copied format on the new options.
                var userDefaultSetting = F2UserSettingsHandler.GetSettingsForUser(CurrentUserInfo.StaffId).DossierDefaultAttachementFormat;
                newFormatOption = new DocumentFormatOptions(dossierMailOptions.Id, documentId, formatOption.DocumentAttachmentFormat, userDefaultSetting);
            }

            return newFormatOption;
        }

        /// <summary>
        /// Creates a sepcial document for a dossier.
        /// </summary>
        /// <param name="dossierNodeId"> The dossier to attach the special document to.</param>
        private void CreateSpecialDocument(long dossierNodeId, string language = null, SignatureDTO defaultSignature = null)
        {
            // The dossier document template is fixed up into full HTML with the editor style
            // template and UTF-8 encoding before the signature placeholder is resolved.
            string template = new F2HtmlTemplateHandler(this).GetDossierDocumentContent();
            string styleTemplate = F2HtmlTemplateHandler.GetEditorStyleTemplate();

            template = HtmlUtil.FixHtmlAndAddHtmlPrefix(template, true, string.Empty, styleTemplate, Encoding.UTF8);
            
            // With a signature, it is first linked to the dossier, and the placeholder is replaced
            // with the contents of the signature's body tag. Without one, the placeholder is
            // removed so no marker stays in the document.
            if (defaultSignature != null)
            {

                var argument = new AddSignatureToDossierArgument { DossierId = dossierNodeId, Id = defaultSignature.Id.Value };
                SignatureDTO signature = SignatureService.AddSignatureToDossier(argument);

                template = template.Replace("<!--signature-->", HtmlTagCleaner.ExtractTagContent("body", signature.Content));
            }
            else
            {
                template = template.Replace("<!--signature-->","");
            }

            // Size is the byte length including the BOM, and the MD5 is computed over the same
            // bytes.
            var bytesUTF8withBOM = EncodingUtility.GetBytesForUTF8WithBOM(template);

            Document document = new Document(CurrentUserInfo.Login, CurrentUserInfo.StaffId);
            var md5 = Document.ContentMd5(bytesUTF8withBOM);
            document.Size = bytesUTF8withBOM.Length;
            // The document name is localized, and F2DocumentType.DossierDocument is what the
            // mail-body step uses to find this document again.
            document.Name = _("DossierDocument");
            document.FileExtension = ".html";
            document.F2DocumentType = F2DocumentType.DossierDocument;
            document.Language = language;
            DocHandler.CreateDocument(document, bytesUTF8withBOM, md5, dossierNodeId, CurrentUserInfo, false, 0);
        }

        private string GetEmptyApprovalProcessDocumentTemplateString()
        {
            // Returns the template content for an empty approval process document as provided by
            // F2HtmlTemplateHandler.
            return F2HtmlTemplateHandler.GetEmptyApprovalProcessDocumentContent();
        }
    }
}
