/*
 * Carries out dossier work for the current user: access checks, saving with working documents and
 * optional settings, sending through a delivery-type service, importing mail or files as new
 * dossiers, and deleting, binning or restoring dossiers with an optional PDF deletion report. Most
 * collaborators are created on first use and kept for the life of the instance, while some are
 * resolved from the container on every access. SendDossier validates and dispatches synchronously,
 * rolling back and recording failures; NewSendDossier repeats the checks, marks the dossier sent
 * and sends a bus command. Deletion picks delete-for-me or delete-for-everyone per dossier, and
 * the report path builds merge data from the same DTOs.
 */
using PrivaVia;
using PrivaVia.Cabinet.Server.Log;
using PrivaVia.Cabinet.Server.Server;
using PrivaVia.Cabinet.Server.Server.AccessRestrictionHelp;
using PrivaVia.Cabinet.Server.Server.ApprovalProcess;
using PrivaVia.Cabinet.Server.Server.AttachedDossiers;
using PrivaVia.Cabinet.Server.Server.BOM;
using PrivaVia.Cabinet.Server.Server.Case;
using PrivaVia.Cabinet.Server.Server.CaseHelp;
using PrivaVia.Cabinet.Server.Server.CurrentUser;
using PrivaVia.Cabinet.Server.Server.DigitalMail;
using PrivaVia.Cabinet.Server.Server.Dossier.DomainEvents;
using PrivaVia.Cabinet.Server.Server.Dossier.DossierSend;
using DigitalMail.Server;
using PrivaVia.Cabinet.Server.Server.Dossier.EventLog;
using PrivaVia.Cabinet.Server.Server.DossierUnread;
using PrivaVia.Cabinet.Server.Server.EnumType;
using PrivaVia.Cabinet.Server.Server.ExtraEmails;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.F2.Calendar;
using PrivaVia.Cabinet.Server.Server.F2.Services;
using PrivaVia.Cabinet.Server.Server.F2UserSettingsService;
using PrivaVia.Cabinet.Server.Server.License;
using PrivaVia.Cabinet.Server.Server.M4Mail;
using PrivaVia.Cabinet.Server.Server.Members;
using PrivaVia.Cabinet.Server.Server.MeetingOrganizer;
using PrivaVia.Cabinet.Server.Server.MailImport;
using PrivaVia.Cabinet.Server.Server.Node;
using PrivaVia.Cabinet.Server.Server.Node.DomainEvents;
using PrivaVia.Cabinet.Server.Server.NgDP;
using PrivaVia.Cabinet.Server.Server.NodeInfo;
using PrivaVia.Cabinet.Server.Server.NodeLock;
using PrivaVia.Cabinet.Server.Server.OfficeMetaDataRemover;
using PrivaVia.Cabinet.Server.Server.OutputManager;
using PrivaVia.Cabinet.Server.Server.Requisition;
using PrivaVia.Cabinet.Server.Server.PushNotifications;
using PrivaVia.Cabinet.Server.Server.TaskManagement.DomainEvents;
using PrivaVia.CMail;
using PrivaVia.Database;
using PrivaVia.DBAppSettings;
using PrivaVia.ErrorHandling;
using PrivaVia.F2;
using PrivaVia.F2.DossierDispatch;
using PrivaVia.F2.DossierDispatch.RebusMessages;
using PrivaVia.F2.Messages;
using PrivaVia.F2.SelfService.Interface;
using PrivaVia.F2.SignalRMessages;
using PrivaVia.Functional;
using PrivaVia.Localization;
using PrivaVia.PdfGenerator.Common.Domain;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Calendar;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.DigitalMail;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Product.F2.Common.DossierOperations.ErrorHandling;
using PrivaVia.Product.F2.Common.Dossiers;
using PrivaVia.Product.F2.Common.Documents;
using PrivaVia.Product.F2.Common.F2UserSettings;
using static PrivaVia.Product.F2.Common.NodeAccess;
using PrivaVia.Product.F2.Common.NodeLock;
using PrivaVia.Product.F2.Common.OutputManager;
using PrivaVia.Product.F2.Common.UserInteraction;
using OutputManager.Server;
using PrivaVia.Product.F2.Common.Mail;
using PrivaVia.Product.F2.Common.Cases;
using PrivaVia.Product.F2.Common.NgDP;
using PrivaVia.Product.F2.Common.Party;
using PrivaVia.Product.F2.Common.Members;
using PrivaVia.Product.F2.Common.Links;
using PrivaVia.PublicF2Service;
using PrivaVia.PublicF2Service.DBAppSettings;
using PrivaVia.Rebus;
using PrivaVia.StringUtility;
using PrivaVia.Utility;
using PrivaVia.Windows.FileHandling;
using PrivaVia.Zip;
using CuttingEdge.Conditions;
using Rebus.Bus;
using Rebus.Bus.Advanced;
using SimpleEmail = PrivaVia.Product.F2.Common.SimpleEmail;
using DeliveryTypes = PrivaVia.Product.F2.Common.DossierOperations.DeliveryTypes;
using DossierLocation = PrivaVia.Product.F2.Common.DossierLocation;
using ObjectContainer = PrivaVia.Castle.ObjectContainer;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;
using Exception = System.Exception;
using IsolationLevel = System.Data.IsolationLevel;

namespace PrivaVia.Cabinet.Server.Server.Dossier
{
    public partial class DossierService
    {
        /// <summary>
        /// Backing fields for the collaborators below. Each is filled the first time its property
        /// is read and then reused by every later call on this same instance, so a new
        /// DossierService, such as the ones created inside DeleteDossier, starts with its own fresh
        /// set.
        /// </summary>
        private IMailHandler _mailHandler;
        private AccessRestrictionHelpService _accessRestrictionHelpService;
        private OfficeMetadataRemoverService _officeMetadataRemoverService;
        /// <summary>
        /// Formats and localizes a message at once. It is used for exception texts and user-facing
        /// error strings throughout this class.
        /// </summary>
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
        /// <summary>
        /// Builds a LazyLocalizedString that is localized later rather than now. The failed-send
        /// path uses it for the busy message and to wrap the exception text stored in node info.
        /// </summary>
        private static readonly LazyLocalizeFormatDelegate __ = LazyLocalizedString.New;
        private static readonly PrivaVia.Log.ILog Logger = PrivaVia.Log.LogManager.GetLogger(typeof(DossierService));
        private F2DossierHandler _dossierHandler;
        private DossierLastModifiedHandler _dossierLastModifiedHandler;
        private DeliveryOptionsService _deliveryOptionsService;
        private DossierMailService _dossierMailService;
        private OutputManagerService _outputManagerService;
        private OutputManagerDispatchItemHandler _outputManagerDispatchItemHandler;
        private NgDPDossierDataService _ngdpDossierDataService;
        private BOMService _bomService;
        private IEventLogHandler<DossierSentEventLog> _dossierSentEventLogHandler;
        private CaseHelpService _caseHelpService;
        private DossierLocationHandler _dossierLocationHandler;
        private DossierLocationService _dossierLocationService;
        private F2DossierEventHandler _dossierEventHandler;
        private F2NodeInfoHandler _nodeInfoHandler;
        private EnumTypeItemsHandler _enumTypeItemsHandler;
        private WorkingDocumentHandler _workingDocumentHandler;
        private IF2UserSettingsHandler _userSettingsHandler;
        private LicenseService _licenseService;
        private DossierUnreadHandler _dossierUnreadHandler;
        private F2OfficeMetaDataRemoverQueueHandler _officeMetaDataRemoverQueueHandler;
        private DocumentFormatOptionsHandler _documentFormatOptionsHandler;
        private FolderHandler _folderHandler;
        private LinkHandler _linkHandler;
        private ExtraEmailsService _extraEmailsService;

        /// <summary>
        /// Resolved from the container on every access, not cached in a field. The three properties
        /// below all read through it, so each use of CurrentUserInfo or CurrentUserId asks the
        /// container for the context again.
        /// </summary>
        public ICurrentUserService CurrentUserService =>
            ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();

        private ICurrentUserInformation CurrentUserInformation =>
            CurrentUserService.Context;

        private EsdhUserInfo CurrentUserInfo =>
            CurrentUserInformation.CurrentUserInfo;

        /// <summary>
        /// Used for location, unread and node info calls. Editor and lock comparisons use
        /// CurrentUserInfo.StaffId instead, as in the open-documents check during sending.
        /// </summary>
        private int CurrentUserId =>
            CurrentUserInformation.CurrentUserId;

        /// <summary>
        /// Resolved from the container once and then cached, unlike CurrentUserService and
        /// M4MailService, which resolve on every read.
        /// </summary>
        private IMailHandler MailHandler
        {
            get => _mailHandler ??
                   (_mailHandler = ObjectContainer.PrivaViaInstance.Resolve<IMailHandler>());
        }

        private AccessRestrictionHelpService AccessRestrictionHelpService
        {
            get =>
                _accessRestrictionHelpService ??
                (_accessRestrictionHelpService =
                    new AccessRestrictionHelpService());
        }

        private OfficeMetadataRemoverService OfficeMetadataRemoverService
        {
            get =>
                _officeMetadataRemoverService ??
                (_officeMetadataRemoverService =
                    new OfficeMetadataRemoverService());
        }

        /// <summary>
        /// Resolves the bus on every access and returns its synchronous sender, so each Bus.Send
        /// call in NewSendDossier has finished before the statement after it runs.
        /// </summary>
        private ISyncBus Bus =>
            ObjectContainer.PrivaViaInstance.Resolve<IBus>().Advanced.SyncBus;

        private IEventLogHandler<DossierSentEventLog> DossierSentEventLogHandler
        {
            get => _dossierSentEventLogHandler ??
                   (_dossierSentEventLogHandler =
                       new EventLogHandler<DossierSentEventLog>());
        }

        /// <summary>
        /// The shared F2DossierHandler for most reads and updates in this class.
        /// GetDossiersLastUpdated, ImportMailsTo and DeleteDossier create their own
        /// F2DossierHandler instances instead of using this one.
        /// </summary>
        private F2DossierHandler DossierHandler =>
            _dossierHandler ??
            (_dossierHandler = new F2DossierHandler());

        private DossierLastModifiedHandler DossierLastModifiedHandler
        {
            get =>
                _dossierLastModifiedHandler ??
                (_dossierLastModifiedHandler = new DossierLastModifiedHandler());
        }

        private DeliveryOptionsService DeliveryOptionsService
        {
            get =>
                _deliveryOptionsService ??
                (_deliveryOptionsService = new DeliveryOptionsService());
        }

        private DossierMailService DossierMailService
        {
            get =>
                _dossierMailService ??
                (_dossierMailService = new DossierMailService());
        }

        /// <summary>
        /// Not cached: each read resolves M4MailService from the container, so the M4Mail branch of
        /// SendDossier gets whatever instance the container hands out at that moment.
        /// </summary>
        private M4MailService M4MailService =>
            ObjectContainer.PrivaViaInstance.Resolve<M4MailService>();

        private OutputManagerService OutputManagerService
        {
            get =>
                _outputManagerService ??
                (_outputManagerService = new OutputManagerService());
        }

        private OutputManagerDispatchItemHandler OutputManagerDispatchItemHandler
        {
            get =>
                _outputManagerDispatchItemHandler ??
                (_outputManagerDispatchItemHandler =
                    new OutputManagerDispatchItemHandler());
        }

        public NgDPDossierDataService NgDPDossierDataService
        {
            get =>
                _ngdpDossierDataService ??
                (_ngdpDossierDataService = new NgDPDossierDataService());
        }

        /// <summary>
        /// Raised by both send paths right before they throw the sender validation error, so a
        /// subscriber learns that the chosen sender was refused before the exception unwinds the
        /// call.
        /// </summary>
        public event EventHandler CannotSetSenderToDesired;

        private BOMService BOMService =>
            _bomService ??
            (_bomService = new BOMService());

        private CaseHelpService CaseHelpService =>
            _caseHelpService ??
            (_caseHelpService = new CaseHelpService());

        private DossierLocationHandler DossierLocationHandler
        {
            get =>
                _dossierLocationHandler ??
                (_dossierLocationHandler =
                    new DossierLocationHandler());
        }

        private DossierLocationService DossierLocationService
        {
            get =>
                _dossierLocationService ??
                (_dossierLocationService =
                    new DossierLocationService());
        }

        /// <summary>
        /// Created with CurrentUserInfo as it is at the first read and then kept; every later read
        /// of this property returns the same handler holding that user info.
        /// </summary>
        private F2DossierEventHandler DossierEventHandler
        {
            get =>
                _dossierEventHandler ??
                (_dossierEventHandler =
                    new F2DossierEventHandler(CurrentUserInfo));
        }

        private F2NodeInfoHandler NodeInfoHandler =>
            _nodeInfoHandler ??
            (_nodeInfoHandler = new F2NodeInfoHandler());

        private EnumTypeItemsHandler EnumTypeItemsHandler =>
            _enumTypeItemsHandler ??
            (_enumTypeItemsHandler = new EnumTypeItemsHandler());

        /// <summary>
        /// Builds send args that close the dossier for every delivery type that has its own args
        /// type. Mail and any unlisted type fall back to plain SendWithCheckArgs with the default
        /// close behaviour.
        /// </summary>
        private SendWithCheckArgs GetSendArgs(F2Dossier dossier)
        {
            // The args subtype carries data for one delivery channel. Callers fill further fields
            // afterwards, such as DossierWasJustCreated in the generic SendDossier helper and
            // MetadataRemoverArgs in NewSendDossierAndMoveToArchive.
            switch (dossier.DeliveryType)
            {
                case DeliveryTypes.NgDP:
                    // dossierWasJustCreated is passed as false here; the generic SendDossier
                    // helper overwrites it with the caller's value right after this method
                    // returns.
                    return new NgDPDispatchArgs(dossier.NodeId, dossierWasJustCreated: false) { CloseDossier = true };
                case DeliveryTypes.DigitalMail:
                    return new DigitalMailDispatchArgs(dossier.NodeId, dossierWasJustCreated: false) { CloseDossier = true };
                case DeliveryTypes.OutputManager:
                    // An output manager send uses the app setting defaults for channel and postal
                    // type, not a per-dossier choice.
                    return new DispatchArgs(
                        dossier.NodeId,
                        closeDossier: true,
                        (PrivaVia.Product.F2.Common.OutputManager.ChannelSelectionType)OutputManagerAppSettings.DefaultChannel.Value,
                        (PrivaVia.Product.F2.Common.OutputManager.PostalType)OutputManagerAppSettings.DefaultPostalType.Value);
                case DeliveryTypes.M4Mail:
                    return new PrivaVia.Product.F2.Common.M4Mail.M4MailDispatchArgs(dossier.NodeId, closeDossier: true);

                case DeliveryTypes.Email:
                default:
                    // Email and unknown types get only the node id; every other field keeps the
                    // default of SendWithCheckArgs until a caller sets it.
                    return new SendWithCheckArgs { DossierNodeId = dossier.NodeId };
            }
        }

        /// <summary>
        /// Shared by the MD5 comparison, the promotion loop and the removal of force-saved working
        /// documents in SaveDossier, so all three talk to one handler instance.
        /// </summary>
        private WorkingDocumentHandler WorkingDocumentHandler =>
            _workingDocumentHandler ??
            (_workingDocumentHandler = new WorkingDocumentHandler());

        /// <summary>
        /// Resolved once and cached. Its settings supply the stripper chooser flag for the metadata
        /// check and the default attachment format passed on while sending.
        /// </summary>
        private IF2UserSettingsHandler UserSettingsHandler =>
            _userSettingsHandler ??
            (_userSettingsHandler = ObjectContainer.PrivaViaInstance.Resolve<IF2UserSettingsHandler>());

        private LicenseService LicenseService =>
            _licenseService ??
            (_licenseService = new LicenseService());

        private DossierUnreadHandler DossierUnreadHandler =>
            _dossierUnreadHandler ??
            (_dossierUnreadHandler = new DossierUnreadHandler());

        private F2OfficeMetaDataRemoverQueueHandler OfficeMetaDataRemoverQueueHandler
        {
            get =>
                _officeMetaDataRemoverQueueHandler ??
                (_officeMetaDataRemoverQueueHandler =
                    new F2OfficeMetaDataRemoverQueueHandler());
        }

        /// <summary>
        /// Like DossierEventHandler, this is built with the user info current at the first read and
        /// reused after that for the lifetime of the instance.
        /// </summary>
        private DocumentFormatOptionsHandler DocumentFormatOptionsHandler
        {
            get =>
                _documentFormatOptionsHandler ??
                (_documentFormatOptionsHandler =
                    new DocumentFormatOptionsHandler(CurrentUserInfo));
        }
        public FolderHandler FolderHandler =>
            _folderHandler ??
            (_folderHandler = new FolderHandler());

        public LinkHandler LinkHandler =>
            _linkHandler ??
            (_linkHandler = new LinkHandler());

        public ExtraEmailsService ExtraEmailsService =>
            _extraEmailsService ??
            (_extraEmailsService = new ExtraEmailsService());

        /// <summary>
        /// Does nothing; collaborators are created on first use, so a new instance made inside an
        /// impersonated block only creates its handlers when they are first read there.
        /// </summary>
        public DossierService()
        {
        }

        public void VerifyReadAccessToDossier(long dossierNodeId)
        {
            // A system user is let through without any read at all, so no access check runs for
            // it.
            if (CurrentUserInfo.IsSystemUser)
                return;
            // The returned dossier is discarded, so the outcome of this method is whatever
            // ProtectedRead does when the current user cannot read the node.
            DossierHandler.ProtectedRead(dossierNodeId, false);
        }

        /// <summary>
        /// The case closed rule applies only to the active version of a journalized dossier, and
        /// only when cases use open and closed semantics.
        /// </summary>
        public void VerifyDocumentWriteAccessToDossier(long dossierNodeId)
        {
            // System users skip every check below, including the closed-case rule and the
            // edit-right and edit-lock checks.
            if (CurrentUserInfo.IsSystemUser)
                return;
            // Read without the lock; the same dossier object is used for the case test and then
            // for ValidateDossierCanEditAndNotLocked.
            var dossier = DossierHandler.ProtectedRead(dossierNodeId, false);
            if (dossier.ActiveVersion && dossier.IsOnCase)
            {
                // The case is read without node access checks, so its closed status is found even
                // when the user cannot see the case node itself. A null result skips the error.
                var @case =
                    new CaseHandler().ReadWithoutNodeAccessChecks(dossier.parentId, false);
                // All three conditions must hold. For example, a closed case under other status
                // semantics does not raise this error, and the call moves on to the edit checks.
                if (@case != null &&
                    @case.Status == CaseBase.CaseStatus.Closed &&
                    CaseHandler.CaseStatusSemantics == F2Case.CaseStatusSemantics.Full
                )
                {
                    throw new ValidationException(
                        DossierErrorReason.CaseClosed,
                        _("The dossier cannot be edited because it belongs to a closed case.")
                    );
                }
            }

            // Runs after the case test, so a closed case is reported before missing edit rights or
            // another user's edit entry on the dossier.
            ValidateDossierCanEditAndNotLocked(dossier);
        }

        public bool HasDossierDeliveryFailed(
            long dossierNodeId
        )
        {
            // True as soon as one user node info entry on the dossier has any of the six listed
            // types; the moved-dossier type counts as a failure too. A dossier with no such
            // entries gives false.
            return NodeInfoHandler
                .GetUserInfosForDossier(dossierNodeId).Any(
                    ni =>
                        ni.NodeInfoType ==
                        NodeInfoTypes.SendDossierFailed ||
                        ni.NodeInfoType ==
                        NodeInfoTypes.DossierMoved ||
                        ni.NodeInfoType ==
                        NodeInfoTypes.PostDeliveryChannelDispatchFailed ||
                        ni.NodeInfoType ==
                        NodeInfoTypes.PostDeliveryChannelRegistrationFailed ||
                        ni.NodeInfoType ==
                        NodeInfoTypes
                            .M4MailBackgroundProcessingFailed ||
                        ni.NodeInfoType ==
                        NodeInfoTypes.DocumentManagerIntentFailed
                );
        }

        public IsDossierSharedResult IsDossierShared(
            IsDossierSharedArgs args
        )
        {
            Condition
                .Requires<IsDossierSharedArgs>(args, nameof(args))
                .IsNotNull();

            // Wraps a single flag from the private overload; AreDossiersShared below does the same
            // once per id.
            var isShared = IsDossierShared(args.DossierNodeId);

            return new IsDossierSharedResult
            {
                IsShared = isShared
            };
        }

