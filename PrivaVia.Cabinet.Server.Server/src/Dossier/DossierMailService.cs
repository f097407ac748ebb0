/*
 * Serves the send-mail dossier type. It manages per-dossier mail options and per-document
 * attachment format options, and most writes first check that the user may edit the dossier's
 * documents. UpdateAndSend runs the send in order: receiver registrations for internal
 * organizations, PDF generation queueing, inbox events, external e-mail or outbox removal, dossier
 * locations, then read access for sender and receivers. The current user is resolved from the
 * container on each access rather than stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.Documents;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.F2.Services;
using PrivaVia.Cabinet.Server.Server.Requisition;
using PrivaVia.Castle;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Product.F2.Common.Dossiers;
using PrivaVia.Product.F2.Common.ExternalMessage;
using PrivaVia.Product.F2.Common.F2UserSettings;
using PrivaVia.Product.F2.Common.MailQueue;
using PrivaVia.Utility;
using log4net;
using PrivaVia.Cabinet.Server.Server.Dossier.DossierSend;
using PrivaVia.Database;
using PrivaVia.Rebus;

namespace PrivaVia.Cabinet.Server.Server.Dossier
{
    public class DossierMailService : ISendDossierService
    {
        protected static LocalizeFormatDelegate _;

        protected F2DossierHandler DossierHandler;
        private DossierMailOptionsHandler DossierMailOptionsHandler;
        private DocumentFormatOptionsHandler DocumentFormatOptionsHandler;
        protected DocumentService DocumentService;
        protected IF2UserSettingsHandler f2UserSettingsHandler;

        static DossierMailService()
        {
            // Runs once per type. It binds the shared localizer, so _("text") returns the
            // localized message used in exceptions below.
            _ = FileLocalizer.Default.Localize;
        }

        /// <summary>
        /// Resolved from the container on every access, so each use reads the current context.
        /// </summary>
        public ICurrentUserService CurrentUserService => ObjectContainer.PrivaViaInstance.Resolve<PrivaVia.Product.F2.Common.CurrentUser.ICurrentUserService>();

        protected ICurrentUserInformation CurrentUserInformation
        {
            get { return CurrentUserService.Context; }
        }

        protected EsdhUserInfo CurrentUserInfo
        {
            get { return CurrentUserInformation.CurrentUserInfo; }
        }

        public DossierTypes DossierType
        {
            get
            {
                // Fixed value: this service always reports the SendMail type.
                return DossierTypes.SendMail;
            }
        }

        public DossierMailService()
        {
            DossierHandler = new F2DossierHandler();
            DossierMailOptionsHandler = new DossierMailOptionsHandler();
            DocumentFormatOptionsHandler = new DocumentFormatOptionsHandler();
            DocumentService = new DocumentService();
            // Uses ObjectContainer.Instance here, while the current user service comes from
            // ObjectContainer.PrivaViaInstance.
            f2UserSettingsHandler = ObjectContainer.Instance.Resolve<IF2UserSettingsHandler>();
        }

        /// <summary>
        /// Read-only counterpart of GetOrCreateMailOptions. It returns null when the dossier has no
        /// options, and FormatOptions stays unset when the format handler returns null.
        /// </summary>
        public DossierMailOptionsDTO GetMailOptions(GetDossierMailOptionsArgs args)
        {
            var options = DossierMailOptionsHandler.GetMailOptionsForDossier(args.Dossier_NodeId);
            if (options != null)
            {
                var formatOptions = DocumentFormatOptionsHandler.GetFormatOptionsForMailOptions(options.Id);
                var dossierMailOptions = new DossierMailOptionsDTO(options.Id, options.Dossier_NodeId, options.SecureSend);
                if (formatOptions != null)
                    dossierMailOptions.FormatOptions = formatOptions.Select(fo =>
                        new DocumentFormatOptionsDTO(fo.DossierMailOptions_Id, fo.Documents_DocumentId, fo.DocumentAttachmentFormat)).ToArray();
                return dossierMailOptions;
            }
            return null;
        }

        public DocumentFormatOptions GetFormatOption(long formatOptionId)
        {
            return DocumentFormatOptionsHandler.Get(formatOptionId);
        }

        public DocumentFormatOptions GetFormatOptionsForDocument(long documentId)
        {
            return DocumentFormatOptionsHandler.GetFormatOptionsForDocument(documentId);
        }

        /// <summary>
        /// Performs no checks here. Being virtual, a subclass may override it.
        /// </summary>
        public virtual void ValidateForSend(ValidateForSendArgs args)
        {

        }

        public SendDossierResult UpdateAndSend(SendWithCheckArgs args, F2Dossier dossier, SenderAndReceivers senderAndReceivers)
        {
            // Get the desired sender
            var desiredSender = senderAndReceivers.Sender;

            var inboundEmail = EsdhPartyHandler.HasInternalReceiver(senderAndReceivers.AllReceivers, CurrentUserInfo); // Determines if this is an incoming (registered even without an ESDH receiver)
            if (inboundEmail) // Set mail notification as received, if dossier is received from extern
            {
                // Set in local time on the dossier object passed in.
                dossier.MailReceivedDate = DateTime.Now;
            }

            var organizationsForRegistration = new List<EsdhParty>();

            // Only the exact string "false" disables unit case working. A missing key (null) or
            // "False" with a capital F leaves it enabled, because the string comparison is
            // case-sensitive.
            var unitsCaseWorkingEnabled = System.Configuration.ConfigurationManager.AppSettings["UnitsCaseWorkingEnabled"] != "false"; // toggle unit working



            if (dossier.CreateReceiverRegistrations &
                unitsCaseWorkingEnabled)
            {
                // Collects distinct organization DocIds so each organization is registered once,
                // however many receivers point at it.
                var organizationDocIds = new List<int>();

                foreach (EsdhParty receiver in senderAndReceivers.AllReceivers)
                {
                    // Direct organization receivers qualify only when internal to the current
                    // user's authority and not a distribution list. AuthorityId must have a value,
                    // or .Value throws.
                    if (receiver.IsOrganization && receiver.DocId != null // The receiver is an internal organization
                        && receiver.IsInternalToAuthority(CurrentUserInfo.AuthorityId.Value)
                        && !organizationDocIds.Contains(receiver.DocId.Value)
                        && !receiver.IsDistributionList) // AND NOT Distribution list
                    {
                        organizationDocIds.Add(receiver.DocId.Value);
                    }
                    else if (receiver.MembershipId != null) // The receiver is Membership, use groupindex to register case
                    {
                        // A membership counts unless it always uses a mailbox that has a non-empty
                        // address. For example, two memberships under organization 42 add 42 once.
                        if (receiver.AlwaysUseMailBox == false ||
                            receiver.AlwaysUseMailBox && (receiver.EMail == null || receiver.EMail != null && receiver.EMail.Length == 0))
                        { 
                            var parentPartyDocId = EsdhPartyHandler.GetOrganizationIdByMembershipId(receiver.MembershipId.Value);
                            if (parentPartyDocId.HasValue &&
                                !organizationDocIds.Contains(parentPartyDocId.Value)) // Only register the doc once to group, if more memberships are involved
                                organizationDocIds.Add(parentPartyDocId.Value);
                        }
                    }
                }

                // Each collected organization is loaded as a party and initialised with the
                // dossier deadline. It also gets an inbox date and a ReceiverRegistration event
                // before joining the registration list.
                foreach (var id in organizationDocIds)
                {
                    var party = EsdhPartyHandler.GetOrganizationAsEsdhParty(id, CurrentUserInfo);
                    party.InitAsReceiverRegistration(dossier.DeadLine);
                    party.AddedToInboxDate = DateTime.Now;

                    var eventHandler = new F2DossierEventHandler();
                    eventHandler.Create(dossier.NodeId, F2DossierEvent.F2DossierEventTypes.ReceiverRegistration, (int)party.DocId);
                    organizationsForRegistration.Add(party);
                }
            }

            // Called even when the list is empty, as happens when the toggle or the dossier's
            // CreateReceiverRegistrations flag is off.
            EsdhPartyHandler.SetReceiverRegistrations(dossier, organizationsForRegistration, EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe, CurrentUserInfo);

            // Queued before any external e-mail is sent.
            DocumentService.QueueDossierDocumentForPDFGeneration(dossier.NodeId, 0, true);

            // Internal receivers with a DocId get an AddedToInbox event under the same mailbox
            // rule. An organization already registered above also gets this inbox event.
            foreach (EsdhParty receiver in senderAndReceivers.AllReceivers)
            {
                // Applies the same mailbox rule as the membership branch, but to any internal
                // receiver with a DocId, whether organization, membership or other.
                if (receiver.IsInternalToAuthority(CurrentUserInfo.AuthorityId.Value) && receiver.DocId.HasValue)
                    if (receiver.AlwaysUseMailBox == false ||
                            receiver.AlwaysUseMailBox && (receiver.EMail == null || receiver.EMail != null && receiver.EMail.Length == 0))
                    { 
                        var eventHandler = new F2DossierEventHandler();
                        eventHandler.Create(dossier.NodeId, F2DossierEvent.F2DossierEventTypes.AddedToInbox, (int)receiver.DocId);
                    }
            }

            // Wrapped in a list because GiveReadAccessToParties takes a list of parties.
            var sender = new List<EsdhParty>();
            sender.Add(desiredSender);

            // Mark external requisition as sent
            if (dossier.ExternalMessageType == ExternalMessageTypes.Requisition)
                new RequisitionService().SendExternalRequisition(dossier);
            // Send dossier to external receivers with e-mail
            if (dossier.DossierType != DossierTypes.Task)
            {
                // External e-mail goes out when there is an external receiver or the dossier is
                // private. Tasks skip both this and location creation.
                if (senderAndReceivers.HasExternalReceiver || dossier.IsPrivate)
                {
                    // A false result means no valid receivers were found. This is tolerated only
                    // for inbound mail; otherwise it throws ValidationException.
                    if (!SendEmailToExternalRecipients(dossier, senderAndReceivers.ToReceivers, senderAndReceivers.CcReceivers, senderAndReceivers.BccReceivers, this.f2UserSettingsHandler.GetSettingsForUser().DossierDefaultAttachementFormat))
                    {
                        // In case of inbound email there is no outgoing receivers so an exception should not be thrown,
                        // even though the mail sending fails
                        if (!inboundEmail)
                            throw new ValidationException(_("The dossier was not sent. No valid receivers found!!"));
                    }
                }
                else
                {
                    // With no external receiver and a non-private dossier, the dossier is only
                    // taken out of the outbox.
                    var locationService = new DossierLocationService();
                    locationService.RemoveDossierFromOutbox(dossier.NodeId);
                }

                // Create dossier locations for receivers
                // Remove sender from receivers list to prevent sender to have multiple dossier locations
                var senderParties = senderAndReceivers.AllReceivers.Where(receiver => receiver.DocId != desiredSender.DocId).ToList();
                // senderParties actually holds the receivers. DocIds are compared as nullable
                // values, so a receiver whose DocId is null is also dropped when the sender's
                // DocId is null.
                EsdhPartyHandler.CreateDossierLocationsForParties(dossier,senderParties, CurrentUserInfo);
            }

            // Give the sender read access to the dossier
            EsdhPartyHandler.GiveReadAccessToParties(sender);


            // Read access is granted to every receiver, and then the node's access is recalculated
            // from all of the above.
            EsdhPartyHandler.GiveReadAccessToParties(senderAndReceivers.AllReceivers);
            AccessHandler.UpdateDossierNodeAccess(dossier.NodeId);
            // The result is null in every path.
            SendDossierResult result = null;
            return result;
        }

        /// <summary>
        /// When no options exist, this checks access unless told to skip, creates options with
        /// SecureSend false (not the user setting), and reloads them by id. Existing options are
        /// returned without any access check.
        /// </summary>
        public DossierMailOptionsDTO GetOrCreateMailOptions(GetDossierMailOptionsArgs args, bool skipDocumentWriteAccessCheck = false)
        {
            var options = DossierMailOptionsHandler.GetMailOptionsForDossier(args.Dossier_NodeId);
            if (options == null)
            {
                if (!skipDocumentWriteAccessCheck)
                    CheckDossierDocumentWriteAccess(args.Dossier_NodeId);
                var optionsId = DossierMailOptionsHandler.Save(args.Dossier_NodeId, false);
                options = DossierMailOptionsHandler.Get(optionsId);
            }
            if (options != null)
            {
                // Format options for the options id are mapped to DTOs. If the handler returns
                // null, FormatOptions is left unset.
                var format_options = options != null ? DocumentFormatOptionsHandler.GetFormatOptionsForMailOptions(options.Id) : new List<DocumentFormatOptions>();

                var dossierMailOptions = new DossierMailOptionsDTO(options.Id, options.Dossier_NodeId, options.SecureSend);
                if (format_options != null)
                    dossierMailOptions.FormatOptions = format_options.Select(fo =>
                        new DocumentFormatOptionsDTO(fo.DossierMailOptions_Id, fo.Documents_DocumentId, fo.DocumentAttachmentFormat)).ToArray();
                return dossierMailOptions;
            }
            return null;
        }

        /// <summary>
        /// The access check starts from the mail-options id. Options that don't exist are treated
        /// as access denied, then write access is checked on their dossier.
        /// </summary>
        public long SaveFormatOption(DocumentFormatOptions formatOption, bool skipDocumentWriteAccessCheck = false)
        {
            if (!skipDocumentWriteAccessCheck)
            {
                var mailOptions = DossierMailOptionsHandler.Get(formatOption.DossierMailOptions_Id);
                if (mailOptions == null)
                    throw new AccessDeniedException(_("You do not have access to the dossier's mail options or they do not exist"));
                CheckDossierDocumentWriteAccess(mailOptions.Dossier_NodeId);
            }
            return DocumentFormatOptionsHandler.Save(formatOption);
        }

        /// <summary>
        /// Checks access once and passes true to each per-item save, so the dossier isn't re-read
        /// for every format option.
        /// </summary>
        public void SaveFormatOptions(long dossierNodeId, List<DocumentFormatOptionsDTO> formatOptions, bool skipDocumentWriteAccessCheck = false)
        {
            if (!skipDocumentWriteAccessCheck)
                CheckDossierDocumentWriteAccess(dossierNodeId);

            if (formatOptions != null)
                foreach (var formatOption in formatOptions)
                    SaveFormatOption(dossierNodeId, formatOption, true);
        }

        /// <summary>
        /// Finds or creates the dossier's mail options. Unlike GetOrCreateMailOptions, a new record
        /// takes SecureSend from the user's settings.
        /// </summary>
        public void SaveFormatOption(long dossierNodeId, DocumentFormatOptionsDTO formatOption, bool skipDocumentWriteAccessCheck = false)
        {
            if (!skipDocumentWriteAccessCheck)
                CheckDossierDocumentWriteAccess(dossierNodeId);

            // Find or create mail options
            var options = DossierMailOptionsHandler.GetMailOptionsForDossier(dossierNodeId);
            long optionsId;
            if (options == null)
            {
                var settings = f2UserSettingsHandler.GetSettingsForUser();
                optionsId = DossierMailOptionsHandler.Save(dossierNodeId, settings.SecureSend);
            }
            else
                optionsId = options.Id;

            // The user's default attachment format goes into the entity alongside the requested
            // format.
            var internalFormatOption = new DocumentFormatOptions(optionsId, formatOption.DocumentId, formatOption.FormatOption, f2UserSettingsHandler.GetSettingsForUser().DossierDefaultAttachementFormat);
            // The check is skipped because it already ran above or the caller chose to skip it.
            SaveFormatOption(internalFormatOption, true);
        }

        public long UpdateMailOptions(DossierMailOptionsDTO dossierMailOptions, bool skipDocumentWriteAccessCheck = false)
        {
            if (!skipDocumentWriteAccessCheck)
                CheckDossierDocumentWriteAccess(dossierMailOptions.Dossier_NodeId);
            
            // Save creates or updates, so this works whether or not options already exist.
            var optionsId = DossierMailOptionsHandler.Save(dossierMailOptions.Dossier_NodeId, dossierMailOptions.SecureSend);
            if (dossierMailOptions.FormatOptions != null)
            {
                var defaultAttachmentFormat = f2UserSettingsHandler.GetSettingsForUser().DossierDefaultAttachementFormat;
                // Each DTO keeps its own DossierMailOptionsId in the entity, while SaveList also
                // receives the id just saved.
                DocumentFormatOptionsHandler.SaveList(optionsId,
                    dossierMailOptions.FormatOptions.Select(fo =>
                        new DocumentFormatOptions(fo.DossierMailOptionsId, fo.DocumentId, fo.FormatOption, defaultAttachmentFormat)).ToList());
            }
            return optionsId;
        }

        /// <summary>
        /// A dossier that can't be read is reported as access denied. Otherwise the dossier
        /// business logic decides, and its message becomes the exception text.
        /// </summary>
        public void CheckDossierDocumentWriteAccess(long dossierNodeId)
        {
            var dossierHandler = new F2DossierHandler();
            var dossier = dossierHandler.Read(dossierNodeId);
            if (dossier == null)
                throw new AccessDeniedException(_("You do not have access to the dossier or it does not exist"));
            var dossierBl = new ServerDossierBusinessLogic(dossier);
            var result = dossierBl.CanEditDocumentsWithResult();
            if (!result.Can)
                throw new AccessDeniedException(result.Message);
        }

        /// <summary>
        /// Delegates to the dossier handler and adds the mail server type from the mail queue
        /// settings. The attachment format defaults to Pdf when not given.
        /// </summary>
        public bool SendEmailToExternalRecipients(F2Dossier dossier, List<EsdhParty> receivers, List<EsdhParty> ccList, List<EsdhParty> bccList, DocumentAttachmentFormat defaultAttachmentFormat = DocumentAttachmentFormat.Pdf)
        {
            return DossierHandler.SendToExternalReceivers(dossier, receivers, ccList, bccList, MailQueueSettings.MailServerType, defaultAttachmentFormat);
        }
    }
}