        public AreDossiersSharedResult AreDossiersShared(
            AreDossiersSharedArgs args
        )
        {
            Condition
                .Requires<AreDossiersSharedArgs>(args, nameof(args))
                .IsNotNull();

            // One shared check per id, in input order, and a repeated id gives a repeated pair.
            // Only args is checked for null, so a null id list throws from Select instead.
            var list = args.DossierNodeIds
                .Select(
                    nodeId => new XmlSerializableKeyValuePair<long, bool>(
                        nodeId,
                        IsDossierShared(nodeId)
                    )
                ).ToList();

            return new AreDossiersSharedResult(list);
        }

        public HaveInternalPartiesOtherThanCurrentUserResult
            HaveInternalPartiesOtherThanCurrentUser(
                HaveInternalPartiesOtherThanCurrentUserArgs args
            )
        {
            Condition
                .Requires(args, nameof(args))
                .IsNotNull();

            // Each id is checked with the current user's info; like AreDossiersShared, the pairs
            // keep input order and duplicates.
            var list = args.DossierNodeIds
                .Select(
                    nodeId => new XmlSerializableKeyValuePair<long, bool>(
                        nodeId,
                        EsdhPartyHandler
                            .HasInternalPartiesOtherThanCurrentUser(
                                nodeId,
                                CurrentUserInfo
                            )
                    )
                ).ToList();

            return new HaveInternalPartiesOtherThanCurrentUserResult(list);
        }

        public F2DossierHandler.UpdateDossierArgs GetUpdateDossierArgs(
            long dossierNodeId
        )
        {
            // Builds update args that mirror what is stored now, so a caller can change a few
            // fields and send the rest back unchanged through the update path.
            var model = DossierHandler.GetDossierModel(dossierNodeId);

            // AdditionalInfo holds the party, keyword, security group and extension data copied
            // into the args below.
            var info = model.AdditionalInfo;

            // Only the first receiver registration is taken, or null when there are none, and
            // ExtensionData is null when the model has no extension data.
            return new F2DossierHandler.UpdateDossierArgs(model.F2Dossier)
            {
                BccList = info.BccForDossier,
                CcList = info.CcForDossier,
                Dossier = model.F2Dossier,
                ExtensionData = info.ExtensionData?.Data,
                InvolvedParties = info.InvolvedParties,
                Keywords = info.KeyWords,
                NewDossierSecurityGroups = info.SecurityGroups,
                ReceiverRegistration = info.ReceiverRegistrations.FirstOrDefault(),
                Receivers = info.Receivers,
                Responsible = info.Responsible,
                Sender = info.Sender,
                SupplCaseWorkers = info.SupplementaryCaseWorkers,
                SupplUnits = info.SupplementaryUnits
            };
        }

        public GetEmailReferenceResult GetEmailReference(
            GetEmailReferenceArgs args
        )
        {
            // Fills the reference with the dossier, sender, reply-to, To, Cc, Bcc and attachments
            // first, then loads the dossier document body as zipped HTML. A missing body throws
            // instead of returning a partial result.
            var result = new GetEmailReferenceResult();

            var emailReference = new EmailReference(args.DossierNodeId);

            // Read without the lock; a missing or unreadable dossier throws
            // MissingResourceException through ReadDossierThrows before any party is read.
            emailReference.Dossier =
                ReadDossierThrows(args.DossierNodeId, false);

            var originalSender =
                GetSender(args.DossierNodeId);
            var specificSender =
                EsdhPartyHandler.GetSpecificSender(args.DossierNodeId, CurrentUserInfo);
            // Without an original sender the reference sender is null, even when a specific sender
            // exists for the dossier.
            emailReference.MetaData.Sender =
                originalSender != null
                    ? new MailPartyReference(originalSender, specificSender)
                    : null;

            // Reply-to parties are read with excludeFromDistributionList false, so members reached
            // through distribution lists are kept.
            emailReference.MetaData.ReplyTo = MailPartyReferenceHelper
                .GetRefsFromEsdhParties(
                    EsdhPartyHandler.GetReplyTo(
                        args.DossierNodeId,
                        userInfo: CurrentUserInformation.CurrentUserInfo,
                        excludeFromDistributionList: false
                    )
                );

            // To combines the receivers with the specific receivers, while Cc and Bcc below are
            // built from the plain party lists only.
            emailReference.MetaData.To = MailPartyReferenceHelper
                .GetRefsFromEsdhPartiesWithSpecificParties(
                    EsdhPartyHandler.GetReceivers(
                        args.DossierNodeId,
                        CurrentUserInfo
                    ),
                    EsdhPartyHandler
                        .GetSpecificReceivers(args.DossierNodeId,
                            CurrentUserInfo
                        )
                );

            emailReference.MetaData.Cc = MailPartyReferenceHelper
                .GetRefsFromEsdhParties(
                    EsdhPartyHandler.GetCCList(args.DossierNodeId,
                        CurrentUserInfo
                    )
                );

            emailReference.MetaData.Bcc = MailPartyReferenceHelper
                .GetRefsFromEsdhParties(
                    EsdhPartyHandler.GetBccList(args.DossierNodeId,
                        CurrentUserInfo
                    )
                );

            // Attachments come from GetAttachments: the dossier's own legal mail attachments
            // followed by one entry per attached dossier.
            emailReference.MetaData.Attachments =
                GetAttachments(args.DossierNodeId);

            result.EmailReference = emailReference;


            // The body comes from the child document typed as the dossier document. Without one,
            // the node id is logged and a generic localized error is thrown.
            var document = DocHandler
                .GetChildDocumentByF2DocumentType(
                    args.DossierNodeId,
                    F2DocumentType.DossierDocument,
                    CurrentUserInfo
                );

            if (document == null)
            {
                Logger.Error($"Could not retrieve the dossier document of the dossier with node id: '{args.DossierNodeId}'");
                throw new MissingResourceException(_("Could not retrieve the contents of the email."));
            }

            byte[] zippedHtmlContent = null;

            // An extension found in the supported HTML list is read as text and zipped here; every
            // other extension is loaded through MailHandler, whose simple email already holds a
            // zipped body.
            if (HtmlUtil.SupportedHtmlExtensions.Contains(document.FileExtension.ToLower()))
            {
                var body = DocHandler.GetDocumentContentLogged(
                    document.NodeId,
                    CurrentUserInfo
                );
                zippedHtmlContent =
                    ZipFileUtils.CompressStringBuffered(body);
            }
            else
            {
                var simpleEmail = MailHandler.GetSimpleEmailZipped(
                    document.NodeId, -1,
                    CurrentUserInfo);
                // A missing stored simple email ends the call in the same way as a missing dossier
                // document, with its document node id in the log.
                if (simpleEmail == null)
                {
                    Logger.Error($"Could not retrieve the contents of the email with document node id: '{document.NodeId}'");
                    throw new MissingResourceException(_("Could not retrieve the contents of the email."));
                }

                zippedHtmlContent = simpleEmail.ZippedBodyText;
            }

            // The document node id is returned next to the body, so the caller knows which
            // document the content was taken from.
            result.DocumentNodeId = document.NodeId;
            result.ZippedHtmlContent = zippedHtmlContent;

            return result;
        }

        private List<AttachedFile> GetAttachments(
            long dossierNodeId
        )
        {
            // Own documents are added first and attached dossiers after them, so the returned list
            // keeps that order.
            var list = new List<AttachedFile>();

            var documents = DocHandler.GetChildrenDocuments(dossierNodeId, false, false, CurrentUserInfo);
            // Linked mail documents are skipped, and only document types that MailUtility accepts
            // as mail attachments are kept.
            foreach (var document in documents
                         .Where(
                             d => !d.IsLinkedMailDocument &&
                                  MailUtility
                                      .IsLegalMailAttachmentType(
                                          d.F2DocumentType
                                      )
                         )
            )
            {
                list
                    .Add(
                        new AttachedFile
                        {
                            DocumentNodeId = document.NodeId,
                            Title = document.Title,
                            Extension = document.FileExtension,
                            DocumentType = document.F2DocumentType
                        }
                    );
            }

            // Each attached dossier appears as its dossier document, using the display title and
            // the AttachedDossierDocument type rather than the document's own type.
            var attachedDossierHandler = new AttachedDossierHandler();
            var attachedDossiers = attachedDossierHandler.Read(dossierNodeId);
            foreach (var item in attachedDossiers)
            {
                list.Add(
                    new AttachedFile
                    {
                        DocumentNodeId =
                            item.AttachedDossierDocumentNodeId,
                        Title = item.DisplayTitle,
                        Extension =
                            item.AttachedDossierDocumentFileExtension,
                        DocumentType = F2DocumentType
                            .AttachedDossierDocument
                    }
                );
            }

            return list;
        }

        public GetDossiersLastUpdatedResult GetDossiersLastUpdated(
            GetDossiersLastUpdatedArgs args
        )
        {
            Condition
                .Requires(args, nameof(args))
                .IsNotNull();

            // A new F2DossierHandler is created for every id instead of reusing DossierHandler;
            // the pairs keep the input order.
            var list = args.DossierNodeIds
                .Select(
                    nodeId => new XmlSerializableKeyValuePair<
                        long,
                        F2Dossier.LastUpdatedByInfo
                    >(
                        nodeId,
                        new F2DossierHandler()
                            .GetLastUpdated(
                                nodeId
                            )
                    )
                )
                .ToList();

            return new GetDossiersLastUpdatedResult(list);
        }

        public void RenameDossier(
            RenameDossierArgs args,
            UserInteractionArgs userInteractionArgs
        )
        {
            // Read with the lock before validation, so the title change and the update work on the
            // locked state.
            var dossier = ReadDossierThrows(args.DossierNodeId, true);

            // Checks edit rights and any edit entry on the dossier before the title is touched.
            ValidateDossierCanEditAndNotLocked(dossier, true);
            dossier.Title = args.NewDossierTitle;
            // The flag after the true argument is the inverse of
            // AllowDefaultDossierTitleOnSaveAndSend, the same value SaveDossier falls back to for
            // FailOnDefaultTitle when the caller gives none.
            DossierHandler.UpdateInternal(
                dossier,
                null,
                null,
                null,
                null,
                true,
                !DossierAppSettings
                    .AllowDefaultDossierTitleOnSaveAndSend,
                null
            );
            // User interaction is handled only after the update has been written, on the same
            // dossier object.
            DossierHandler.HandleUserInteraction(dossier,
                userInteractionArgs
            );
        }

        /// <summary>
        /// Unlike ReadDossierThrows, this returns whatever Read gives, so a missing or unreadable
        /// dossier yields null rather than an exception.
        /// </summary>
        public F2Dossier GetDossierNullable(
            long dossierNodeId,
            bool useLock
        ) =>
            DossierHandler.Read(dossierNodeId, useLock);

        public GetExternalDossierLinkResult GetExternalDossierLink(
            GetExternalDossierLinkArgs args
        )
        {
            var result =
                new GetExternalDossierLinkResult();

            // A failed check is returned through ErrorMessage with Link left unset; no exception
            // is thrown to the caller.
            var validResult = VerifyExternalDocumentLinkAccessToDossier(
                args.DossierNodeId);

            if (!validResult.Can)
            {
                result.ErrorMessage = validResult.Message;
                return result;
            }

            // The link is built from the node id plus the public service URL, the dossier API URL
            // and the token secret, all taken from app settings.
            result.Link = PublicF2ServiceUtility.CreateExternalLink(
                PublicF2ServiceAppSettings.PublicF2ServiceURL.Value,
                args.DossierNodeId,
                PublicF2ServiceAppSettings.PublicF2ServiceDossierApiURL.Value,
                PublicF2ServiceAppSettings.ExternalDossierLinkTokenSecret.Value
            );

            return result;
        }

        /// <summary>
        /// The external link requires no access restriction, a closed dossier, access type All and
        /// a document access code matching the configured external id, checked in that order.
        /// </summary>
        public CanResult VerifyExternalDocumentLinkAccessToDossier(
            long dossierNodeId
        )
        {
            // Read without the lock; each of the four rules below returns a failure at the first
            // rule broken, so only one reason is reported.
            var dossier = ReadDossierThrows(dossierNodeId, false);

            if (dossier.HasAccessRestriction())
                return CanResult.Failure(
                    _("The parent dossier have access restrictions."));
            if (dossier.Status !=
                DossierStatusTypes.Closed)
                return CanResult.Failure(
                    _("The parent dossier is not closed."));
            if (dossier.AccessType !=
                F2Dossier.AccessTypes.All)
                return CanResult.Failure(
                    _("The parent dossier does not have access 'All' set.")
                );
            // Maps the dossier's document access type to its external id through the enum type
            // items.
            var expectedAccessCode = DossierHelper
                .GetDossierExternalAccessExternalId(
                    dossier.DocumentAccessType,
                    EnumTypeItemsHandler
                );

            // A document access type with no external id fails before any comparison, so only an
            // exact match with the configured code value passes.
            if (string.IsNullOrEmpty(expectedAccessCode) ||
                expectedAccessCode !=
                PublicF2ServiceAppSettings
                    .ExternalDocumentLinkDocumentAccessCodeValue
                    .Value)
                return CanResult
                    .Failure(
                        _("The parent dossier does not have document access set to the value with the external id: '{0}'.",
                            PublicF2ServiceAppSettings
                                .ExternalDocumentLinkDocumentAccessCodeValue
                        )
                    );

            return CanResult.Success;
        }

        public void UpdateLastModifiedForCaseCopiedDossiers(
            Guid CaseCopyId
        )
        {
            // Every dossier copied under this copy id gets its last modified value set as the
            // current user, one call per dossier.
            var dossierIds =
                DossierHandler.GetNodeIdsForCaseCopiedDossiers(
                    CaseCopyId);
            foreach (var dossierId in dossierIds)
                DossierLastModifiedHandler.SetLastModified(CurrentUserInfo,
                    dossierId);
        }

        /// <summary>
        /// Creates the copy id only once; later calls return the existing one without updating the
        /// dossier.
        /// </summary>
        public Guid CreateCaseCopyId(
            long dossierNodeId,
            UserInteractionArgs userInteractionArgs
        )
        {
            // Write access is checked before the read, so a user without write access is refused
            // even when a copy id already exists.
            if (!AccessHandler.AccessRightWrite(dossierNodeId,
                    CurrentUserInfo
                ))
                throw new AccessDeniedException(
                    _("You do not have write access to the dossier"),
                    false,
                    true
                );

            // Read with the lock, so the null test and the update below see the same state.
            var dossier = DossierHandler.Read(dossierNodeId, true);

            // Only the first call creates and stores a new id, and user interaction is handled
            // only in that call as well.
            if (dossier.CaseCopyId == null)
            {
                dossier.CaseCopyId = Guid.NewGuid();
                DossierHandler.Update(dossier);

                DossierHandler.HandleUserInteraction(dossier, userInteractionArgs);
            }

            // Value cannot be null here, because the branch above assigns an id whenever none
            // existed.
            return dossier.CaseCopyId.Value;
        }

        public void ReopenDossier(
            long dossierNodeId,
            UserInteractionArgs userInteractionArgs
        )
        {
            // Reopening and its user interaction are handled entirely by the handler.
            DossierHandler.ReopenDossier(dossierNodeId, userInteractionArgs);
        }

        /// <summary>
        /// Every working document must exist on the server and have a matching MD5. One mismatch or
        /// missing entry rejects the whole save, because the autosave has not caught up yet.
        /// </summary>
        private void ValidateMD5SumsForWorkingDocuments(
            List<WorkingDocumentIdentificationInfo>
                workingDocumentIdentificationList
        )
        {
            // One entry per working document, true when the server copy exists and its MD5 equals
            // the MD5 the client sent.
            var pairList =
                GetClientAndServerMD5ForWorkingDocumentsMatch(
                    workingDocumentIdentificationList);

            // All over an empty dictionary is true, so an empty list passes; a single false entry
            // leads to the exception below.
            if (pairList.All(
                    pair => pair.Value
                ))
                return;

            throw new ValidationException(
                _("Autosaving hasn't finished. Try saving again.")
            );
        }

        /// <summary>
        /// A null list means there is nothing to promote. An ArgumentException for one document is
        /// logged and skipped, so the rest are still promoted.
        /// </summary>
        private void PromoteWorkingDocumentsToDocuments(
            List<WorkingDocumentIdentificationInfo>
                workingDocumentIdentificationList
        )
        {
            if (workingDocumentIdentificationList == null)
            {
                return;
            }

            // The whole list is checked before any promotion, so one mismatch leaves every working
            // document in the list unpromoted.
            ValidateMD5SumsForWorkingDocuments(
                workingDocumentIdentificationList);

            foreach (var workingDocumentIdentificationInfo in
                     workingDocumentIdentificationList)
            {
                try
                {
                    // Promotes the given version of the document; whether an inactive version may
                    // be promoted comes from the client's info for that entry.
                    WorkingDocumentHandler.PromoteWorkingDocument(
                        workingDocumentIdentificationInfo
                            .DocumentNodeId,
                        workingDocumentIdentificationInfo
                            .DocumentVersion,
                        workingDocumentIdentificationInfo
                            .AllowInactiveVersionPromotion
                    );
                }
                catch (ArgumentException argumentException)
                {
                    // Only ArgumentException is caught; any other exception stops the loop with
                    // the earlier documents already promoted.
                    Logger.Warn(
                        "The arguments for PromoteWorkingDocument didn't match a working document in the database",
                        argumentException
                    );
                }
            }
        }

        /// <summary>
        /// A working document that is not found counts as a mismatch (false).
        /// </summary>
        private Dictionary<WorkingDocumentIdentificationInfo, bool>
            GetClientAndServerMD5ForWorkingDocumentsMatch(
                List<WorkingDocumentIdentificationInfo>
                    workingDocumentIdentificationList
            )
        {
            var dictionary =
                new Dictionary<WorkingDocumentIdentificationInfo, bool>();

            foreach (var workingDocumentIdentificationInfo in
                     workingDocumentIdentificationList)
            {
                // Looks up the current user's working document for this document node and version.
                var workingDocumentInfo =
                    WorkingDocumentHandler
                        .GetMyWorkingDocumentInfo(
                            workingDocumentIdentificationInfo
                                .DocumentNodeId,
                            workingDocumentIdentificationInfo
                                .DocumentVersion
                        );

                if (workingDocumentInfo == null)
                {
                    dictionary.Add(
                        workingDocumentIdentificationInfo,
                        false
                    );
                    continue;
                }

                // Add throws on a repeated key, so the same identification object listed twice
                // fails here rather than being compared twice.
                dictionary.Add(
                    workingDocumentIdentificationInfo,
                    workingDocumentInfo.Md5 ==
                    workingDocumentIdentificationInfo
                        .WorkingDocumentMD5
                );
            }

            return dictionary;
        }


        public void UpdateKeywords(
            long nodeId,
            DateTime? lastUpdated,
            List<KeyWord> keywords
        )
        {
            // Read with the lock; lastUpdated is passed on unchanged together with the dossier and
            // the new keywords.
            var dossier = DossierHandler.Read(nodeId, true);
            DossierHandler.AddKeywords(dossier, lastUpdated, keywords);
        }

        /// <summary>
        /// Validates document locking and edit rights, promotes autosaved working documents,
        /// updates the dossier, then saves the optional delivery, mail, output manager, NgDP, BOM
        /// and template parts. Each optional part is skipped when its args are null.
        /// </summary>
        public SaveDossierResult SaveDossier(
            SaveDossierAndFriendsArgs args
        )
        {
            Condition
                .Requires(args, nameof(args))
                .IsNotNull();

            // This stored state drives every validation below and is also handed to Update at the
            // end as the existing dossier.
            var existingDossier =
                DossierHandler.Read(args.DossierNodeId);

            // Built on the stored dossier without any context information, unlike
            // CreateDossierDocument, which passes the current user's context.
            var serverDossierBusinessLogic =
                new ServerDossierBusinessLogic(existingDossier);

            // Turning documents locked on is checked against the existing dossier state, not the
            // incoming one.
            if (args.Dossier?.DocumentsLocked ?? false)
            {
                // Asks whether documents may be locked on the stored dossier.
                var validationResult =
                    serverDossierBusinessLogic
                        .CanSetDocumentsLocked();

                // The business rule's own message is used when it has one; otherwise a generic
                // localized text.
                if (validationResult.Cannot)
                    throw new ValidationException(
                        !string.IsNullOrWhiteSpace(validationResult.Message)
                            ? validationResult.Message
                            : _("The dossier document can't be edited.")
                    );
            }

            // If every working document in the list is an approval document, the looser rule that
            // allows editing while documents are locked applies. An empty list never matches this
            // branch.
            if (args.WorkingDocumentIdentificationList is
                {
                    // Example: two working documents that are both approval documents use this
                    // branch; one approval document with one dossier document falls to the else
                    // branch.
                    Count: > 0
                } && args.WorkingDocumentIdentificationList.All(
                    w => w.DocumentType ==
                         F2DocumentType
                             .ApprovalProcessDocument
                ))
            {
                // Approval documents may be edited under a lock when this rule allows it.
                var validationResult =
                    serverDossierBusinessLogic
                        .CanEditDocumentsEvenIfDocumentsLockedWithResult(
                        );

                if (!validationResult.Can)
                    throw new ValidationException(
                        !string.IsNullOrWhiteSpace(validationResult.Message)
                            ? validationResult.Message
                            : _("The dossiers approval document cannot be edited.")
                    );
            }
            else
            {
                // The flag tells the rule whether the locked state is being changed in this same
                // save. A failed check only throws when there are working documents to promote, so
                // plain metadata saves still go through.
                var validationResult =
                    serverDossierBusinessLogic
                        .CanEditDocumentsWithResult(
                            args.Dossier != null &&
                            existingDossier.DocumentsLocked !=
                            args.Dossier.DocumentsLocked
                        );

                // Example: a metadata-only save with a null or empty list passes even when editing
                // is refused, while the same save with one working document throws.
                if (!validationResult.Can &&
                    args.WorkingDocumentIdentificationList is { Count: > 0 })
                    throw new ValidationException(
                        !string.IsNullOrWhiteSpace(validationResult.Message)
                            ? validationResult.Message
                            : _("The dossier document can't be edited.")
                    );
            }

            // Promotion runs before the update, so the new document versions exist when the
            // dossier is saved.
            PromoteWorkingDocumentsToDocuments(
                args.WorkingDocumentIdentificationList
            );

            // A working document that the client already force-saved is removed here. The dossier
            // document and the approval document each have their own nullable id.
            if (args.WorkingDossierDocumentNodeIdForceSavedAlready
                .HasValue)
                WorkingDocumentHandler.DeleteByDocumentNodeId(
                    args
                        .WorkingDossierDocumentNodeIdForceSavedAlready
                        .Value
                );

            if (args.WorkingApprovalDocumentNodeIdForceSavedAlready
                .HasValue)
                WorkingDocumentHandler.DeleteByDocumentNodeId(
                    args
                        .WorkingApprovalDocumentNodeIdForceSavedAlready
                        .Value
                );

            // Most arguments pass straight from args; FailOnDefaultTitle falls back to the inverse
            // of the default-title setting, and the dossier read at the start is passed as well.
            // The returned result later also carries the template document id.
            var result = DossierHandler.Update(
                args.DossierNodeId,
                args.Dossier,
                args.Responsible,
                args.Sender,
                args.Recievers,
                args.CcList,
                args.BccList,
                args.ReceiverRegistration,
                args.SupplUnits,
                args.SupplCaseWorkers,
                args.InvolvedParties,
                args.KeyWords,
                args.SecurityGroupAction,
                args.NewDossierSecurityGroups,
                args.ExtensionData,
                args.DossierDocumentLanguage,
                // The other version's updateCaseActivityLock has no counterpart here; refusing the save while
                // another user edits the dossier is not what it asked for.
                assertDossierIsNotLocked: false,
                args.PartiesWithoutAccessArgs,
                args.AboutToSend,
                false,
                args.FailOnDefaultTitle ??
                !DossierAppSettings
                    .AllowDefaultDossierTitleOnSaveAndSend,
                args.CreateCaseCopyId,
                false,
                args
                    .ApprovalProcessDocumentLanguage,
                false,
                existingDossier,
                false
            );

            // The optional parts run in this fixed order after the main update; an exception in
            // one of them stops the parts after it.
            if (args.DeliveryOptions != null)
            {
                DeliveryOptionsService.UpdateDeliveryOptions(
                    args.DeliveryOptions);
            }

            if (args.MailOptions != null)
            {
                DossierMailService.UpdateMailOptions(
                    args.MailOptions,
                    true
                );
            }

            if (args.OutputManagerOptions != null)
            {
                // Only the selected postal type and channel are saved for the output manager,
                // keyed by the dossier node id.
                OutputManagerService.SaveDispatch(
                    new SaveDispatchArgs
                    {
                        DossierNodeId = args.DossierNodeId,
                        PostalType = args.OutputManagerOptions
                            .SelectedPostalType,
                        Channel = args.OutputManagerOptions
                            .SelectedChannel
                    }
                );
            }

            // NgDP data is saved only for dossiers that have neither been received as mail nor
            // sent.
            if (args.NgDPDataSaveArgs != null &&
                !existingDossier.MailReceivedDate.HasValue &&
                !existingDossier.IsSent
            )
            {
                NgDPDossierDataService.Save(args.NgDPDataSaveArgs);
            }

            if (args.BomArgs != null)
            {
                BOMService.SaveCase(args.BomArgs);
            }

            if (args.NewDocumentFromTemplateArgs != null)
            {
                // The template document is created as an approval document at the default display
                // position.
                var position = DocHandlerAppSettings
                    .InsertDocumentDefaultDisplayType;

                // The new document's node id goes back through the save result; without template
                // args it is left unset.
                result.DocumentFromTemplateNodeId =
                    DocHandler.CreateDocumentFromTemplate(
                        args.DossierNodeId,
                        args.NewDocumentFromTemplateArgs.DocumentTitle,
                        args.NewDocumentFromTemplateArgs.TemplateNodeId,
                        CurrentUserInfo,
                        position,
                        isApprovalDocument:
                        true
                    );
            }

            return result;
        }

        public void PermanentlyLockDocumentsOnDossier(long dossierNodeId)
        {
            // Read with the lock; null means the dossier is missing or cannot be read by the
            // current user.
            var dossier = DossierHandler.Read(dossierNodeId, true);

            // Two messages are passed: one naming the staff id and node id, and one without any
            // ids.
            if (dossier == null)
                throw new AccessDeniedException(
                    _("User with staff id: {0} doesn't have read access to dossier with nodeid: {1}",
                        CurrentUserInfo.StaffId, dossierNodeId),
                    _("Either the dossier does not exist or you do not have access to it"),
                    false
                );

            // Both flags are set together, so a permanently locked dossier also has the ordinary
            // documents lock on.
            dossier.DocumentsLocked = true;
            dossier.DocumentsPermanentlyLocked = true;

            DossierHandler.Update(dossier);
        }

        /// <summary>
        /// Only dossiers that contain a document type handled by the metadata remover are checked.
        /// With the suppress setting on and the user's chooser turned off, the check is skipped.
        /// </summary>
        private void CheckAndHandleMetadataRemoverOnSend(
            long dossierNodeId, MetadataRemoverCheckArgs args
        )
        {
            // Documents are read as the current user; only their extensions are used, to see
            // whether the metadata remover handles any of them.
            var documents = DocHandler.GetChildrenDocuments(dossierNodeId, false, false, CurrentUserInfo);
            if (documents.Any(d => OfficeMetaDataRemoverInterface
                    .FileExtensionEnabled(d.FileExtension)))
            {
                if (!DossierAppSettings
                        .CanSuppressMetadataAssistent
                    ||
                    UserSettingsHandler
                        .GetSettingsForUser()
                        .ShowStripperChooser
                )
                {
                    // Returns flags for the kinds of external receivers; each test below checks
                    // one flag, so a dossier with both kinds goes to the first branch only.
                    var receiverTypes = DossierHandler
                        .CanActivateMetaDataAssistent(
                            dossierNodeId,
                            EsdhPartyHandler
                                .GetAllReceivers(dossierNodeId, CurrentUserInfo),
                            CurrentUserInfo);

                    // Non-digital receivers take priority: if any exist, the action must be remove
                    // or change format. With only digital receivers, the user must explicitly
                    // choose to keep metadata.
                    if ((receiverTypes &
                         ExternalReceiverTypes.ExternalReceiver) ==
                        ExternalReceiverTypes.ExternalReceiver)
                    {
                        ExecuteMetadataRemoverAction(args,
                            dossierNodeId);
                    }
                    else if ((receiverTypes &
                              ExternalReceiverTypes.ExternalTrustedReceiver) ==
                             ExternalReceiverTypes.ExternalTrustedReceiver)
                    {
                        // Trusted-only receivers need an explicit UseMetaData choice; null args or
                        // any other action asks the client again through the exception.
                        if (args == null ||
                            args.Action != MetadataRemoverAction
                                .UseMetaData)
                            throw new
                                MetadataRemoverException
                                {
                                    ExternalReceiverType =
                                        ExternalReceiverTypes
                                            .ExternalTrustedReceiver
                                };
                    }
                }
            }
        }

        /// <summary>
        /// Null args or an action other than remove or change format raises the exception that asks
        /// the client to choose. Change format saves the options. Remove needs no action here,
        /// because removal happens later during the send.
        /// </summary>
        private void ExecuteMetadataRemoverAction
            (MetadataRemoverCheckArgs args,
                long dossierNodeId
            )
        {
            // Null args means the client has not chosen yet, so the exception carries the ordinary
            // external receiver type.
            if (args == null)
            {
                throw new
                    MetadataRemoverException
                    {
                        ExternalReceiverType =
                            ExternalReceiverTypes.ExternalReceiver
                    };
            }

            // Replacing format options stores the chosen formats for the dossier and lets the send
            // continue.
            if (args.Action == MetadataRemoverAction.ReplaceFormatOptions)
            {
                DossierMailService.SaveFormatOptions(dossierNodeId,
                    args.FormatOptions);
            }
            else if (args.Action != MetadataRemoverAction.RemoveMetaData)
            {
                throw new
                    MetadataRemoverException
                    {
                        ExternalReceiverType =
                            ExternalReceiverTypes.ExternalReceiver
                    };
            }
        }

        /// <summary>
        /// Builds one HTML merge per dossier and, when a report dossier is given, turns them into a
        /// single PDF document on it. Nothing is done when no report is requested. A pre-deletion
        /// report needs a target dossier.
        /// </summary>
        public void GenerateReportForDeletedDossiers(
            List<long> dossierIds,
            bool createCleaningListReport,
            long? reportDossierNodeId,
            string deleteReason,
            bool initiatedFromCleaningLists,
            bool isPreDelete,
            Hashtable mergeDataTable = null
            )
        {
            // Without a requested report nothing happens, not even the dossier reads or the merge.
            if (!createCleaningListReport)
                return;

            // A post-deletion call may omit the report dossier; the HTML is then still merged, but
            // no PDF document is created.
            if (isPreDelete && !reportDossierNodeId.HasValue)
                throw new MissingResourceException();

            //under autodeletion we need to impersonate as System since we cannot change the nodelock value
            //when the lock was not set by the logged in user
            bool runWithoutAccessControl = initiatedFromCleaningLists && CurrentUserInfo.HasTrustCode(TrustCodes.CanUseCleaningListsWithExtraAccess);

            // Keyed by dossier id; Add throws if the same id appears twice in dossierIds.
            Dictionary<long, Hashtable> dossierWithMergeData = new Dictionary<long, Hashtable>();

            foreach (var item in dossierIds)
            {
                //if the dossier was deleted in a non undoable way then the mergedata has already been extracted.
                if (mergeDataTable != null && mergeDataTable.ContainsKey(item))
                    dossierWithMergeData.Add(item, mergeDataTable[item] as Hashtable);
                else
                {
                    // Read through ProtectedRead, as the system user when the extra cleaning-list
                    // access applies and as the current user otherwise.
                    var dossier = runWithoutAccessControl ?
                        Session.Impersonate(
                        EmployeeHandler.GetSystemUser(),
                        () => DossierHandler.ProtectedRead(item, true))
                        : DossierHandler.ProtectedRead(item, true);

                    var args = new DeleteDossierArgs
                    {
                        DossierNodeId = dossier.NodeId,
                        GenerateReportForDeletedItems = createCleaningListReport,
                        ReportNodeId = reportDossierNodeId,
                        DeleteReason = deleteReason
                    };

                    // Builds the report DTO and, with normal access, runs the delete checks
                    // without deleting anything.
                    var dto = UpdateDTOWithDeletionReasons(runWithoutAccessControl, dossier);

                    // The merge data for each dossier is stored under its id for the HTML merge
                    // below.
                    dossierWithMergeData.Add(item, ExtractMergedataForDossier(dossier, args.DeleteReason, dto));
                }
            }

            // The same merge data gives a different template for pre-deletion and post-deletion
            // reports.
            var templateName = isPreDelete ? "DossierPreDeletionTemplate" : "DossierDeletedTemplate";

            // Collects the merged HTML of every dossier into one document body.
            StringBuilder sb = new StringBuilder();

            foreach (var item in dossierWithMergeData)
            {
                // Each dossier's hashtable is merged into the chosen template from the case
                // template folder; the texts are joined with a line break between them.
                string text = HtmlMerge.Merge(
                    "d",
                    item.Value,
                    templateName,
                    "ProcessPage",
                    F2HtmlTemplateHandler.CaseTemplateDir);
                sb.Append(text);
                sb.AppendLine();
            }

            if (reportDossierNodeId.HasValue)
            {
                string tmpPdfPath = null;
                byte[] pdfBytes = null;

                try
                {
                    // Renders the whole body to one temporary PDF file in a single conversion.
                    tmpPdfPath = HtmlToPdfConverter.ConvertHtmlToPdfFile(
                        sb.ToString(),
                        F2HtmlTemplateHandler.CaseTemplateDir
                    );
                    // The bytes are read before the finally block deletes the temporary file. A
                    // failed delete is only logged, so the report is still created.
                    pdfBytes = File.ReadAllBytes(tmpPdfPath);
                }
                finally
                {
                    try
                    {
                        // A blank path means the conversion returned none, so there is nothing to
                        // delete.
                        if (!string.IsNullOrWhiteSpace(tmpPdfPath)) File.Delete(tmpPdfPath);
                    }
                    catch (IOException exception)
                    {
                        Logger.Warn(exception.Message, exception);
                    }
                }

                // The PDF document is created as the current user, named with a localized report
                // title.
                var document =
                    new Document(
                        CurrentUserInfo.Login,
                        CurrentUserInfo.StaffId
                    );
                document.Name =
                    _("Report for deletion of dossiers");
                document.FileExtension = ".pdf";

                // The MD5 is computed from the same bytes read back from the temporary file.
                DocHandler.CreateDocument(
                    document,
                    pdfBytes,
                    Document.ContentMd5(pdfBytes),
                    reportDossierNodeId.Value,
                    CurrentUserInfo);

                Logger.Debug("Report document for cleaning lists created");

                // The report dossier goes into the inbox of the current user.
                new DossierLocationService().AddDossierToInbox(reportDossierNodeId.Value, ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserId, null);
            }
        }

        /// <summary>
        /// Reads the dossier with the lock, builds args for its delivery type and runs the
        /// synchronous send, with metadata removal allowed and the queue id dropped.
        /// </summary>
        public SendDossierResult SendDossier(long dossierNodeId,
         bool dossierWasJustCreated) => SendDossier<SendDossierResult>(dossierNodeId, dossierWasJustCreated, (args, dossier) => SendDossier(args, dossier));

        /// <summary>
        /// A first pass: metadata may still need removal, so this call can queue the send and
        /// return null.
        /// </summary>
        public SendDossierResult SendDossier(SendWithCheckArgs args, F2Dossier dossier = null) => SendDossier(args, out var _, true, false, dossier);

        /// <summary>
        /// Reads the dossier and builds the send args for its delivery type, then hands both to send.
        /// </summary>
        private T SendDossier<T>(long dossierNodeId, bool dossierWasJustCreated, Func<SendWithCheckArgs, F2Dossier, T> send)
        {
            // Read with the lock; a missing dossier throws before any args are built.
            var dossier = ReadDossierThrows(dossierNodeId, true);
            var args = GetSendArgs(dossier);
            // Overwrites the false value that GetSendArgs passed for the delivery types that take
            // it.
            args.DossierWasJustCreated = dossierWasJustCreated;
            return send(args, dossier);
        }

        /// <summary>
        /// Sends a dossier through the service chosen by its delivery type. When Office metadata
        /// must be stripped for external receivers, the send is queued instead, the queue id comes
        /// back through the out parameter and the method returns null. On any failure the
        /// transaction is rolled back, a node info entry and an inbox push message are written in a
        /// fresh transaction, and the exception is rethrown.
        /// </summary>
        public SendDossierResult SendDossier(SendWithCheckArgs args, out int? officeMetadataRemoverQueueId, bool removeMetadata = true, bool metadataHaveBeenRemoved = false, F2Dossier dossier = null)
        {
            Condition.Requires(args, nameof(args)).IsNotNull();

            // Access restriction handling for the sender and recipients runs before every other
            // check here.
            AccessRestrictionHelpService.CheckAndHandleAccessRestrictionAccessForSenderAndRecipients(
                args.DossierNodeId,
                args.PartiesWithoutAccessArgs
            );

            // The metadata check is skipped for quick mails and for a second pass after metadata
            // has been removed, because that pass already went through this check.
            if (LicenseService.LicenseInformation.OfficeMetaDataRemoverLicensed &&
                !metadataHaveBeenRemoved && !args.IsQuickMail)
                CheckAndHandleMetadataRemoverOnSend(
                    args.DossierNodeId,
                    args.MetadataRemoverArgs
                );

            // Assigned after the metadata check so that every return path below leaves the out
            // parameter set, including the early null return.
            officeMetadataRemoverQueueId = null;

            // An editor entry on the dossier's key stops the send at this point, before the
            // dossier is read.
            var dossierLockedForEditResult =
                IsDossierLockedForEdit(args.DossierNodeId);

            if (dossierLockedForEditResult.IsLockedForEdit)
                throw new ValidationException(
                    _("{0} is currently editing the dossier and therefore it cannot be sent.",
                        dossierLockedForEditResult.EditorInfo.UserName)
                );

            // A dossier passed in by the caller is used as is, so it must have been read with the
            // lock already held.
            dossier = dossier ?? DossierHandler.Read(args.DossierNodeId, true) ?? throw new UIApplicationException(
                _("The requisition cannot be sent because there is no read access to the dossier")
            );
            // This check runs before the try block, so a missing dossier document leaves no node
            // info, no inbox message and no rollback.
            AssertDossierDocumentExist(dossier);

            // Titles of visible child documents that are legal digital mail attachments; only the
            // service validation below uses them.
            var attachedDocumentTitles = DocHandler
                .GetNoneHiddenChildrenDocuments(dossier.NodeId, false, CurrentUserInfo).Where(d => DigitalMailDispatchArgs.IsLegalDigitalMailAttachmentType(d)).Select(d => d.Title).ToList();

            // Stays 0 on the resumed path, where the distribution-list comparison does not run.
            var partyReceiversAdded = 0;
            SenderAndReceivers senderAndReceivers;

            try
            {
                // When metadataHaveBeenRemoved is true this is a resumed send after removal, so
                // the user-facing validations were already passed on the first call and only the
                // sender and receiver lists are re-read.
                if (!metadataHaveBeenRemoved)
                {
                    // None means no delivery channel was picked, so no service could be chosen
                    // below.
                    if (dossier.DeliveryType == DeliveryTypes.None)
                        throw new ValidationException(
                            "The dossier cannot be sent because delivery type was not been set."
                        );

                    // Default titles are refused unless the setting allows them.
                    if (!DossierAppSettings
                            .AllowDefaultDossierTitleOnSaveAndSend &&
                        DossierHandler
                            .IsDefaultDossierTitle(dossier.Title))
                    {
                        throw new ValidationException(
                            _("Cannot send dossier with default title: '{0}'",
                                dossier.Title));
                    }

                    // Only dossiers on a case are checked for a closed case.
                    if (dossier.IsOnCase)
                        if (DossierHandler
                            .BlockOperationBecauseCaseIsClosed(
                                dossier))
                            throw new ValidationException(
                                _("The dossier cannot be sent because it belongs to a closed case.")
                            );

                    // The unfinished approval warning applies only with this setting on; an
                    // approved or cancelled process passes.
                    if (ApprovalProcessAppSettings
                            .ShowWarningIfTryingToSendDossierWithUnfinishedApprovalProcess
                            .Value)
                    {
                        if (dossier.HasApprovalProcess &&
                            (!dossier.ApprovalProcessApproved &&
                             !dossier.ApprovalProcessCancelled))
                        {
                            var message = _("There's an unfinished approval process on the dossier. Are you sure want to send it?");
                            // The MD5 of the localized warning text acts as a confirmation token.
                            // The client resends it in
                            // UnfinishedApprovalProcess_ExceptionOverrideMD5 once the user
                            // accepts. If the message text or language changes, the hash changes
                            // and the user is asked again.
                            var md5 = MD5.CalculateMD5String(message);

                            // Example: the first call carries no override hash, so it throws with
                            // the hash; the client resends it, and the second call passes this
                            // check.
                            if (md5 !=
                                args.UnfinishedApprovalProcess_ExceptionOverrideMD5)
                            {
                                throw new UserInteractionException(message)
                                {
                                    MD5 = md5
                                };
                            }
                        }
                    }

                    // The current user's own editor entry on the dossier itself does not block
                    // sending. Any other user, or any other related node being edited, does.
                    var hasDocumentEditors =
                        new DocumentEditorsService()
                            .GetAllRelatedDocumentEditors(args
                                .DossierNodeId)
                            .Any(doc =>
                                doc.UserId !=
                                CurrentUserInfo.StaffId ||
                                doc.NodeId != args.DossierNodeId
                            );

                    // Any other user's editor entry, or an entry on another related node, stops
                    // the send.
                    if (hasDocumentEditors)
                        throw new ValidationException(
                            _("Your action could not be completed because the dossier has open documents.")
                        );

                    // Returns how many receivers were created from distribution lists. This count
                    // is compared below to tell an empty receiver list apart from one filled only
                    // by expanding empty lists.
                    partyReceiversAdded = EsdhPartyHandler
                        .CreateReceiversForDistributionLists(
                            dossier,
                            EsdhPartyHandler.UpdateDossierNodeAccesAction
                                .UpdateDossierNodeAccessHandledByMe,
                            true,
                            CurrentUserInfo
                        );

                    // Read after the distribution lists are expanded, so the receivers just
                    // created are counted.
                    senderAndReceivers = DossierHandler.GetAllSendersAndReceivers(args.DossierNodeId);


                    // The sender must be one the current user is allowed to send as for this
                    // dossier.
                    if (!EsdhPartyHandler.CanSetSenderTo(senderAndReceivers.Sender, args.DossierNodeId))
                    {
                        CannotSetSenderToDesired?.Invoke(this, new EventArgs());
                        throw new ValidationException(
                            new PropertyError(
                                "Sender",
                                FormatedString.FromLocalized(_("You cannot send as the specified sender. Try changing the sender.")))
                            );
                    }

                    // Checked before the distribution-list test, so zero receivers with zero added
                    // gets this message, not the distribution-list one.
                    if (senderAndReceivers.AllReceivers.Count == 0)
                        throw new ValidationException(
                            new PropertyError(
                                "Receivers",
                                FormatedString.FromLocalized(_("This mail has no receivers.")))
                        );

                    // If every receiver came from a distribution list and the count equals what
                    // was just added, no real receiver was chosen. For example, 3 receivers of
                    // which 3 were added from lists gives the distribution list error.
                    if (senderAndReceivers.AllReceivers.Count ==
                        partyReceiversAdded)
                        throw new ValidationException(
                            new PropertyError(
                                "Receivers",
                                FormatedString.FromLocalized(_("This mail has no receivers. This is due to your distribution lists being empty.")))
                        );

                    // Only internal receivers must be active; an inactive external receiver does
                    // not block the send.
                    if (senderAndReceivers.AllReceivers.Any(r =>
                            !r.IsExternal && !r.PartyActive))
                        throw new ValidationException(
                            _("The dossier cannot be sent, as there are inactive recipients.")
                        );
                    // Business rules run after the party checks, so party errors are reported
                    // first.
                    DossierHandler.CanSendDossier(dossier).ThrowIfCannot();

                    // The security group check is skipped for private dossiers.
                    if (!dossier.IsPrivate)
                        CheckReceiversForSecurityGroups(senderAndReceivers.AllReceivers, dossier);

                    // Runs for private dossiers too, unlike the security group check just above.
                    CheckReceiversBeingTeamMembers(senderAndReceivers.AllReceivers);
                }
                else
                    senderAndReceivers =
                        DossierHandler.GetAllSendersAndReceivers(
                            args.DossierNodeId);

                // Worked out on both paths. The result drives both the metadata queueing below and
                // the document type set on send.
                var hasExternalReceiver = EsdhPartyHandler.HasExternalReceiver(
                    senderAndReceivers.AllReceivers,
                    CurrentUserInfo.AuthorityId,
                    null, true, CurrentUserInfo
                );

                // SMS, Export and any unlisted type throw NotImplementedException inside the try
                // block, so the catch below records them as a failed send.
                ISendDossierService service;
                switch (dossier.DeliveryType)
                {
                    case DeliveryTypes.SMS:
                        throw new NotImplementedException();
                    case DeliveryTypes.DigitalMail:
                        service =
                            new DigitalMailService(null);
                        break;
                    case DeliveryTypes.DistributedRequisition:
                    case DeliveryTypes.DistributedRequisitionAnswer:
                        service = new RequisitionService();
                        break;
                    case DeliveryTypes.Export:
                        throw new NotImplementedException();
                    case DeliveryTypes.OutputManager:
                        service =
                            new OutputManagerService();
                        break;
                    case DeliveryTypes.M4Mail:
                        // The M4Mail service is resolved from the container, while the other
                        // services are either created here or taken from a cached property.
                        service = M4MailService;
                        break;
                    case DeliveryTypes.NgDP:
                        service = new SendNgDPService();
                        break;
                    case DeliveryTypes.Email:
                        service =
                            DossierMailService;
                        break;
                    default:
                        throw new NotImplementedException();
                }

                // The service checks the dossier, parties and attachment titles before any sent
                // field is set. After it passes, the dossier is marked read for the current user
                // and that user's old SendDossierFailed info is removed.
                service.ValidateForSend(new ValidateForSendArgs
                {
                    SendWithCheckArgs = args,
                    Dossier = dossier,
                    SenderAndReceivers = senderAndReceivers,
                    AttachedDocumentTitles = attachedDocumentTitles
                });

                //Reset unread statuses
                DossierUnreadHandler
                    .MarkDossierAsReadOrUnreadForCurrentUser(dossier.NodeId,
                        UnreadStatus.Read,
                        !args.DossierWasJustCreated
                    );

                //clean node info entries
                NodeInfoHandler.DeleteNodeInfoForNode(dossier.NodeId,
                    CurrentUserId,
                    NodeInfoTypes.SendDossierFailed
                );

                // removeMetadata false bypasses the metadata queue entirely. The queued background
                // job uses this path when it resends after stripping.
                if (removeMetadata)
                {
                    // The licence and the user's default attachment format are read whenever
                    // removeMetadata is true, even when the remover is not licensed.
                    var officeMetaDataRemoverLicensed =
                        LicenseService.LicenseInformation
                            .OfficeMetaDataRemoverLicensed;

                    var formatOption = UserSettingsHandler
                        .GetSettingsForUser().DossierDefaultAttachementFormat;

                    var officeMetaDataRemoverIsNecessary = false;
                    // Without a licence the attachments are not inspected, and the flag stays
                    // false.
                    if (officeMetaDataRemoverLicensed)
                        officeMetaDataRemoverIsNecessary =
                            OfficeMetadataRemoverService
                                .HasOfficeAttachmentsThatNeedstoBeCleaned(
                                    args.DossierNodeId,
                                    formatOption
                                );

                    // All four conditions are needed to queue. Example: licensed and cleaning
                    // needed, but only internal receivers, so the send goes on directly.
                    if (officeMetaDataRemoverLicensed &&
                        !metadataHaveBeenRemoved &&
                        officeMetaDataRemoverIsNecessary &&
                        hasExternalReceiver
                       )
                    {
                        // The queue entry stores the send args and has sendAfterRemoval set, so
                        // the actual dispatch happens later. Returning null here means nothing
                        // below runs: the dossier is not marked sent and UpdateAndSend is not
                        // called.
                        officeMetadataRemoverQueueId =
                            OfficeMetaDataRemoverQueueHandler.Create(
                                dossier.NodeId,
                                CurrentUserInfo.StaffId,
                                (int) CurrentUserInfo.OrganizationId,
                                sendDossierAfterMetaDataRemoved: true,
                                args.CloseDossier,
                                formatOption,
                                args);
                        return null;
                    }
                }

                // Reached only when the send was not queued; hidden files are synced into the HTML
                // documents before dispatch.
                DossierHandler.SyncHiddenFilesToHtmlDocuments(args.DossierNodeId);

                // The dossier type comes from the chosen service and picks the date rule below.
                dossier.DossierType = service.DossierType;

                dossier.DispatchStatus = DispatchStatus.None;
                // Local server time from DateTime.Now; the date rule below copies it into
                // DossierDate.
                dossier.MailSendDate = DateTime.Now;

                // A requisition keeps an existing DossierDate and only gets the send date when
                // none is set. A letter gets the send date only when no output manager delay is
                // configured. Every other type always gets the send date.
                switch (dossier.DossierType)
                {
                    case DossierTypes.Requisition:
                        if (dossier.MailSendDate != null &&
                            !dossier.DossierDate.HasValue)
                        {
                            dossier.DossierDate =
                                dossier.MailSendDate;
                        }

                        break;

                    case DossierTypes.SendOutputManager:
                        if (!OutputManagerAppSettings
                                .DelayConfigured)
                        {
                            dossier.DossierDate =
                                dossier.MailSendDate;
                        }

                        break;

                    default:
                        dossier.DossierDate = dossier.MailSendDate;
                        break;
                }

                // The dossier closes only when the args ask for it, while the documents lock below
                // is set on every send.
                if (args.CloseDossier)
                    dossier.Status = DossierStatusTypes.Closed;
                // Records the title at send time, before it can be changed later.
                dossier.OriginalTitle = dossier.Title;

                dossier.DocumentsLocked = true;
                // Any external receiver makes the document type Letter; only internal receivers
                // make it Memo.
                dossier.DocumentType =
                    hasExternalReceiver
                        ? F2Dossier.DocumentTypes.Outbound
                        : F2Dossier.DocumentTypes.Internal;

                // The dossier this one replies to, and the one it forwards, each get a modified
                // event; this dossier itself gets the sent event below.
                if (dossier.ReplyToDossier.HasValue)
                    PrivaVia.Utility.DomainEvents.Raise(
                        new DossierModifiedDomainEvent(
                            CurrentUserInfo,
                            dossier.ReplyToDossier.Value
                        )
                    );

                if (dossier.ForwardOfDossier.HasValue)
                    PrivaVia.Utility.DomainEvents.Raise(
                        new DossierModifiedDomainEvent(
                            CurrentUserInfo,
                            dossier.ForwardOfDossier.Value
                        )
                    );

                PrivaVia.Utility.DomainEvents.Raise(
                    new DossierSentDomainEvent(CurrentUserInfo,
                        dossier.NodeId)
                );

                // Log domain Event
                DossierSentEventLogHandler
                    .Create(
                        new DossierSentEventLog(
                            dossier.NodeId
                        )
                    );

                // The service dispatches with the prepared dossier and the sender and receiver
                // lists read earlier; a null result becomes an empty SendDossierResult.
                var result = service.UpdateAndSend(args, dossier,
                    senderAndReceivers);

                // The dossier is persisted after UpdateAndSend so the fields set above are saved
                // together with whatever the service changed. If UpdateAndSend throws, the catch
                // block rolls them back.
                DossierHandler.UpdateInternal(dossier, null, null, null, null, false, false, null);

                return result ?? new SendDossierResult();
            }
            catch (Exception ex)
            {
                // The rollback throws away every change made by this send, so the failure info
                // below is written in its own transaction and would otherwise be rolled back with
                // them.
                var dbHandler = new DBHandler();
                var hadTransaction = dbHandler.HasTransaction();
                dbHandler.Rollback();

                try
                {
                    // With a global connection, no transaction is started or committed here; the
                    // writes below go through that connection as it is.
                    if (!DBHandler.UseGlobalConnection)
                        dbHandler.StartTransactionWithCurrentIsolationLevel();

                    // The dossier is read again because the failed send may have removed it or
                    // access to it. Node info and the inbox entry are only added when it still
                    // exists.
                    if (DossierHandler.Read(dossier.NodeId, false) != null)
                    {
                        // A UserInteractionException is a confirmation prompt, not a failed send,
                        // so no failure node info is recorded for it. The dossier is still put
                        // back into the inbox.
                        if (!(ex is UserInteractionException))
                        {
                            // Node info gets the busy text for a deadlock or timeout, and the
                            // exception's own message for anything else.
                            GetUserFriendlyExceptionMessage(ex)
                                .OnSuccess(exMessage =>
                                    DossierHandler.AddNodeInfoForSendDossier(
                                        args.DossierNodeId,
                                        exMessage,
                                        nameof(SendDossier)))
                                .OnFailure(failure =>
                                    DossierHandler.AddNodeInfoForSendDossier(
                                        args.DossierNodeId,
                                        __(ex.Message),
                                        nameof(SendDossier)));
                        }

                        var userId = UserHandler.GetUserId(CurrentUserInfo);
                        // The origin is the namespace, class name and method name joined without
                        // separators.
                        var notificationOrigin = typeof(DossierService).Namespace + nameof(DossierService) + MethodBase.GetCurrentMethod().Name;

                        // The dossier is put back into the user's inbox with a push message built
                        // from the exception message.
                        new DossierLocationService().AddDossierToInbox(
                            dossier.NodeId,
                            userId,
                            PushNotificationsHandler.CreateDossierPushMessage(dossier, ex.Message, notificationOrigin),
                            false);
                    }

                    if (!DBHandler.UseGlobalConnection)
                        dbHandler.Commit();
                }
                catch (Exception exception)
                {
                    // A failure while recording the failure is only logged, so the original
                    // exception still propagates.
                    Logger.Error(exception.Message, exception);
                }

                // A transaction that existed before the call is restarted, so the caller's later
                // Commit or Rollback still has a transaction to act on.
                if (hadTransaction)
                    dbHandler.StartTransactionWithCurrentIsolationLevel();

                // A bare throw keeps the original exception and its stack trace.
                throw;
            }
        }

        /// <summary>
        /// Only deadlocks and timeouts become a friendly "busy" message. A failure result tells the
        /// caller to fall back to the raw exception message.
        /// </summary>
        private static Result<LazyLocalizedString> GetUserFriendlyExceptionMessage(Exception ex)
        {
            // Anything that is not an SqlException fails at once, so the caller uses the raw
            // message.
            if (!(ex is SqlException))
                return Result.Failure<LazyLocalizedString>(new PrivaVia.Functional.Error("Exception isn't an SqlException"));

            // Deadlocks and timeouts are mapped to the same busy message.
            if (DBHandler.IsDeadlockException(ex) || DBHandler.IsTimeoutExpiredException(ex))
                return Result.Ok(__("The database is currently busy. Please try again later. Contact your system administrator if the problem persists."));

            return Result.Failure<LazyLocalizedString>(new PrivaVia.Functional.Error("SqlException isn't a deadlock or timeout exception"));
        }

        /// <summary>
        /// The MetadataRemoverArgs are preset to RemoveMetaData, so a newly created dossier passes
        /// the metadata check without asking the user.
        /// </summary>
        public void NewSendDossierAndMoveToArchive(F2Dossier newlyCreatedDossier)
        {
            // DossierWasJustCreated keeps the value GetSendArgs gave it.
            var args = GetSendArgs(newlyCreatedDossier);
            args.MetadataRemoverArgs = new MetadataRemoverCheckArgs
            {
                Action = MetadataRemoverAction.RemoveMetaData
            };

            // Uses the bus-based send path, not SendDossier.
            NewSendDossier(args);

            // After sending, the dossier is moved to the current user's inbox location, not the
            // archive.
            DossierLocationHandler.MoveDossierLocation(
                newlyCreatedDossier.NodeId,
                CurrentUserId,
                DossierLocation.Locations.Inbox);
        }

        public void NewSendDossier(long dossierNodeId, bool dossierWasJustCreated)
        {
            // Reuses the read and the args building of the synchronous entry; the true return only
            // satisfies the generic helper.
            SendDossier<bool>(dossierNodeId, dossierWasJustCreated, (args, dossier) =>
            {
                NewSendDossier(args, dossier);
                return true;
            });
        }

        /// <summary>
        /// Newer send path. It validates, marks the dossier sent, puts it in the outbox and hands
        /// the actual dispatch to a bus command. Unlike SendDossier, it has no rollback or failure
        /// node info here.
        /// </summary>
        public void NewSendDossier(SendWithCheckArgs args, F2Dossier dossier = null)
        {
            Condition.Requires(args, nameof(args)).IsNotNull();

            // Read first: unlike SendDossier, the access restriction check here takes the dossier
            // object rather than its id.
            dossier = dossier ?? DossierHandler.Read(args.DossierNodeId, true) ?? throw new UIApplicationException(
                _("The requisition cannot be sent because there is no read access to the dossier")
            );

            AccessRestrictionHelpService.CheckAndHandleAccessRestrictionAccessForSenderAndRecipients(
                dossier,
                args.PartiesWithoutAccessArgs
            );

            // Unlike SendDossier, the metadata check always runs here when licensed; there is no
            // quick mail or already-removed bypass.
            if (LicenseService.LicenseInformation.OfficeMetaDataRemoverLicensed)
                CheckAndHandleMetadataRemoverOnSend(
                    args.DossierNodeId,
                    args.MetadataRemoverArgs
                );

            // Edit entries on the dossier block the send, as in SendDossier.
            var dossierLockedForEditResult =
                IsDossierLockedForEdit(args.DossierNodeId);

            if (dossierLockedForEditResult.IsLockedForEdit)
                throw new ValidationException(
                    _("{0} is currently editing the dossier and therefore it cannot be sent.",
                        dossierLockedForEditResult.EditorInfo.UserName)
                );

            AssertDossierDocumentExist(dossier);

            // From here the checks repeat the first pass of SendDossier in the same order, but
            // outside any try block, so a failure leaves no node info entry.
            if (dossier.DeliveryType == DeliveryTypes.None)
                throw new ValidationException(
                    "The dossier cannot be sent because delivery type was not been set."
                );

            if (!DossierAppSettings
                    .AllowDefaultDossierTitleOnSaveAndSend &&
                DossierHandler
                    .IsDefaultDossierTitle(dossier.Title))
            {
                throw new ValidationException(
                    _("Cannot send dossier with default title: '{0}'",
                        dossier.Title));
            }

            if (dossier.IsOnCase &&
                DossierHandler.BlockOperationBecauseCaseIsClosed(dossier))
                throw new ValidationException(
                    _("The dossier cannot be sent because it belongs to a closed case.")
                );

            if (ApprovalProcessAppSettings
                    .ShowWarningIfTryingToSendDossierWithUnfinishedApprovalProcess
                    .Value)
            {
                if (dossier.HasApprovalProcess &&
                    (!dossier.ApprovalProcessApproved &&
                     !dossier.ApprovalProcessCancelled))
                {
                    var message = _("There's an unfinished approval process on the dossier. Are you sure want to send it?");
                    var md5 = MD5.CalculateMD5String(message);

                    if (md5 !=
                        args.UnfinishedApprovalProcess_ExceptionOverrideMD5)
                    {
                        throw new UserInteractionException(message)
                        {
                            MD5 = md5
                        };
                    }
                }
            }

            // Expanding the distribution lists writes receivers before the counts are compared
            // below.
            var partyReceiversAdded = EsdhPartyHandler
                .CreateReceiversForDistributionLists(
                    dossier,
                    EsdhPartyHandler.UpdateDossierNodeAccesAction
                        .UpdateDossierNodeAccessHandledByMe,
                    true,
                    CurrentUserInfo
                );

            var senderAndReceivers = DossierHandler.GetAllSendersAndReceivers(args.DossierNodeId);

            if (!EsdhPartyHandler.CanSetSenderTo(senderAndReceivers.Sender, args.DossierNodeId))
            {
                CannotSetSenderToDesired?.Invoke(this, new EventArgs());
                throw new ValidationException(
                    new PropertyError(
                        "Sender",
                        FormatedString.FromLocalized(_("You cannot send as the specified sender. Try changing the sender.")))
                );
            }

            if (senderAndReceivers.AllReceivers.Count == 0)
                throw new ValidationException(
                    new PropertyError(
                        "Receivers",
                        FormatedString.FromLocalized(_("This mail has no receivers.")))
                );

            if (senderAndReceivers.AllReceivers.Count ==
                partyReceiversAdded)
                throw new ValidationException(
                    new PropertyError(
                        "Receivers",
                        FormatedString.FromLocalized(_("This mail has no receivers. This is due to your distribution lists being empty.")))
                );

            if (senderAndReceivers.AllReceivers.Any(r =>
                    !r.IsExternal && !r.PartyActive))
                throw new ValidationException(
                    _("The dossier cannot be sent, as there are inactive recipients.")
                );

            // Business rules run after the party checks here as well.
            DossierHandler.CanSendDossier(dossier).ThrowIfCannot();

            if (!dossier.IsPrivate)
                CheckReceiversForSecurityGroups(senderAndReceivers.AllReceivers, dossier);

            CheckReceiversBeingTeamMembers(senderAndReceivers.AllReceivers);

            var attachedDocumentTitles = DocHandler
                .GetNoneHiddenChildrenDocuments(dossier.NodeId, false, CurrentUserInfo).Where(d => DigitalMailDispatchArgs.IsLegalDigitalMailAttachmentType(d)).Select(d => d.Title).ToList();

            // The resolver picks the service by delivery type instead of the switch in
            // SendDossier; the service must support stepwise dispatch.
            IStepwiseDispatchService service =
                SendDossierServiceResolver.Resolve(dossier.DeliveryType);

            // The service validation comes after the attachment titles are collected; afterwards
            // unread status and failure info are reset as in SendDossier.
            service.ValidateForSend(new ValidateForSendArgs
            {
                SendWithCheckArgs = args,
                Dossier = dossier,
                SenderAndReceivers = senderAndReceivers,
                AttachedDocumentTitles = attachedDocumentTitles
            });

            //Reset unread statuses
            DossierUnreadHandler
                .MarkDossierAsReadOrUnreadForCurrentUser(dossier.NodeId,
                    UnreadStatus.Read,
                    !args.DossierWasJustCreated
                );

            //clean node info entries
            NodeInfoHandler.DeleteNodeInfoForNode(dossier.NodeId,
                CurrentUserId,
                NodeInfoTypes.SendDossierFailed
            );

            // Hidden files are synced before the external receiver check, with no queueing step in
            // between.
            DossierHandler.SyncHiddenFilesToHtmlDocuments(args.DossierNodeId);

            // The external receiver flag feeds MarkAsSent and the choice of bus command below.
            var hasExternalReceiver = EsdhPartyHandler.HasExternalReceiver(
                senderAndReceivers.AllReceivers,
                CurrentUserInfo.AuthorityId,
                null, true, CurrentUserInfo
            );

            // MarkAsSent takes over the status, date and document type changes that SendDossier
            // makes inline.
            dossier.MarkAsSent(service.DossierType, args.CloseDossier, hasExternalReceiver);

            if (dossier.ReplyToDossier.HasValue)
                PrivaVia.Utility.DomainEvents.Raise(
                    new DossierModifiedDomainEvent(
                        CurrentUserInfo,
                        dossier.ReplyToDossier.Value
                    )
                );

            if (dossier.ForwardOfDossier.HasValue)
                PrivaVia.Utility.DomainEvents.Raise(
                    new DossierModifiedDomainEvent(
                        CurrentUserInfo,
                        dossier.ForwardOfDossier.Value
                    )
                );

            // Log domain Event
            DossierSentEventLogHandler
                .Create(
                    new DossierSentEventLog(
                        dossier.NodeId
                    )
                );

            // The outbox location is added before the bus command goes out.
            DossierLocationService.AddDossierToOutbox(dossier.NodeId, CurrentUserId);

            // The dossier is updated before the bus command is sent, so the dispatch handler sees
            // the prepared state.
            service.UpdateBeforeSend(args, dossier);

            // Only the command variant differs by whether metadata removal is used. The user's
            // default attachment format is passed only to the removal variant.
            if (OfficeMetadataRemoverService.UseOfficeMetadataRemover(dossier.NodeId, hasExternalReceiver))
            {
                // OrganizationId.Value requires the current user to belong to an organization;
                // both log lines and both commands read it.
                Logger.InfoFormat(
                    "Sending '{0}' WithMetaDataRemover with DossierNodeId = {1}, ActingUserStaffId = {2} and ActingUserOrganizationId = {3}",
                    nameof(StartDossierDispatchCommand),
                    dossier.NodeId,
                    CurrentUserInfo.StaffId,
                    CurrentUserInfo.OrganizationId.Value);

                // The removal variant also passes the user's default attachment format.
                Bus.Send(
                    StartDossierDispatchCommand.WithMetadataRemover(
                        dossier.NodeId,
                        CurrentUserInfo.StaffId,
                        CurrentUserInfo.OrganizationId.Value,
                        CurrentUserInfo.UrgentSetDateTime,
                        UserSettingsHandler.GetSettingsForUser().DossierDefaultAttachementFormat));
            }
            else
            {
                Logger.InfoFormat(
                    "Sending '{0}' WithoutMetaDataRemover with DossierNodeId = {1}, ActingUserStaffId = {2} and ActingUserOrganizationId = {3}",
                    nameof(StartDossierDispatchCommand),
                    dossier.NodeId,
                    CurrentUserInfo.StaffId,
                    CurrentUserInfo.OrganizationId.Value);

                Bus.Send(
                    StartDossierDispatchCommand.WithoutMetadataRemover(
                        dossier.NodeId,
                        CurrentUserInfo.StaffId,
                        CurrentUserInfo.OrganizationId.Value,
                        CurrentUserInfo.UrgentSetDateTime));
            }

            // Saved after Bus.Send. ISyncBus sends synchronously, so a failure in the save happens
            // after the command was already sent.
            DossierHandler.UpdateInternal(dossier, null, null, null, null, false, false, null);
        }

        private void AssertDossierDocumentExist(F2Dossier dossier)
        {
            // Only a false flag throws.
            if (dossier.HasDossierDocument == false)
            {
                throw new ValidationException(
                    _("Dossier document does not exist."));
            }
        }

        public void CreateDossierDocument(
            CreateDossierDocumentArgs args)
        {
            // The setting must allow creating a dossier document after the dossier exists.
            if (!DossierAppSettings
                    .CreateDossierDocumentAfterDossierIsCreatedIsVisible)
            {
                throw new ValidationException(
                    _("The dossier document cannot be created because the appsetting 'CreateDossierDocumentAfterDossierIsCreatedIsVisible' is set to false."));
            }

            // Read without the lock.
            var dossier =
                DossierHandler.Read(args.DossierNodeId, false);

            if (dossier == null)
            {
                throw new UIApplicationException(
                    _("The dossier document cannot be created because there is no read access to the dossier.")
                );
            }

            // A dossier that already has a dossier document is refused.
            if (dossier.HasDossierDocument)
            {
                throw new ValidationException(
                    _("Dossier document already exist."));
            }

            // Built with the current user's context, unlike SaveDossier.
            var serverDossierBusinessLogic = new ServerDossierBusinessLogic(dossier, new ServerContextInformation(CurrentUserInfo));

            //Throw if user does not have rights to create document
            var validationResult =
                serverDossierBusinessLogic.CanEditDocumentsWithResult();

            // The rule's own message is preferred over the generic one.
            if (!validationResult.Can)
            {
                throw new ValidationException(
                    !string.IsNullOrWhiteSpace(validationResult.Message)
                        ? validationResult.Message
                        : _("The dossier document can't be edited.")
                );
            }

            DossierHandler.CreateDossierDocument(args);
        }

        /// <summary>
        /// The edit lock begins before the move and ends after it, also when the move throws.
        /// </summary>
        public void MoveDocumentDisplayIndex(
            MoveDcoumentDisplayIndexArgs args,
            bool skipCanExecuteTests)
        {
            // Read through ProtectedRead; its title goes into the locked message.
            var dossier = DossierHandler.ProtectedRead(args.DossierNodeId,
                true);

            // Any existing editor entry refuses the move before this user's entry is added.
            if (IsDossierLockedForEdit(args.DossierNodeId)
                    .IsLockedForEdit)
                throw new AccessDeniedException(
                    _("{0} is locked",
                        dossier.Title), false, false);

            var documentEditLockKey =
                NodeBase.DocumentLockKey(args.DossierNodeId);

            // Registers the current user as editor for the dossier's document lock key;
            // SkipCanExecuteTest is passed through from the caller.
            DocumentEditorsHandler.DocumentEditBegin(
                documentEditLockKey,
                CurrentUserInfo, new CanExecuteTest
                {
                    SkipCanExecuteTest = skipCanExecuteTests
                }
            );

            try
            {
                // Moves the source document to the target's display position.
                EsdhTreeHandler.MoveDisplayIndexTo(args.SourceDocumentNodeId,
                    args.TargetDocumentNodeId, CurrentUserInfo);
            }
            finally
            {
                DocumentEditorsHandler.DocumentEditEnd(
                    documentEditLockKey,
                    CurrentUserInfo
                );
            }

            // Raised after the editor entry is removed, and only when the move did not throw.
            PrivaVia.Utility.DomainEvents.Raise(
                new DossierUpdatedDomainEvent(CurrentUserInfo,
                    dossier));
        }

        public F2Dossier ImportEmlMailToMailBox(
            byte[] content,
            DeliveryTypes deliveryChannel,
            string mailBox,
            bool checkExtraEmails = false
        )
        {
            // A blank mailbox passes here but is rejected by ImportMailsTo, which requires
            // non-whitespace.
            Condition.Requires(content, nameof(content)).IsNotEmpty();
            Condition.Requires(deliveryChannel, nameof(deliveryChannel))
                .Evaluate(d => d == DeliveryTypes.Email || d == DeliveryTypes.M4Mail);
            Condition.Requires(mailBox, nameof(mailBox)).IsNotNull();

            // Parsing as .eml throws ArgumentException for content that does not load.
            var mail = GenerateIMail(content);


            return ImportMailsTo(content, deliveryChannel, mail, mailBox, checkExtraEmails);
        }

        public static ICMMail GenerateIMail(
            byte[] content)
        {
            return GenerateIMail(content, ".eml");
        }

        /// <summary>
        /// Any load error becomes an ArgumentException; the cause is only logged.
        /// </summary>
        public static ICMMail GenerateIMail(
            byte[] content, string extension)
        {
            // The provider is chosen by extension; none found throws ArgumentNullException with
            // the message as the parameter name.
            var provider = CMailProviders.GetFileProvider(extension);
            if (provider == null)
                throw new ArgumentNullException("No provider found for " + extension);

            ICMMail mail = null;
            try
            {
                mail = CMailFileProvider.LoadFromByteArray(provider, content);
            }
            catch (Exception e)
            {
                Logger.Warn("Not valid " + extension + " format", e);
                throw new ArgumentException("Not valid " + extension + " format");
            }

            return mail;
        }

        /// <summary>
        /// Mail import is idempotent per mailbox: the unique id is the mail id plus the mailbox, so
        /// the same mail in two mailboxes gives two dossiers. Without a mail id, duplicates are not
        /// detected.
        /// </summary>
        private F2Dossier ImportMailsTo(
            byte[] content,
            DeliveryTypes deliveryChannel,
            ICMMail mail, string importToMailBox, bool checkExtraEmails = false)
        {
            Condition.Requires(mail, nameof(mail)).IsNotNull();
            Condition.Requires(importToMailBox, nameof(importToMailBox)).IsNotNullOrWhiteSpace();

            // Finds the receiving user for the mailbox and whether it is a unit mailbox; null
            // means unknown.
            var recipientUserInfo = GetRecipientUserInfoFromMailbox(importToMailBox, out var isUnitMail);

            if (checkExtraEmails && recipientUserInfo == null)
            {
                // Shared mailbox lookup needs its own licence and only runs when the normal lookup
                // found nothing.
                if (LicenseService.LicenseInformation.SharedMailboxesLicensed)
                {
                    Logger.Debug("Mailbox not found the normal way. Checking extra emails.");
                    // The extra email account's DocId is used as the organization id.
                    var extraEmailOrgId = this.ExtraEmailsService.GetFromAccount(importToMailBox)?.DocId;
                    if (extraEmailOrgId != null)
                    {
                        // The system user is moved into that organization and its parent
                        // authority, and the mail counts as unit mail.
                        recipientUserInfo = EmployeeHandler.GetSystemUser();
                        recipientUserInfo.OrganizationId = extraEmailOrgId.Value;
                        recipientUserInfo.AuthorityId = EsdhOrganization.GetParentAuthorityOrgId((int)recipientUserInfo.OrganizationId);
                        isUnitMail = true;
                    }
                }
                else
                    Logger.Debug("Skipping check for extra email because of no license.");
            }

            // Still null after both lookups means the mailbox is unknown.
            if (recipientUserInfo == null)
                throw new ValidationException(
                    _("Unknown mailbox: {0}", importToMailBox)
                );

            //We have to impersonate as the receiving user (be it unit or user) so we can later modify the dossier (assign receivers for distribution lists)
            return Session.Impersonate(recipientUserInfo, () =>
            {
                var dossierHandler = new F2DossierHandler();
                // Example: mail id abc imported to mailbox unit1 gives abcunit1; a blank mail id
                // gives null.
                var mailUniqueId = string.IsNullOrWhiteSpace(mail.MailUniqueId) ?
                    null : mail.MailUniqueId + importToMailBox;

                // Without a unique id no earlier import can be found, so the mail is imported
                // again each time.
                var existingMailDossier =
                mailUniqueId != null ?
                ObjectContainer.PrivaViaInstance.Resolve<IExchangeDataService>().MailAlreadyImportedFromExchange(mailUniqueId)
                : (long?)null;

                if (existingMailDossier != null)
                {
                    Logger.DebugFormat(
                        $"We've already imported this mail (entryId='{mail.MailUniqueId}') - skipping"
                    );

                    // Returns the dossier from the earlier import instead of creating another.
                    return dossierHandler.Read(existingMailDossier.Value);
                }

                // The source is recorded as unit or personal mailbox; access uses the mailbox
                // default.
                var nodeId = dossierHandler.ImportMailDossier(new ImportMailDossierArgs(mail,
                        content,
                        isUnitMail ? ImportMailDossierArgs.SourceTypes.UnitMailbox : ImportMailDossierArgs.SourceTypes.PersonalMailbox,
                        null,
                        mailUniqueId, 
                        ImportAccessTypes.UseDefaultForMailbox,
                        deliveryChannel));

                // Read without a lock argument.
                var dossier = dossierHandler.Read(nodeId);

                // Recorded after the dossier exists so a retry finds it above and returns it.
                MarkMailAsImported(dossier, mailUniqueId, mail.MailTypeId);
                
                return dossier;
            });
        }

        private void MarkMailAsImported(DossierBase dossier, string mailUniqueId, string mailTypeId)
        {
            // Stores the dossier id, the unique id and the mail type id; a null unique id is
            // stored as it is.
            ObjectContainer.PrivaViaInstance.Resolve<IExchangeDataService>()
                       .AddExchangeData(new AddExchangeDataArguments()
                       {
                           InsertData = new ExchangeData()
                           {
                               DossierNodeId = dossier.NodeId,
                               MailEntryId = mailUniqueId,
                               MailDocumentType = mailTypeId
                           }
                       });
        }

        public CreateNewDossierFromUploadedMailResult
            CreateNewDossierFromUploadedMail(
                CreateNewDossierFromUploadedMailArgs args
            )
        {
            Condition
                .Requires(args, nameof(args))
                .IsNotNull();

            // Upload content is read by its guid from the upload folder.
            var bytes = FileUtils.ReadUploadedContent(
                args.UploadGuid,
                DocHandlerAppSettings.UploadDir
            );

            // Uploaded mail is always treated as incoming, and a location is created.
            return new CreateNewDossierFromUploadedMailResult(
                CreateNewDossierFromMailContent(
                    args.FileName,
                    Path.GetExtension(args.FileName).ToLower(),
                    bytes,
                    true,
                    args.IsFromPersonalMailBox,
                    args.SimpleEmail,
                    skipCreateLocation: false
                )
            );
        }

        public F2Dossier CreateNewDossierFromFileContent(
            string fileName,
            byte[] content,
            bool isIncomingMail,
            bool isFromPersonalMailBox,
            bool skipCreateLocation = true)
        {
            // Lowercased, so .EML and .eml match; a name without an extension gives an empty
            // string and goes to the default branch.
            var extension = Path.GetExtension(fileName).ToLower();
            switch (extension)
            {
                case ".msg":
                case ".eml":
                    return CreateNewDossierFromMailContent(
                        fileName,
                        extension,
                        content,
                        isIncomingMail,
                        isFromPersonalMailBox,
                        null,
                        skipCreateLocation
                    );

                // Any other file becomes a dossier holding that file as a document.
                default:
                    return CreateNewDossierFromNonMailContent(
                        fileName,
                        content,
                        skipCreateLocation
                    );
            }
        }

        public F2Dossier CreateNewDossierFromMailContent(
            string fileName,
            string extension,
            byte[] content,
            bool isIncomingMail,
            bool isFromPersonalMailBox,
            SimpleEmail simpleEmail,
            bool skipCreateLocation)
        {
            ICMMail mail = null;
            // The mail is parsed from a temporary file, which is deleted when the using block
            // ends.
            using (var tmpFile = new TemporaryFile(
                       folder: null,
                       extension: extension
                   ))
            {
                // The bytes go to a temporary file with the original extension, so the parser sees
                // the right format.
                File.WriteAllBytes(tmpFile.FilePath, content);
                mail = MailFileUtils.GetMailFromFile(tmpFile.FilePath);

                // A null mail ends the import before any dossier exists.
                if (mail == null)
                {
                    throw new InvalidOperationException(
                        "Content provided was not able to produce a valid email, error has been posted in the log just before this exception.");
                }
            }

            // A simple email sent by the client arrives with a compressed body and is decompressed
            // before use.
            if (simpleEmail == null)
                simpleEmail = new SimpleEmail(mail);
            else
                simpleEmail.DecompressBodyText();

            // The wrapper info, when parsed, supplies the title and the source for attachments.
            var secureEmailWrapperInfo =
                DossierHandler.ParseSecureEmailWrapper(mail);

            // Only incoming mail from the secure receive address that also has a parsed wrapper is
            // marked for secure mail. The title then comes from the wrapped original subject.
            var shouldBeMarkedAsForSecureMail =
                isIncomingMail &&
                simpleEmail.From ==
                F2DossierHandler.ReceiveSecureEmailAddress &&
                secureEmailWrapperInfo != null;

            // Example: a wrapped mail with original subject Invoice takes that title even when the
            // outer subject differs.
            var title =
                secureEmailWrapperInfo != null
                    ? secureEmailWrapperInfo.OriginalSubject
                    : simpleEmail.Subject;

            // Empty titles become a localized No subject.
            if (string.IsNullOrEmpty(title))
                title = _("No subject");

            // The access type comes from the current user's imported-mail setting; the delivery
            // type is Email for incoming mail and None otherwise.
            var dossierNodeId = DossierHandler.CreateNewEmptyDossier(
                title,
                null,
                isIncomingMail,
                false,
                isFromPersonalMailBox,
                false,
                new F2UserSettingsService.F2UserSettingsService()
                    .GetSettingsForUser(new
                        GetF2UserSettingsArgs()).ImportedMailsAccessType,
                !isIncomingMail,
                null,
                AttachType
                    .ExcludeDocuments,
                null,
                null,
                null,
                null,
                false,
                null,
                false,
                skipCreateLocation,
                false,
                null,
                false,
                null,
                false,
                isIncomingMail
                    ? DeliveryTypes
                        .Email
                    : DeliveryTypes
                        .None,
                false,
                EsdhPartyHandler.UpdateDossierNodeAccesAction
                    .UpdateDossierNodeAccessHandledByMe,
                false
            );

            // Read with the lock for the updates that follow.
            var dossier =
                DossierHandler.Read(dossierNodeId, true);


            if (isIncomingMail)
            {
                // Only incoming mail is written to LogDB.
                LogDB.WriteCreateDossierFromMail(CurrentUserInfo,
                    dossier.NodeId, "");
            }

            // The mail file itself becomes the dossier's document, marked as secure email when the
            // wrapper conditions hold.
            var dossierDocument = DossierHandler.CreateDocumentForNewDossier(
                fileName: fileName,
                content: content,
                parentNodeId: dossier.NodeId,
                documentTitle: title,
                secureEmail:
                shouldBeMarkedAsForSecureMail,
                isIncommingMail: isIncomingMail,
                language: null
            );

            // Attachment failures do not stop the import; the dossier is only flagged with a
            // document error.
            if (!DossierHandler.CreateDocumentsFromAttachments(mail,
                    dossier.NodeId, secureEmailWrapperInfo, false,
                    MailFileUtils.GetMailFromFile))
                dossier.HasDocumentError = true;

            // The simple email is stored as XML against the new document's id.
            MailHandler.SaveSimpleEmailAsXML(dossierDocument.DocumentId,
                simpleEmail);

            // Node access is recomputed after the documents exist, then the DMS access lookup is
            // set.
            AccessHandler.UpdateDossierNodeAccess(dossier.NodeId);
            AccessHandler.SetNodeAccessLookup(dossier.NodeId,
                NodeAccess.AccessDimensions.DMSAccess, true);
            // Parties are matched from the simple email; the last flag is true when the mail did
            // not come from a personal mailbox.
            DossierHandler.UpdateDossierFromImportedMail(dossier,
                null,
                simpleEmail,
                secureEmailWrapperInfo,
                new EmailPartiesCreatingAndMatchingService(),
                !isFromPersonalMailBox
            );

            // The dossier ends in the creator's inbox.
            EsdhPartyHandler.AddDossierToCreatorInbox(dossier.NodeId, CurrentUserInfo);

            return dossier;
        }

        private F2Dossier CreateNewDossierFromNonMailContent(
            string fileName, byte[] content, bool skipCreateLocation
        )
        {
            // Example: Report.final.docx gives the title Report.final.
            var documentName = Path.GetFileNameWithoutExtension(fileName);

            // The node access action is the plain update here, not the handled-by-me variant used
            // for mail.
            var dossierNodeId = DossierHandler.CreateNewEmptyDossier(
                documentName,
                null,
                false,
                false,
                true,
                false,
                null,
                true,
                null,
                AttachType
                    .ExcludeDocuments,
                null,
                null,
                null,
                null,
                false,
                null,
                false,
                skipCreateLocation,
                false,
                null,
                false,
                null,
                false,
                DeliveryTypes
                    .None,
                false,
                EsdhPartyHandler.UpdateDossierNodeAccesAction
                    .UpdateDossierNodeAccess,
                true
            );

            var dossier =
                DossierHandler.Read(dossierNodeId, true);

            // The file becomes the dossier's only document, with the same title.
            DossierHandler.CreateDocumentForNewDossier(
                fileName: fileName,
                content: content,
                parentNodeId: dossier.NodeId,
                documentTitle: documentName,
                secureEmail: false,
                false,
                null,
                true
            );

            return dossier;
        }

        public List<long> DeleteDossiers(
            List<long> dossierNodeIds,
            out List<StatusMessage> errors)
        {
            // Soft-deletes each id; successes are returned and failures come back in errors.
            return DeleteDossiers(false, dossierNodeIds, out errors);
        }

        public PutDossiersInBinResult PutDossiersInBin(
            PutDossiersInBinArgs args)
        {
            Condition
                .Requires(args, nameof(args))
                .IsNotNull();

            // Bin deletion for each id.
            var dossierNodeIds =
                DeleteDossiers(true, args.DossierNodeIds,
                    out var errorMessages);

            // Only each message text is returned, so status codes are dropped.
            return new PutDossiersInBinResult
            {
                AffectedDossierNodeIds = dossierNodeIds,
                ErrorMessages = errorMessages.Select(e => e.Message).ToList()
            };
        }

        public DeleteDossiersResult DeleteDossiers(
            DeleteDossiersArgs args)
        {
            Condition
                .Requires(args, nameof(args))
                .IsNotNull();

            var dossierNodeIds =
                DeleteDossiers(false, args.DossierNodeIds,
                    out var errorMessages);

            return new DeleteDossiersResult
            {
                AffectedDossierNodeIds = dossierNodeIds,
                ErrorMessages = errorMessages.Select(e => e.Message).ToList()
            };
        }

        /// <summary>
        /// Deletes the dossier. If we do not have write access to the dossier (but read) we cannot delete but return error messages
        /// as these will be shown in the succeeded/failed dialog
        /// </summary>
        public (DossierService.DeleteDossierDTO, Hashtable) DeleteDossierInternal(DossierService.DeleteDossierArgs args, bool initiatedFromCleaningLists)
        {
            Hashtable mergeData = null;
            bool runWithoutAccessControl = false;
            DossierService.DeleteDossierDTO deleteResults = new DossierService.DeleteDossierDTO();
            // The trust code check runs through its own helper call, before the delete.
            new TransactionHelper().RunInTransactionHelper(() =>
            {
                //under autodeletion we need to impersonate as System since we cannot change the nodelock value
                //when the lock was not set by the logged in user
                runWithoutAccessControl = initiatedFromCleaningLists && CurrentUserInfo.HasTrustCode(TrustCodes.CanUseCleaningListsWithExtraAccess);

            });

            // The delete runs in a second helper call.
            new TransactionHelper().RunInTransactionHelper(() =>
            {
                // Fills deleteResults in place and returns the dossier's merge data.
                mergeData = DeleteDossier(args.DossierNodeId, runWithoutAccessControl, deleteResults, args.DeleteReason);
            });

            // The report dossier id is passed through for later report generation.
            deleteResults.ReportNodeId = args.ReportNodeId;

            return (deleteResults, mergeData);
        }


        /// <summary>
        /// Soft-deletes one dossier and returns merge data for the deletion report. Lost access is
        /// reported through the DTO error lists, not thrown. When runWithoutAccessControl is set,
        /// everything runs as the system user and access checks are skipped.
        /// </summary>
        public Hashtable DeleteDossier(long dossierNodeId, bool runWithoutAccessControl, DeleteDossierDTO deleteResults, string deleteReason) {

            // The system user when access control is skipped, otherwise the current user; the
            // whole body below runs as that user.
            EsdhUserInfo actingUser = runWithoutAccessControl ? EmployeeHandler.GetSystemUser() : CurrentUserInfo;

            return Session.Impersonate(
                actingUser,
                () =>
                {

                    //Here is a way to delete just one dossier at the time just as if we were deleting from F2.
                    //This might seem a bit clumsy because we always read the dossier to check how to delete it else we have to 
                    //pass validation parameters that the user do not need to understand.
                    var dossier = ReadDossierThrows(dossierNodeId, false);

                    // The DTO type depends on the flag: the advanced DTO with number and title
                    // when access control is skipped, the plain one otherwise. The casts below
                    // rely on this.
                    var res = DeleteCaseBuildDossierDTO(dossier, runWithoutAccessControl);

                    // Every delete here is a soft delete in the dossier context, originating from
                    // the dossier itself.
                    DossierService.DeleteDossierArgs args = new DossierService.DeleteDossierArgs
                    {
                        DeletionType = DossierService.DossierDeletionType.SoftDelete,
                        DossierNodeId = dossier.NodeId,
                        DeleteNodeContextArgs = new
                            DeleteNodeContextArgs()
                        {
                            Context = NodeDeleteContext.Dossier,
                            OriginatingNodeId = dossier.NodeId
                        }
                    };

                    //Like in the case service we need to handle access control when called from auto deletions
                    //because the node lock will not be set on behalf of the logged in user.
                    if (runWithoutAccessControl)
                    {
                        // The node lock may have been set by another user; it is released as the
                        // system user so the delete is not blocked.
                        if (dossier.NodeIsLocked)
                            new NodeLockService()
                                .UnlockNode(
                                    new UnlockNodeArgs(
                                        dossier.NodeId, true));

                        ((DeleteCaseDossierAdvancedDTO)res).Creator =
                            EsdhPartyHandler.GetUserAsEsdhParty(
                                null,
                                dossier.CreatedByUserId, CurrentUserInfo,
                                false,
                                false
                            );
                        ((DeleteCaseDossierAdvancedDTO)res).Responsible =
                            dossier.ResponsibleId == null
                                ? null
                                : EsdhPartyHandler.GetUserAsEsdhParty(
                                    dossier.ResponsibleUnitId,
                                    dossier.ResponsibleId.Value,
                                    CurrentUserInfo,
                                    false, false
                                );

                        // The dossier is read again with the lock so the report uses the current
                        // state. The tree read sees both direct documents and documents of
                        // attached dossiers.
                        var acutalDossier =
                            new F2DossierHandler().ProtectedRead(
                                dossier.NodeId, true);
                        // Example: a dossier with two documents and one attached dossier holding
                        // one document gives two document entries, one attached dossier entry and
                        // one nested document entry.
                        var tree = TreeHandler.RecursiveTree(
                            acutalDossier.NodeId,
                            CurrentUserInfo);
                        ((DeleteCaseDossierAdvancedDTO)res)
                            .DeletedAttachedDocuments =
                            tree
                                .Where(t =>
                                    t.NodeType ==
                                    NodeTypes.Document &&
                                    t.ParentNodeId ==
                                    dossier.NodeId)
                                .Select(t =>
                                    new DeleteDocumentDTO
                                    {
                                        NodeId = t.NodeId,
                                        Success = t.Result
                                    }).ToList();

                        ((DeleteCaseDossierAdvancedDTO)res)
                            .DeletedAttachedDossiers =
                            tree
                                .Where(t =>
                                    t.NodeType ==
                                    NodeTypes.AttachedDossier
                                )
                                .Select(t =>
                                    new DeleteDocumentDTO
                                    {
                                        NodeId = t.NodeId,
                                        Success = t.Result
                                    }).ToList();

                        // Each attached dossier gets the tree documents whose parent is that
                        // attached dossier.
                        foreach (var attachedDossier in ((DeleteCaseDossierAdvancedDTO)res).DeletedAttachedDossiers)
                            attachedDossier.DeletedAttachedDocuments =
                                tree.Where(t =>
                                        t.NodeType ==
                                        NodeTypes.Document &&
                                        t.ParentNodeId ==
                                        attachedDossier.NodeId)
                                    .Select(t =>
                                        new
                                            DeleteDocumentDTO
                                        {
                                            NodeId =
                                                t.NodeId,
                                            Success =
                                                t.Result
                                        }).ToList();

                        // A new service instance is used here, so its lazily created handlers
                        // belong to the impersonated session.
                        new DossierService().DeleteForEveryoneWithoutValidation(args, dossier);

                        // Both results are marked successful after the delete without validation.
                        res.Success = true;

                        deleteResults.DossierDeleted = true;
                        // The merge data uses the re-read dossier.
                        return ExtractMergedataForDossier(
                            acutalDossier,
                            deleteReason,
                            res
                        );

                    }
                    else
                    {
                        //This dialog is based upon what the user have access to, so we return the ones that we do not have the proper access to as errors
                        if (
                            !AccessHandler.AccessRightRead(
                                dossier.NodeId,
                                CurrentUserInfo
                            )
                        )
                        {
                            // The batch error names the dossier number, while the per-dossier
                            // error is short.
                            deleteResults.ExtractMergeDataErrors.Add(_(
                                "You do not have access to the dossier with dossier id: {0}",
                                dossier.DocumentNumber
                            ));
                            res.ExtractMergeDataErrors.Add(_(
                                "You do not have access to the dossier"
                            ));
                            res.Success = false;
                            deleteResults.DossierDeleted = false;
                            // Merge data is still returned, so the report shows the dossier as not
                            // deleted.
                            return ExtractMergedataForDossier(
                                dossier,
                                deleteReason,
                                res
                            );
                        }

                        // Write access is needed even after read access passes.
                        if (
                            !AccessHandler.AccessRightWrite(
                                dossier.NodeId,
                                CurrentUserInfo
                            )
                        )
                        {
                            deleteResults.ExtractMergeDataErrors.Add(_(
                                "You do not have write access to the dossier " +
                                "'{0} (dossier id: {1})'",
                                dossier.Title,
                                dossier.DocumentNumber
                            ));
                            res.ExtractMergeDataErrors.Add(_(
                                "You do not have write access to the " +
                                "dossier"
                            ));
                            res.Success = false;
                            deleteResults.DossierDeleted = false;
                            return ExtractMergedataForDossier(
                                dossier,
                                deleteReason,
                                res
                            );
                        }


                        // Re-read through ProtectedRead before the tree is built.
                        var acutalDossier =
                            new F2DossierHandler().ProtectedRead(
                                dossier.NodeId, true);
                        var tree = TreeHandler.RecursiveTree(
                            acutalDossier.NodeId,
                            CurrentUserInfo);
                        ((DeleteCaseDossierAdvancedDTO)res)
                            .DeletedAttachedDocuments =
                            tree.Where(t =>
                                    t.NodeType ==
                                    NodeTypes.Document &&
                                    t.ParentNodeId ==
                                    dossier.NodeId)
                                .Select(t =>
                                    new
                                        DeleteDocumentDTO
                                    {
                                        NodeId = t.NodeId,
                                        Success = t.Result
                                    }).ToList();

                        ((DeleteCaseDossierAdvancedDTO)res)
                            .DeletedAttachedDossiers =
                            tree.Where(t =>
                                    t.NodeType ==
                                    NodeTypes
                                        .AttachedDossier)
                                .Select(t =>
                                    new
                                        DeleteDocumentDTO
                                    {
                                        NodeId = t.NodeId,
                                        Success = t.Result
                                    }).ToList();


                        foreach (var attachedDossier in ((DeleteCaseDossierAdvancedDTO)res).DeletedAttachedDossiers)
                            attachedDossier.DeletedAttachedDocuments =
                                tree.Where(t =>
                                        t.NodeType ==
                                        NodeTypes.Document &&
                                        t.ParentNodeId ==
                                        attachedDossier
                                            .NodeId)
                                    .Select(t =>
                                        new
                                            DeleteDocumentDTO
                                        {
                                            NodeId =
                                                t.NodeId,
                                            Success =
                                                t.Result
                                        }).ToList();


                        // With normal access, the full validation in DeleteForEveryone runs and
                        // its failure is copied into both error lists.
                        var result =
                            new DossierService().DeleteForEveryone(args, acutalDossier);
                        // Both results follow the delete outcome.
                        res.Success = result.Success;
                        deleteResults.DossierDeleted = result.Success;

                        // DeleteException holds only the message text.
                        if (!result.Success) deleteResults.DeleteException = result.ErrorMessage.Message;

                        if (result.Failure)
                        {
                            deleteResults
                                .ExtractMergeDataErrors.Add(result
                                    .ErrorMessage.Message);
                            res.ExtractMergeDataErrors.Add(result
                                .ErrorMessage.Message);
                        }

                        // Merge data is returned whether or not the delete succeeded.
                        return ExtractMergedataForDossier(
                            acutalDossier,
                            deleteReason,
                            res
                        );
                    }
                });
        }


        /// <summary>
        /// Same shape as DeleteDossier but changes nothing: it only builds the DTO and validates
        /// with CanDeleteDossierForEveryone. The dto errors collected in the else branch are not
        /// returned.
        /// </summary>
        private DeleteCaseDossierDTO UpdateDTOWithDeletionReasons(bool runWithoutAccessControl, F2Dossier dossier)
        {
            DeleteCaseDTO dto = new DeleteCaseDTO();
            // Starts as a plain DTO; the system-user branch replaces it with the advanced one.
            DeleteCaseDossierDTO dossierDTO = new DeleteCaseDossierDTO();

            if (runWithoutAccessControl)
            {
                // Runs as the system user.
                Session
                    .Impersonate(
                        EmployeeHandler.GetSystemUser(),
                        discard =>
                        {

                            dossierDTO = DeleteCaseBuildDossierDTO(dossier, runWithoutAccessControl);

                            ((DeleteCaseDossierAdvancedDTO)dossierDTO).Creator =
                                EsdhPartyHandler.GetUserAsEsdhParty(
                                    null,
                                    dossier.CreatedByUserId,
                                    CurrentUserInfo,
                                    false,
                                    false
                                );
                            ((DeleteCaseDossierAdvancedDTO)dossierDTO).Responsible =
                                dossier.ResponsibleId == null
                                    ? null
                                    : EsdhPartyHandler.GetUserAsEsdhParty(
                                        dossier.ResponsibleUnitId,
                                        dossier.ResponsibleId.Value,
                                        CurrentUserInfo,
                                        false,
                                        false
                                    );

                            var tree = TreeHandler.RecursiveTree(
                                dossier.NodeId,
                                CurrentUserInfo
                            );
                            dossierDTO.DeletedAttachedDocuments =
                                tree.Where(t =>
                                        t.NodeType ==
                                        NodeTypes.Document &&
                                        t.ParentNodeId ==
                                        dossier.NodeId)
                                    .Select(t =>
                                        new
                                            DeleteDocumentDTO
                                        {
                                            NodeId =
                                                t.NodeId,
                                            Success =
                                                t.Result
                                        }).ToList();
                            dossierDTO.DeletedAttachedDossiers =
                                tree.Where(t =>
                                    t.NodeType ==
                                    NodeTypes.AttachedDossier
                                ).Select(t =>
                                    new
                                        DeleteDocumentDTO
                                    {
                                        NodeId = t.NodeId,
                                        Success = t.Result
                                    }).ToList();

                            foreach (var deletedAttachedDossier in
                                     dossierDTO
                                         .DeletedAttachedDossiers)
                                deletedAttachedDossier
                                        .DeletedAttachedDocuments =
                                    tree.Where(t =>
                                            t.NodeType ==
                                            NodeTypes.Document &&
                                            t.ParentNodeId ==
                                            deletedAttachedDossier.NodeId)
                                        .Select(t =>
                                            new
                                                DeleteDocumentDTO
                                            {
                                                NodeId =
                                                    t.NodeId,
                                                Success =
                                                    t.Result
                                            }).ToList();

                            // Marked successful without running the delete checks, as
                            // DeleteDossier does on its system-user branch.
                            dossierDTO.Success = true;

                        }
                    );
            }
            else
            {

                dossierDTO = DeleteCaseBuildDossierDTO(dossier, runWithoutAccessControl);

                // Read access is checked first, then write access, then the delete rules; the
                // first failure decides the outcome.
                if (
                    !AccessHandler.AccessRightRead(
                        dossier.NodeId,
                        CurrentUserInfo
                    )
                )
                {
                    dto.ExtractMergeDataErrors.Add(_(
                        "You do not have access to the dossier with dossier id: {0}",
                        dossier.DocumentNumber
                    ));
                    dossierDTO.ExtractMergeDataErrors.Add(_(
                        "You do not have access to the dossier"
                    ));
                    dossierDTO.Success = false;
                }
                else if (
                    !AccessHandler.AccessRightWrite(
                        dossier.NodeId,
                        CurrentUserInfo
                    )
                )
                {
                    dto.ExtractMergeDataErrors.Add(_(
                        "You do not have write access to the dossier " +
                        "'{0} (dossier id: {1})'",
                        dossier.Title,
                        dossier.DocumentNumber
                    ));
                    dossierDTO.ExtractMergeDataErrors.Add(_(
                        "You do not have write access to the " +
                        "dossier"
                    ));
                    dossierDTO.Success = false;
                }
                else
                {


                    var tree = TreeHandler.RecursiveTree(
                        dossier.NodeId,
                        CurrentUserInfo
                    );
                    dossierDTO.DeletedAttachedDocuments =
                        tree.Where(t =>
                                t.NodeType ==
                                NodeTypes.Document &&
                                t.ParentNodeId ==
                                dossier.NodeId)
                            .Select(t =>
                                new DeleteDocumentDTO
                                {
                                    NodeId = t.NodeId,
                                    Success = t.Result
                                }).ToList();
                    dossierDTO.DeletedAttachedDossiers =
                        tree.Where(t =>
                            t.NodeType ==
                            NodeTypes.AttachedDossier
                        ).Select(t =>
                            new DeleteDocumentDTO
                            {
                                NodeId = t.NodeId,
                                Success = t.Result
                            }).ToList();

                    foreach (var deletedAttached in
                             dossierDTO.DeletedAttachedDossiers)
                        deletedAttached.DeletedAttachedDocuments =
                            tree.Where(t =>
                                    t.NodeType ==
                                    NodeTypes.Document &&
                                    t.ParentNodeId ==
                                    deletedAttached.NodeId)
                                .Select(t =>
                                    new
                                        DeleteDocumentDTO
                                    {
                                        NodeId = t.NodeId,
                                        Success = t.Result
                                    }).ToList();

                    // Soft delete args built only for the validation below.
                    var args = new DeleteDossierArgs
                    {
                        DeletionType = DossierService
                            .DossierDeletionType
                            .SoftDelete,
                        DossierNodeId = dossier.NodeId,
                        DeleteNodeContextArgs =
                            new DeleteNodeContextArgs()
                            {
                                Context = NodeDeleteContext.Dossier,
                                OriginatingNodeId = dossier.NodeId,
                            }
                    };

                    // The same checks as DeleteForEveryone, without deleting.
                    var result =
                        CanDeleteDossierForEveryone(args, dossier);

                    dossierDTO.Success = result.Success;
                    if (result.Failure)
                    {
                        dto.ExtractMergeDataErrors.Add(result
                            .ErrorMessage.Message);
                        dossierDTO.ExtractMergeDataErrors.Add(result
                            .ErrorMessage.Message);
                    }

                }
            }
            return dossierDTO;

        }
        /// <summary>
        /// Document and attached dossier data are read as the system user, so items the acting user
        /// cannot see still show in the report. Document hashtables are grouped by parent id, so
        /// attached dossiers can take their own documents and the top level gets only its direct
        /// ones.
        /// </summary>
        private static Hashtable ExtractMergedataForDossier(
            F2Dossier dossier, string deleteReason, DeleteCaseDossierDTO dto)
        {

            // The document and attached dossier lookups below run as this system user.
            EsdhUserInfo systemUser = EmployeeHandler.GetSystemUser();

            var mergeDataExtractor = new DossierMergeDataExtractor();
            var docExtractor = new DocumentMergeDataExtractor();
            var attachedDossierExtractor =
                new AttachedDossierMergeDataExtractor();

            var attachedDocuments =
                new Dictionary<long, List<Hashtable>>();
            var attachedDossiers =
                new Dictionary<long, List<Hashtable>>();


            // Builds the dossier's own merge fields.
            var hashTable = mergeDataExtractor.ExtractMergeData(
                dossier,
                false,
                false,
                false,
                false,
                false,
                true,
                false,
                true
            );

            // dossierDeleted mirrors dto.Success; hasCase is only added when there is a case.
            hashTable["dossierDeleted"] = dto.Success;
            if (dossier.CaseNodeId.HasValue) hashTable["hasCase"] = true;

            // The reason is HTML-encoded before being converted to HTML, so user text cannot add
            // markup to the merged report.
            hashTable["deleteReason"] =
                HtmlTagCleaner.ConvertText2HTML(HttpUtility.HtmlEncode(deleteReason), true);


            // extracterrors appears only when there is at least one error.
            if (dto?.ExtractMergeDataErrors.Any() ==
                true)
                hashTable["extracterrors"] =
                    dto.ExtractMergeDataErrors;


            if (dto.DeletedAttachedDocuments.Any())
                foreach (var deletedAttachedDocument in
                         dto.DeletedAttachedDocuments)
                {
                    // Each document's parent is read per node, so documents of attached dossiers
                    // group under the attached dossier's id.
                    var parentId = NodeHandler.ReadNodeParentId(
                        deletedAttachedDocument.NodeId
                    );

                    var document = DocHandler
                        .GetDocumentInfo(
                            deletedAttachedDocument.NodeId,
                            -1,
                            systemUser,
                            false,
                            "You do not have access to this document"
                        );

                    // Documents whose info cannot be read are left out.
                    if (document != null)
                    {
                        var docHashTable =
                            docExtractor.ExtractMergeData(
                                document, false);

                        // Example: two documents under the same parent give one list of two
                        // hashtables.
                        if (attachedDocuments.ContainsKey(parentId))
                            attachedDocuments[parentId]
                                .Add(docHashTable);
                        else
                            attachedDocuments[parentId] =
                                new List<Hashtable> { docHashTable };
                    }
                }

            // The attached dossier pass needs the documents already grouped by the document loop
            // above.
            if (dto.DeletedAttachedDossiers.Any())
                Session.Impersonate(
                    systemUser,
                    impersonatedUser =>
                    {
                        var service =
                            new AttachedDossierHandler();
                        foreach (var deletedAttachedDossier in
                                 dto.DeletedAttachedDossiers)
                        {
                            // Each attached dossier's parent is read in the same way as for
                            // documents.
                            var parentId = NodeHandler.ReadNodeParentId(
                                deletedAttachedDossier.NodeId
                            );

                            var attachedDossier =
                                service.ReadAttachedDossier(
                                    deletedAttachedDossier.NodeId);
                            // Attached dossiers that cannot be read are left out.
                            if (attachedDossier != null)
                            {
                                var attachedDossierHashtable =
                                    attachedDossierExtractor
                                        .ExtractMergeData(
                                            attachedDossier,
                                            false
                                        );

                                // Takes its own document list from the grouping above.
                                if (attachedDocuments.ContainsKey(
                                        attachedDossier.NodeId)
                                   )
                                {
                                    attachedDossierHashtable[
                                            "documents"] =
                                        attachedDocuments[
                                            attachedDossier
                                                .NodeId];
                                    attachedDossierHashtable[
                                            "hasDocuments"] =
                                        true;
                                }

                                if (attachedDossiers.ContainsKey(
                                        parentId
                                    )
                                   )
                                    attachedDossiers[
                                            parentId]
                                        .Add(
                                            attachedDossierHashtable
                                        );
                                else
                                    attachedDossiers[
                                            parentId] =
                                        new List
                                            <Hashtable>
                                        {
                                            attachedDossierHashtable
                                        };
                            }
                        }
                    }
                );

            // The top level gets only the groups under its own id.
            if (attachedDocuments.ContainsKey(dossier.NodeId))
            {
                hashTable["documents"] =
                    attachedDocuments[dossier.NodeId];
                hashTable["hasDocuments"] = true;
            }

            // Attached dossiers grouped under the top dossier become its list.
            if (attachedDossiers.ContainsKey(dossier.NodeId))
            {
                hashTable["attacheddossiers"] =
                    attachedDossiers[dossier.NodeId];
                hashTable["hasAttachedDossiers"] = true;
            }

            return hashTable;

        }

        /// <summary>
        /// Each dossier is handled on its own. A failure is collected as an error and does not stop
        /// the rest.
        /// </summary>
        private List<long> DeleteDossiers(bool putInBin, List<long> dossierNodeIds, out List<StatusMessage> errors)
        {
            errors = new List<StatusMessage>();
            // Collects the deleted ids in input order.
            var deletedNodes = new List<long>(0);
            var type = putInBin
                ? DossierDeletionType.Bin
                : DossierDeletionType.SoftDelete;

            foreach (var dossierNodeId in dossierNodeIds)
            {
                // Goes through InternalDeleteDossier, so each id can end as delete-for-me or
                // delete-for-everyone.
                var result = DeleteDossier(new DeleteDossierArgs
                {
                    DeletionType = type,
                    DossierNodeId = dossierNodeId
                });


                // A failure adds its status message, and the loop continues.
                if (result.Success)
                    deletedNodes.Add(dossierNodeId);
                else
                    errors.Add(result.ErrorMessage);
            }

            return deletedNodes;
        }

        public DeleteDossierResult DeleteDossier(DeleteDossierArgs args)
        {
            Condition.Requires(args, nameof(args)).IsNotNull();

            return InternalDeleteDossier(args);
        }

        private DeleteDossierResult InternalDeleteDossier(
            DeleteDossierArgs args)
        {
            // Read with the lock; null becomes a NotFound result instead of an exception.
            var dossier =
                DossierHandler.Read(args.DossierNodeId, true);

            if (dossier == null)
            {
                return new DeleteDossierResult
                {
                    ErrorMessage = new StatusMessage(
                        StatusMessage.StatusCodeType.NotFound,
                        _("The dossier '{0}' wasn't found. Perhaps it was deleted or you no longer have read-access to it.",
                            args.DossierNodeId)
                    )
                };
            }

            // Binned, library and private dossiers are never deleted only for the current user.
            if (dossier.IsBinned || dossier.InLibrary ||
                dossier.IsPrivate)
                return DeleteForEveryone(args, dossier);

            // A shared dossier is removed only from the current user's view when the setting
            // allows it; every other dossier is deleted for everyone.
            var shouldSkipFurtherChecks =
                DossierAppSettings
                    .SharedDossiersDeletedForMeOnlyEnabled
                    .Value &&
                IsDossierShared(dossier.NodeId);

            // Example: with the setting on, a dossier in another user's inbox is only removed for
            // the current user.
            return shouldSkipFurtherChecks
                ? DeleteForMe(args, dossier)
                : DeleteForEveryone(args, dossier);
        }

        private DeleteDossierResult DeleteForMe(DeleteDossierArgs args,
            F2Dossier dossier)
        {
            // The deletion type picks bin or soft delete for the current user.
            return args.DeletionType == DossierDeletionType.Bin
                ? BinDossierForMe(args, dossier)
                : SoftDeleteForMe(args, dossier);
        }

        private DeleteDossierResult BinDossierForMe(DeleteDossierArgs args,
            F2Dossier dossier)
        {
            // The business rule may refuse; its message becomes a Forbidden result.
            var canBinResult = args.CanBinForMe(dossier);

            if (canBinResult.Cannot)
            {
                return new DeleteDossierResult
                {
                    ErrorMessage = new StatusMessage(
                        StatusMessage.StatusCodeType.Forbidden,
                        canBinResult.Message
                    )
                };
            }

            // Removes this user's locations and folder links, then adds a personal bin location;
            // the dossier itself is not changed.
            RemoveDossierFromMyInboxDesktopAndArchive(dossier.NodeId);
            RemoveDossierFromMyPersonalFolders(dossier.NodeId);

            DossierLocationService.AddDossierToMyBin(dossier.NodeId);

            return new DeleteDossierResult();
        }

        private DeleteDossierResult SoftDeleteForMe(
            DeleteDossierArgs args, F2Dossier dossier)
        {
            // A refusal becomes a Forbidden result with the rule's message.
            var canDeleteForMeResult = args.CanSoftDeleteForMe(dossier);

            if (canDeleteForMeResult.Cannot)
            {
                return new DeleteDossierResult
                {
                    ErrorMessage = new StatusMessage(
                        StatusMessage.StatusCodeType.Forbidden,
                        canDeleteForMeResult.Message
                    )
                };
            }

            RemoveDossierFromMyInboxDesktopAndArchive(dossier.NodeId);
            RemoveDossierFromMyPersonalFolders(dossier.NodeId);

            // Unlike binning, no bin location is added; the last call passes the DeletedForMe
            // location to RemoveLocation.
            DossierLocationService.RemoveLocation(
                DossierLocation.Locations.DeletedForMe,
                dossier.NodeId,
                CurrentUserId
            );

            return new DeleteDossierResult();
        }

        /// <summary>
        /// Links are removed from the personal folder, its subfolders holding the dossier, and the
        /// search and management cabinet folders when they exist.
        /// </summary>
        private void RemoveDossierFromMyPersonalFolders(long dossierNodeId)
        {
            // Folders under the personal folder that hold the dossier.
            var folders = FolderHandler.GetFoldersForADossier(dossierNodeId, CurrentUserInfo.PersonalFolderNodeId);
            var folderIds = folders.Select(f => f.NodeId).ToList();
            // The personal folder itself is always included.
            folderIds.Add(CurrentUserInfo.PersonalFolderNodeId);

            var cSearchFolderNodeId = this.FolderHandler.GetcSearchFolderNodeId(CurrentUserInfo.StaffId);
            if (cSearchFolderNodeId != null)
                folderIds.Add(cSearchFolderNodeId.Value);

            var myCaseManagementCabinetNodeId = this.FolderHandler.GetManagementCabinetFolderNodeId(CurrentUserInfo.StaffId);
            if (myCaseManagementCabinetNodeId != null)
                folderIds.Add(myCaseManagementCabinetNodeId.Value);

            // All links to the dossier in these folders are removed in one call.
            LinkHandler.DeleteAllLinksToNodeInFolders(folderIds, dossierNodeId);
        }

        /// <summary>
        /// Checks in this order: meeting placement, business rules, edit lock, then already binned.
        /// The first failure is returned as the result instead of thrown.
        /// </summary>
        public DeleteDossierResult CanDeleteDossierForEveryone(
            DeleteDossierArgs args,
            F2Dossier dossier)
        {

            MeetingDossierHandler meetingDossierHandler = new MeetingDossierHandler();

            // Any meeting placement stops the delete before the business rules run.
            if (meetingDossierHandler.IsDossierOnMeeting(args.DossierNodeId))
            {
                var meetingTitles = new MeetingHandler().GetMeetingTitles(args.DossierNodeId);

                string message;
                // With more than one meeting, each title is listed on its own line.
                if (meetingTitles.Count == 1)
                {
                    // A single meeting is named in the sentence.
                    message = _("The dossier '{0}' has been placed on the meeting '{1}' and hence cannot be deleted.", dossier.Title, meetingTitles[0]);
                }
                else
                {
                    string meetingNames = "";
                    // Example: meetings A and B each get a newline before their title, giving two
                    // lines after Meetings:.
                    meetingTitles.ForEach(title => meetingNames += "\n" + title);

                    message = _("The dossier '{0}' has been placed on a meeting and hence cannot be deleted.\n\nMeetings:{1}",
                        dossier.Title, meetingNames);
                }

                var result1 = new DeleteDossierResult
                {
                    ErrorMessage = new StatusMessage(StatusMessage.StatusCodeType.Other, message)
                };

                return result1;
            }

            // Business rules for deleting.
            var canDeleteResult = args.CanDelete(dossier);

            if (canDeleteResult.Cannot)
            {
                return new DeleteDossierResult
                {
                    ErrorMessage = new StatusMessage(
                        StatusMessage.StatusCodeType.Forbidden,
                        canDeleteResult.Message
                    )
                };
            }

            // An editor entry stops the delete with a Locked status.
            var dossierLockedForEditResult =
                IsDossierLockedForEdit(dossier.NodeId);

            if (dossierLockedForEditResult.IsLockedForEdit)
            {
                var lockedByUser =
                    dossierLockedForEditResult
                        .EditorInfo
                        .UserName;

                var lockStartTime =
                    dossierLockedForEditResult
                        .EditorInfo
                        .StartTime
                        .ToDefaultDateTimeString();

                var message = _(
                    "The dossier '{0}' cannot be deleted because it has been locked by {1} at {2}.",
                    dossier.Title, lockedByUser, lockStartTime
                );

                var reason = new DeleteDossierResult
                {
                    ErrorMessage = new StatusMessage(
                        StatusMessage.StatusCodeType.Locked,
                        message
                    )
                };

                return reason;
            }

            // Binning an already binned dossier is refused, while soft delete of a binned dossier
            // passes this check.
            if (args.DeletionType ==
                DossierDeletionType.Bin
                && dossier.IsBinned
               )
            {
                var dossierAlreadyBinned = new DeleteDossierResult { ErrorMessage = new StatusMessage(StatusMessage.StatusCodeType.Forbidden, _("Cannot bin dossier, since it is binned already")) };
                return dossierAlreadyBinned;

            }

            // No error message means success.
            return new DeleteDossierResult();
        }

        public DeleteDossierResult DeleteForEveryone(
            DeleteDossierArgs args,
            F2Dossier dossier)
        {
            var deleteResult =
                CanDeleteDossierForEveryone(args, dossier);

            // A failure is returned unchanged.
            if (deleteResult.Failure) return deleteResult;

            return DeleteForEveryoneWithoutValidation(args, dossier);
        }

        /// <summary>
        ///  Same as DeleteForEveryone but no validation done
        /// </summary>
        public DeleteDossierResult DeleteForEveryoneWithoutValidation(
            DeleteDossierArgs args,
            F2Dossier dossier)
        {
            // LogDB and a bin domain event are written after the version delete. Only bin
            // deletions raise the event.
            var shouldBeBinned =
                args.DeletionType == DossierDeletionType.Bin;

            // Deletes the dossier version, binning it when the args ask for a bin.
            DossierHandler.DeleteDossierVersion(
                dossier, shouldBeBinned, args.DeleteNodeContextArgs
             );

            // LogDB records the deletion as the current user.
            LogDB.WriteDossierDeleted(CurrentUserInfo, dossier.NodeId);

            if (shouldBeBinned)
                PrivaVia.Utility.DomainEvents.Raise(
                    new DossierPutInBinDomainEvent(CurrentUserInfo,
                        dossier));

            return new DeleteDossierResult();
        }

        public void ForceDeleteDossiersForEveryone(
            ForceDeleteDossiersForEveryoneArgs args)
        {
            Condition
                .Requires(args, nameof(args))
                .IsNotNull();

            Condition
                .Requires(args.DossiersToDelete,
                    nameof(args.DossiersToDelete))
                .IsNotNull();

            // Each failure throws, so the loop stops at the first failing dossier; earlier
            // dossiers in the list have already gone through DeleteForEveryone.
            foreach (var dossierToDelete in args.DossiersToDelete)
                ForceDeleteDossierForEveryone(dossierToDelete);
        }

        /// <summary>
        /// Force delete always bins. A business rule failure throws, while a failure from the
        /// normal delete checks becomes a UIApplicationException.
        /// </summary>
        private void ForceDeleteDossierForEveryone(
            ForceDeleteDossierForEveryoneArgs dossierToDelete)
        {
            Condition
                .Requires(dossierToDelete, nameof(dossierToDelete))
                .IsNotNull();

            // Read with the lock; null throws MissingResourceException.
            var dossier =
                DossierHandler.Read(dossierToDelete.NodeId, true);

            if (dossier == null)
            {
                throw new MissingResourceException(_(
                    "The dossier cannot be deleted since it cannot be found or you don't have access to it."));
            }

            // The caller's LastUpdated is checked by the business rule.
            DossierBusinessLogic
                .CanForceDeleteDossierForEveryone(dossier,
                    dossierToDelete.LastUpdated)
                .ThrowIfCannot();

            // Force deletion always bins.
            var args = new DeleteDossierArgs
            {
                DeletionType = DossierDeletionType.Bin,
                DossierNodeId = dossierToDelete.NodeId
            };

            var result = DeleteForEveryone(args, dossier);
            // A failed delete result becomes an exception.
            if (result.Failure)
                throw new UIApplicationException(result.ErrorMessage
                    .Message);
        }

        /// <summary>
        /// A dossier counts as shared when someone other than the creator or the creator's unit has
        /// it in their inbox or created it. Value throws when the dossier has no creator.
        /// </summary>
        private bool IsDossierShared(long dossierNodeId)
        {
            var creatorDocId =
                EsdhPartyHandler.GetCreatorDocId(
                    dossierNodeId).Value;

            // Example: creator 5 in unit 9 gives accepted ids 5 and 9; any other doc id with an
            // inbox location or Created event makes the dossier shared.
            var acceptedDocIds = new List<int> { creatorDocId };
            var optionalCreatorUnitId =
                EsdhPartyHandler.GetCreatorUnitDocId(
                    dossierNodeId);

            if (optionalCreatorUnitId.HasValue)
                acceptedDocIds.Add(optionalCreatorUnitId.Value);

            var existsDossierLocationForOtherUser =
                DossierLocationHandler
                    .ExistsLocationForOtherDocId(
                        dossierNodeId,
                        DossierLocation.Locations.Inbox,
                        acceptedDocIds
                    );

            // The event check runs only when no other inbox holds the dossier.
            if (existsDossierLocationForOtherUser) return true;

            var existsEventForUser =
                DossierEventHandler
                    .ExistsEventForOtherDocId(
                        dossierNodeId,
                        F2DossierEvent.F2DossierEventTypes.Created,
                        acceptedDocIds
                    );

            return existsEventForUser;
        }

        private void RemoveDossierFromMyInboxDesktopAndArchive(
            long dossierNodeId)
        {
            // The current user's inbox, desktop and archive locations are removed; other users'
            // locations stay.
            DossierLocationService.RemoveLocation(
                DossierLocation.Locations.Inbox,
                dossierNodeId, CurrentUserId);
            DossierLocationService.RemoveLocation(
                DossierLocation.Locations.Desktop,
                dossierNodeId, CurrentUserId);
            DossierLocationService.RemoveLocation(
                DossierLocation.Locations.Archive,
                dossierNodeId, CurrentUserId);
        }

        /// <summary>
        /// Dossiers in the organization bin are restored for everyone. Others come back only into
        /// the current user's inbox. Errors are collected per dossier and do not stop the rest.
        /// </summary>
        public RestoreDossiersFromBinResult RestoreDossiersFromBin(
            RestoreDossiersFromBinArgs args
        )
        {
            Condition.Requires(args, nameof(args)).IsNotNull();
            // An empty id list is rejected.
            Condition.Requires(args.DossierNodeIds, "DossierNodeIds")
                .IsNotEmpty();

            var restoreDossiersFromBin =
                new RestoreDossiersFromBinResult
                {
                    AffectedDossierNodeIds = new List<long>(),
                    ErrorMessages = new List<string>()
                };

            // OrganizationId.Value requires the current user to have an organization.
            var currentOrganizationBinFolder =
                NodeHandler.GetFolderNodeIdOfType(
                    EsdhOrganization
                        .GetRegistrationOrganizationFolderNodeId(CurrentUserInfo
                            .OrganizationId.Value),
                    NodeTypes.BinnedFolder
                );

            var archive = NodeHandler.ReadNodeType(currentOrganizationBinFolder);

            // -1 stays when the organization has no case folder. It is then passed on as the
            // archive parent.
            var caseNode = -1L;

            try
            {
                // The organization's Registry folder becomes the archive parent for restored
                // versions.
                caseNode = NodeHandler.GetFolderNodeIdOfType(
                    EsdhOrganization
                        .GetRegistrationOrganizationFolderNodeId(CurrentUserInfo
                            .OrganizationId.Value),
                    NodeTypes.Registry
                );
            }
            catch (ApplicationException)
            {
                //case node does not exist for this org, which means that we do not have the ability
                //to restore the dossier to a case.
            }



            foreach (var nodeId in args.DossierNodeIds)
            {
                // Read with the lock; a missing dossier adds an error, and the loop continues.
                var dossier = DossierHandler.Read(nodeId, true);

                if (dossier == null)
                {
                    restoreDossiersFromBin.ErrorMessages
                        .Add(_(
                            "The dossier '{0}' wasn't found. Perhaps it was deleted or you no longer have read-access to it.",
                            nodeId
                        ));
                    continue;
                }

                // Business rule for undeleting.
                var canUnbinResult = dossier.CanUndelete();

                if (canUnbinResult.Cannot)
                {
                    restoreDossiersFromBin.ErrorMessages
                        .Add(canUnbinResult.Message);
                    continue;
                }

                var dossierLockedForEditResult =
                    IsDossierLockedForEdit(dossier.NodeId);

                // An editor entry skips this dossier with an error.
                if (dossierLockedForEditResult.IsLockedForEdit)
                {
                    restoreDossiersFromBin.ErrorMessages.Add(
                        _(
                            "The dossier '{0}' cannot be undeleted because it has been locked by {1} at {2}.",
                            dossier.Title,
                            dossierLockedForEditResult.EditorInfo
                                .UserName,
                            dossierLockedForEditResult.EditorInfo
                                .StartTime
                                .ToDefaultDateTimeString()
                        )
                    );
                    continue;
                }

                if (dossier.IsBinned)
                {
                    // The archive parent argument is the case folder id, and the node type is the
                    // one read from the bin folder.
                    restoreDossiersFromBin.Combine(
                        RestoreDossierForEveryone(
                            dossier,
                            currentOrganizationBinFolder,
                            caseNode,
                            archive
                        )
                    );
                }
                else
                {
                    // Restores only for the current user.
                    var errorMessage =
                        RestoreDossierForMe(dossier);

                    if (errorMessage == null)
                        restoreDossiersFromBin.AffectedDossierNodeIds
                            .Add(nodeId);
                    else
                        restoreDossiersFromBin.ErrorMessages
                            .Add(errorMessage);
                }
            }

            return restoreDossiersFromBin;

        }

        private string RestoreDossierForMe(F2Dossier dossier)
        {
            // The origin string is the namespace, class name and method name joined.
            var notificationOrigin = typeof(DossierService).Namespace + nameof(DossierService) + System.Reflection.MethodBase.GetCurrentMethod().Name;

            // A push message is created for the inbox.
            var pushMessage = PushNotificationsHandler.CreateDossierPushMessage(dossier, _("Dossier restored"), notificationOrigin);

            // The inbox location is added before the personal bin entry is removed.
            this.DossierLocationService.AddDossierToInbox(dossier.NodeId, CurrentUserId, pushMessage);
            DossierLocationService.RemoveDossierFromMyBin(dossier.NodeId);
            // Always null; errors from the location calls are thrown instead.
            return null;
        }

        private RestoreDossiersFromBinResult RestoreDossierForEveryone(
            F2Dossier dossier,
            long currentOrganizationBinnedFolder,
            long archiveParent,
            NodeTypes archiveParentNodeType
        )
        {
            var result =
                new RestoreDossiersFromBinResult
                {
                    AffectedDossierNodeIds = new List<long>(1),
                    ErrorMessages = new List<string>(1)
                };

            // A dossier not in the organization bin returns an error instead.
            if (!dossier.IsBinned)
            {
                result.ErrorMessages
                    .Add(_(
                        "Cannot restore a dossier that is not deleted."
                    ));
                return result;
            }

            // Finds every version of the dossier, inactive and binned included, so all of them are
            // taken out of the bin.
            var args = F2DossierSearchArguments.Empty();
            args.ShowInactive = true;
            args.ActiveNodeId = dossier.NodeId;
            args.InBin = null;
            args.SearchType = SearchTypes.Any;
            //Get actual dossier and archive all versions created whilst deleted
            var dossiers = DossierHandler.Search(args, Int32.MaxValue).Dossiers;

            foreach (var item in dossiers)
            {
                // Bin info is cleared on every version.
                item.BinnedBy = null;
                item.BinnedDate = null;

                // Only versions still in the organization bin folder move to the archive parent.
                if (item.parentId == currentOrganizationBinnedFolder)
                {
                    item.parentId = archiveParent;
                    item.ParentNodeType = (int)archiveParentNodeType;
                }

                // A journalized dossier whose case is now closed is moved to the archive parent
                // instead, and a warning is added.
                if (item.ActiveVersion && dossier.IsOnCase)
                {
                    // The case is read from the original dossier's parent.
                    var @case = new CaseHandler().Read(dossier.parentId, false);
                    if (@case != null &&
                        @case.Status ==
                        CaseBase.CaseStatus
                            .Closed && 
                        F2Case.CaseStatusSemantics.Full ==
                        global::PrivaVia.Cabinet.Server.Server.Case.CaseHandler.CaseStatusSemantics)
                    {
                        item.parentId = archiveParent;
                        result.ErrorMessages.Add(
                            _("The dossier '{0}' belonged to a case that is now closed.\nDossiers cannot be added to a closed case, so the dossier is restored without any casenumber.",
                                item.Title));
                    }
                }

                // Inactive versions are updated without access control. The flag is reset after
                // every update so the next item starts with checks on.
                if (!item.ActiveVersion)
                    DossierHandler.DisableAccessControlOnUpdates =
                        true;
                // Each version is updated in turn.
                DossierHandler.Update(item);
                DossierHandler.DisableAccessControlOnUpdates =
                    false;

                // Only the active version is reported as affected.
                if (item.ActiveVersion)
                    result.AffectedDossierNodeIds.Add(item.NodeId);
            }

            // The archive location for the current user is added once, after all versions.
            DossierLocationService.AddDossierToArchive(
                dossier.NodeId, CurrentUserId);


            return result;
        }

        /// <summary>
        /// Mailbox lookup failures are ignored and count as not found. An unknown address falls
        /// back once to the domain's default mailbox; the flag stops further recursion. A unit
        /// mailbox, or a personal one with no user, gives the system user placed in the mailbox's
        /// organization.
        /// </summary>
        private EsdhUserInfo GetRecipientUserInfoFromMailbox(string mailbox, out bool isUnitMail, bool tryGetDefault = true)
        {
            isUnitMail = false;
            // A blank mailbox gives null without a lookup.
            if (string.IsNullOrWhiteSpace(mailbox))
                return null;

            MailInfo mailInfo = null;
            EsdhUserInfo result = null;
            try
            {
                // Any exception from the lookup is dropped and counts as not found.
                mailInfo = MailHandler.GetMailInfo(mailbox, false);
            }
            catch (Exception)
            {
            }

            if (mailInfo == null)
            {
                if (tryGetDefault)
                {
                    try
                    {
                        // An unparsable address throws FormatException, which ends the fallback
                        // with null.
                        var mailAddress = new MailAddress(mailbox);

                        // The default mailbox is looked up by the host part of the address.
                        var defaultMailBox =
                            MailImportServerAppSettings.GetDefaultMailBoxForDomain(
                                mailAddress.Host);

                        // Recurses once with tryGetDefault false, so a missing default mailbox
                        // ends there.
                        if (defaultMailBox != null)
                            result = GetRecipientUserInfoFromMailbox(defaultMailBox, out isUnitMail, false);
                    }
                    catch (FormatException)
                    {
                    }
                }

                return result;
            }

            // A personal mailbox maps to its user when the mail account matches one.
            if (mailInfo.IsPersonalMailBox)
            {
                result = EmployeeHandler.GetCompleteUserInfoFromMailAccount(mailbox);
                if (result != null)
                    return result;
            }

            // Reached for a unit mailbox, or for a personal mailbox without a matching user.
            isUnitMail = true;

            // The system user is moved into the mailbox's organization and its parent authority.
            result = EmployeeHandler.GetSystemUser();
            result.OrganizationId = mailInfo.DocId;
            result.AuthorityId = EsdhOrganization.GetParentAuthorityOrgId(
                (int)result.OrganizationId);

            return result;
        }

        /// <summary>
        /// Only receivers inside the current authority who are not team-only members are checked.
        /// At most 10 messages are joined, then an ellipsis is added, but every party is included
        /// in the error list.
        /// </summary>
        private void CheckReceiversForSecurityGroups(
            List<EsdhParty> receivers,
            F2Dossier dossier
        )
        {
            // Check for security restrictions on teams and users (except team only members)
            List<EsdhParty> checkParties = receivers
              .Where(
                r =>
                    r.IsUserInAuthority(
                        CurrentUserInfo.AuthorityId.Value
                    ) &&
                    !EsdhPartyHandler
                        .IsTeamOnlyMember(r.DocId.Value)
                )
              .ToList();

            // Returns a message per party that cannot read the dossier; a null or empty result
            // throws nothing.
            Dictionary<EsdhParty, string> noAccessToDossierMessage
                = NodeAccessHandler
                  .CheckSecurityGroupAccessForUsers(checkParties,
                      dossier.NodeId,
                      CurrentUserInfo);

            var messageBuilder = "";
            int abortCheck = 0;
            if (noAccessToDossierMessage?.Count > 0)
            {
                foreach (var noAccessParty in noAccessToDossierMessage)
                {
                    var party = noAccessParty.Key;
                    var message = noAccessParty.Value;
                    if (party != null)
                    {
                        // Example: 12 parties give 10 messages joined by blank lines and a final
                        // ellipsis; all 12 are still listed in the exception.
                        if (abortCheck < 10)
                        {
                            if (abortCheck > 0) messageBuilder += "\n\n";
                            messageBuilder += _(
                                "Cannot send the dossier to user '{0}'\n{1}\n - The user will not be able to read the dossier.",
                                party.Name, message);
                        }
                        else if (abortCheck == 10)
                        {
                            messageBuilder += "\n\n...";
                            break;
                        }

                        abortCheck++;
                    }
                }

                // Throws whenever at least one party lacks access.
                throw new AccessRestrictionException(messageBuilder)
                {
                    AccessRestrictionErrors =
                    noAccessToDossierMessage.Keys.Select(p =>
                        new AccessRestrictionError
                        {
                            PartyDisplayTitle =
                            p.DisplayTitle,
                            Role = PartyType
                                .Receiver
                        }).ToList(),
                    DossierTitle = dossier.Title,
                    DocumentNumber = dossier.DocumentNumber
                };
            }
        }

        /// <summary>
        /// Team members without a job role get mail only with Always use mailbox on. Any such
        /// receiver blocks the send. Ten or more names are listed as a count plus the first 10.
        /// </summary>
        private void CheckReceiversBeingTeamMembers(
            List<EsdhParty> receivers
        )
        {
            // Check for if user is team members without job role and
            // if they have enabled the AlwaysUseMailbox property
            // (Important as they would not receive the mail if they
            //  don't have AlwaysUseMailbox enabled).
            var receiversDocIds = receivers
                .Where(r => r.DocId.HasValue)
                .Select(r => r.DocId.Value)
                .ToList();
            // Returns the doc ids of receivers who are team members without a job role.
            var teamMembersWithoutJobRole =
                EsdhPartyHandler
                    .GetSubsetOfTeamMembersWithoutJobRole(
                        receiversDocIds);

            // No such members means there is nothing to check.
            if (teamMembersWithoutJobRole.Count == 0)
                return;

            // Names are distinct, so two receivers with the same name count once.
            var teamMemberNamesToNotReceiveMail = receivers
                .Where(r =>
                {
                    if (r.DocId.HasValue &&
                        teamMembersWithoutJobRole.Contains(
                            r.DocId.Value)
                       )
                        return !r.AlwaysUseMailBox;

                    return false;
                })
                .Select(r => r.Name)
                .Distinct()
                .ToList();

            var count = teamMemberNamesToNotReceiveMail.Count;
            var maxCount = 10;

            if (count > 0)
            {
                string message;

                // Example: 1 name uses the singular text, 2 to 9 the plural list, and 10 or more
                // the count plus the first 10 names.
                if (count < maxCount)
                {
                    if (count == 1)
                        message = _(
                            "Cannot send mail. The following receiver " +
                            "would never receive the mail as it is a " +
                            "team member without a job role who does " +
                            "has not have 'Always use mailbox' enabled: {0}",
                            string.Join(", ",
                                teamMemberNamesToNotReceiveMail)
                        );
                    else
                        message = _(
                            "Cannot send mail. The following {0} " +
                            "receivers would never receive the " +
                            "mail as they are team members without " +
                            "a job role who does " +
                            "has not have 'Always use mailbox' enabled: {1}",
                            count,
                            string.Join(", ",
                                teamMemberNamesToNotReceiveMail)
                        );
                }
                else
                {
                    message = _(
                        "Cannot send mail. {0} receivers would never " +
                        "receive the mail as they are team members " +
                        "without a job role who does " +
                        "has not have 'Always use mailbox' enabled. " +
                        "These include: {1}",
                        count,
                        string.Join(", ",
                            teamMemberNamesToNotReceiveMail.Take(maxCount)
                        )
                    );
                }

                // The advice text is appended in every case.
                message += "\n\n" + _(
                    "Remove these users from the list of recipients or " +
                    "contact an administrator regarding the possibility " +
                    "of having their 'Always use mailbox' setting enabled."
                );

                // MissingResourceException carries the message.
                throw new MissingResourceException(message);
            }
        }

        /// <summary>
        /// Any editor entry, including one from the current user, counts as locked; the first
        /// editor is reported.
        /// </summary>
        private IsDossierLockedForEditResult IsDossierLockedForEdit(
            long dossierNodeId)
        {
            var documentLockKey =
                NodeBase.DocumentLockKey(dossierNodeId);

            var editors = DocumentEditorsHandler.GetDocumentEditors(
                documentLockKey,
                CurrentUserInfo
            );

            // The first editor is reported.
            if (editors.Count > 0)
            {
                return new IsDossierLockedForEditResult
                {
                    EditorInfo = editors[0],
                    IsLockedForEdit = true
                };
            }

            return new IsDossierLockedForEditResult
            {
                IsLockedForEdit = false
            };
        }

        private EsdhParty GetSender(
            long dossierNodeId
        )
        {
            return EsdhPartyHandler.GetSender(
                dossierNodeId, CurrentUserInfo);
        }

        private void ValidateDossierCanEditAndNotLocked(
            F2Dossier dossier,
            bool ignoreLockedDocuments = false
        )
        {
            // Edit rights are checked first, so a user without rights gets that error even when
            // someone is editing.
            var hasRight = dossier.HasEditDocumentsRightsWithResult();
            if (!hasRight.Can)
                throw new ValidationException(_(hasRight.Message));

            // Then the edit entry check runs.
            var isDossierLockedForEditResult =
                IsDossierLockedForEdit(dossier.NodeId);

            if (isDossierLockedForEditResult.IsLockedForEdit)
            {
                ThrowDossierIsLockedException(dossier.Title,
                    isDossierLockedForEditResult
                );
            }
        }

        private F2Dossier ReadDossierThrows(long dossierNodeId, bool useLock)
        {
            // Logs the node id and throws a generic message.
            var dossier = DossierHandler.Read(dossierNodeId, useLock);
            if (dossier == null)
            {
                Logger.Error($"Could not read dossier with NodeId: '{dossierNodeId}'");
                throw new MissingResourceException(_("Could not read dossier."));
            }
            return dossier;
        }

        private void ThrowDossierIsLockedException(
            string dossierTitle,
            IsDossierLockedForEditResult
                isDossierLockedForEditResult)
        {
            // The message names the editor and the start time.
            var message = _(
                "The dossier '{0}' cannot be updated because it has been locked by {1} at {2}.",
                dossierTitle,
                isDossierLockedForEditResult.EditorInfo.UserName,
                isDossierLockedForEditResult
                    .EditorInfo.StartTime
                    .ToDefaultDateTimeString()
            );

            throw new AccessDeniedException(message, false, true);
        }

        private DeleteCaseDossierDTO DeleteCaseBuildDossierDTO(F2Dossier dossier, bool ignoreAccessControl)
        {
            // The advanced DTO with number and title is returned only when access control is
            // ignored.
            if (ignoreAccessControl)
            {
                return new DeleteCaseDossierAdvancedDTO
                {
                    NodeId = dossier.NodeId,
                    DossierNumber = dossier.F2DossierNumber,
                    DossierTitle = dossier.Title
                };
            }
            else
            {
                return new DeleteCaseDossierDTO
                {
                    NodeId = dossier.NodeId
                };
            }
        }

        public long AttachDocumentPDFToDossier(AttachDocumentPDFToDossierArgs args)
        {
            // The document info is read as the current user.
            var document = DocHandler.GetDocumentInfo(args.DocumentNodeId, -1, CurrentUserInfo, false, "You do not have access to this document");

            // Requires an existing PDF.
            if (document.PdfStatus != PdfStatusType.Exist)
                throw new ValidationException(_("The document PDF does not exist."));

            // Returns the new node id.
            return DocHandler.CreatePdfOfDocumentOnNode(document, args.DossierNodeId, CurrentUserInfo, true);
        }

        /// <summary>
        /// Args for one delete; the Can methods each build fresh business logic on the dossier
        /// passed in, not on DossierNodeId.
        /// </summary>
        public class DeleteDossierArgs
        {
            public long DossierNodeId { get; set; }

            public DossierDeletionType DeletionType { get; set; }
            public DeleteNodeContextArgs DeleteNodeContextArgs { get; set; }
            public string DeleteReason { get; set; }
            /// <summary>
            /// Report fields used by the deletion report path.
            /// </summary>
            public long? ReportNodeId { get; set; }
            public bool GenerateReportForDeletedItems { get; set; }

            public CanResult CanDelete(F2Dossier dossier) =>
                new DossierBusinessLogic(dossier)
                    .CanDeleteWithResult();

            public CanResult CanBinForMe(F2Dossier dossier)
            {
                return new DossierBusinessLogic(dossier).CanBinForMe();
            }

            public CanResult CanSoftDeleteForMe(F2Dossier dossier)
            {
                return new DossierBusinessLogic(dossier)
                    .CanSoftDeleteForMe();
            }

        }

        public class DeleteDossierResult
        {
            /// <summary>
            /// Success is derived from ErrorMessage.
            /// </summary>
            public bool Success => ErrorMessage == null;
            public bool Failure => !Success;
            public StatusMessage ErrorMessage { get; set; }
        }

        /// <summary>
        /// Bin marks the dossier binned; SoftDelete is used by DeleteDossiers, the report path and
        /// DeleteDossier.
        /// </summary>
        public enum DossierDeletionType
        {
            Bin,
            SoftDelete
        }

        /// <summary>
        /// For reporting the result of a single dossier delete operation.
        /// </summary>
        public class DeleteDossierDTO
        {
            public bool DossierDeleted { get; set; } = false;

            /// <summary>
            /// If the dossier fails to be deleted, we insert the error thrown here.
            /// </summary>
            public string DeleteException { get; set; }

            /// <summary>
            /// If the report dossier cannot be created, we flag the report as failed.
            /// </summary>
            public bool ReportFailed { get; set; } = false;

            /// <summary>
            /// If the report dossier cannot be created, we insert the error thrown here.
            /// </summary>
            public string ReportException { get; set; }
            /// <summary>
            /// Copied from the args by DeleteDossierInternal.
            /// </summary>
            public long? ReportNodeId { get; set; } = null;

            /// <summary>
            /// For including information on each dossier that was attempted deleted at a given operation.
            /// </summary>
            public List<DeleteCaseDossierDTO> DossierResults { get; set; } = new();

            /// <summary>
            /// If the report cannot be created for some reason or there is some warning.
            /// </summary>
            public List<string> ExtractMergeDataErrors { get; set; } = new();

        }

        /// <summary>
        /// EditorInfo is set only when the dossier is locked for edit.
        /// </summary>
        private class IsDossierLockedForEditResult
        {
            public bool IsLockedForEdit { get; set; }
            public ConcurrentEditorInfo EditorInfo { get; set; }
        }
    }
}
