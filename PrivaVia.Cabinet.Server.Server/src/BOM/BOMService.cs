/*
 * Links dossiers and their parent cases to the BOM integration. It provides initial send values,
 * saves per-case and per-dossier BOM records, sends a dossier and returns its send history. Every
 * public operation first loads the dossier and case through ReadCaseAndDossier or ReadCase. These
 * reject an unknown dossier, a dossier with no parent case, or a case without an ExternalId.
 * Writing operations then assert that the affected nodes are unlocked before calling
 * BOMCaseHandler or BOMDossierHandler. Send runs the full path: validate, add to outbox, lock and
 * stamp the dossier, save both BOM records, set delivery type, publish an AnswerSentEvent, then
 * register the sending on the case record.
 */
using System;
using System.Linq;
using System.Text;
using PrivaVia;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Product.F2.Common;
using PrivaVia.F2.BOMConnector.Messages.InternalMessages;
using log4net;
using PrivaVia.Cabinet.Server.Server.Dossier;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Utility;
using PrivaVia.F2.BOMConnector.BOMAPI;
using PrivaVia.Product.F2.Common.BOM;
using PrivaVia.Cabinet.Server.Server.Case;
using PrivaVia.Castle;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common.CurrentUser;
using EncodingUtility = PrivaVia.EncodingTools.EncodingUtility;
using Rebus.Bus;
using PrivaVia.Cabinet.Server.Server.NodeLock;

namespace PrivaVia.Cabinet.Server.Server.BOM
{
    /// <summary>
    /// GetSendDefaults reads DefaultCaseWorkerIsCurrentUser to decide whether to prefill caseworker
    /// contact details from the current user when a case has no stored BOM record.
    /// </summary>
    public static class BOMSettings
    {
        /// <summary>
        /// Default to use current user as caseworker when writing to Byg og Miljø.
        /// </summary>
        public static readonly AppSetting<bool> DefaultCaseWorkerIsCurrentUser = new("BOM.DefaultCaseWorkerIsCurrentUser", true);

        /// <summary>
        /// The location ("current user" or "local machine") where to find the certificate store.
        /// </summary>
        public static readonly AppSetting<System.Security.Cryptography.X509Certificates.StoreLocation> CertificateLocation = new("BOM.CertificateLocation", System.Security.Cryptography.X509Certificates.StoreLocation.LocalMachine);

        /// <summary>
        /// The thumbprint of the certificate matching the request services certificate.
        /// </summary>
        public static readonly AppSetting<string> CertificateThumbprint = new("BOM.CertificateThumbprint", null);

        /// <summary>
        /// Endpoint of Byg og Miljø's Configuration web service.
        /// </summary>
        public static readonly AppSetting<string> KonfigurationEndpoint = new("BOM.KonfigurationEndpoint", @"https://service.bygogmiljoe.dk/KonfigurationV7.svc");
    }

    public class BOMService
    {
        protected static ILog Logger = LogManager.GetLogger(typeof(BOMService));
        protected static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        private F2DossierHandler DossierHandler { get; set; }
        private CaseService CaseService { get; set; }
        private BOMCaseHandler BOMCaseHandler { get; set; }
        private BOMDossierHandler BOMDossierHandler { get; set; }
        private DeliveryOptionsService DeliveryOptionsService { get; set; }
        private NodeLockService NodeLockService { get; set; }
        /// <summary>
        /// Resolved from the container on every access rather than captured once, so each call sees
        /// the current context's user.
        /// </summary>
        public ICurrentUserService CurrentUserService { get { return ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>(); } }
        private ICurrentUserInformation CurrentUserInformation { get { return CurrentUserService.Context; } }
        private EsdhUserInfo CurrentUserInfo { get { return CurrentUserInformation.CurrentUserInfo; } }

        /// <summary>
        /// Each instance creates its own collaborators directly instead of receiving them.
        /// </summary>
        public BOMService()
        {
            DossierHandler        = new F2DossierHandler();
            CaseService           = new CaseService();
            BOMCaseHandler        = new BOMCaseHandler();
            BOMDossierHandler     = new BOMDossierHandler();
            DeliveryOptionsService = new DeliveryOptionsService();
            NodeLockService       = new NodeLockService();
        }

        /// <summary>
        /// Starts from the configured option lists, using the first entry of each as the default.
        /// Stored BOM records for the dossier and case then override these values. For example, a
        /// case with a stored record returns that record's status, phase, initiative, deadline and
        /// caseworker fields instead of the configured first entries.
        /// </summary>
        public SendDefaultsDTO GetSendDefaults(long dossierNodeId)
        {
            F2Case     _case;
            F2Dossier  dossier;
            ReadCaseAndDossier(dossierNodeId, out _case, out dossier);

            SendDefaultsDTO result;
            // If reading the configuration throws, only HasEndPointError and NotSent are set.
            // Phase, Status and Initiative then stay unset unless a stored case record fills them
            // below.
            try
            {
                result = new SendDefaultsDTO
                {
                    PhaseTypes      = BOMConfigurationProvider.Sagsfaser.Select(kv            => new XmlSerializableKeyValuePair<string, string>(kv.Key, kv.Value)).ToList(),
                    StatusTypes     = BOMConfigurationProvider.Sagsstatuskoder.Select(kv      => new XmlSerializableKeyValuePair<string, string>(kv.Key, kv.Value)).ToList(),
                    InitiativeTypes = BOMConfigurationProvider.Initiativtyper.Select(kv       => new XmlSerializableKeyValuePair<string, string>(kv.Key, kv.Value)).ToList(),

                    DossierStatus   = DossierBOMStatus.NotSent,
                    Phase           = BOMConfigurationProvider.Sagsfaser[0].Key,
                    Status          = BOMConfigurationProvider.Sagsstatuskoder[0].Key,
                    Initiative      = BOMConfigurationProvider.Initiativtyper[0].Key,
                    Deadline        = null
                };
            }
            catch (Exception e)
            {
                Logger.Error("Could not access BOM service.", e);
                result = new SendDefaultsDTO
                {
                    HasEndPointError = true,
                    DossierStatus = DossierBOMStatus.NotSent
                };
            }

            // The stored dossier record, if any, supplies the dossier's send status; without one
            // it stays NotSent.
            var bomDossier = BOMDossierHandler.GetNullable(dossier.NodeId);
            if (bomDossier != null)
                result.DossierStatus = bomDossier.Status;

            var bomCase = BOMCaseHandler.GetNullable(_case.NodeId);
            if (bomCase != null)
            {
                result.Status = bomCase.Status;
                result.Phase = bomCase.Phase;
                result.Initiative = bomCase.Initiative;
                result.Deadline = bomCase.Deadline;
                result.CaseWorkerName = bomCase.CaseWorkerName;
                result.CaseWorkerEMail = bomCase.CaseWorkerEMail;
                result.CaseWorkerPhoneNumber = bomCase.CaseWorkerPhoneNumber;
            }
            else if (BOMSettings.DefaultCaseWorkerIsCurrentUser)
            {
                // Reached only when the case has no record and the setting is on. The caseworker
                // fields come from the current user's staff record.
                var user = UserHandler.GetUser(CurrentUserInfo.StaffId);
                result.CaseWorkerName = user.DocTitle;
                result.CaseWorkerEMail = user.UserEMail;
                result.CaseWorkerPhoneNumber = user.UserWorkPhone;
            }
            return result;
        }

        /// <summary>
        /// Saves the record for the dossier's parent case, after checking that both the case and
        /// the dossier are unlocked.
        /// </summary>
        public BOMCase SaveCase(BOMCaseSaveDossierArgs args)
        {
            F2Case _case;
            F2Dossier dossier;
            ReadCaseAndDossier(args.DossierNodeId, out _case, out dossier);
            NodeLockService.AssertNotLocked(_case.NodeId);
            NodeLockService.AssertNotLocked(dossier.NodeId);

            return BOMCaseHandler.CreateOrUpdate(
                _case.NodeId, args.Status, args.Phase, args.Initiative, args.Deadline,
                args.CaseWorkerName, args.CaseWorkerEMail, args.CaseWorkerPhoneNumber
            );
        }

        /// <summary>
        /// Keyed directly by case: only the case lock is checked and no dossier is read.
        /// </summary>
        public BOMCase SaveCase(BOMCaseSaveCaseArgs args)
        {
            F2Case _case;
            ReadCase(args.CaseNodeId, out _case);
            NodeLockService.AssertNotLocked(_case.NodeId);

            return BOMCaseHandler.CreateOrUpdate(
                _case.NodeId,
                args.Status,
                args.Phase,
                args.Initiative,
                args.Deadline,
                args.CaseWorkerName,
                args.CaseWorkerEMail,
                args.CaseWorkerPhoneNumber
                );
        }

        /// <summary>
        /// Saves the dossier's status and log entry. The case is read only to validate the parent
        /// link and check its lock.
        /// </summary>
        public BOMDossier SaveDossier(BOMDossierSaveArgs args)
        {
            F2Case _case;
            F2Dossier dossier;
            ReadCaseAndDossier(args.DossierNodeId, out _case, out dossier);
            NodeLockService.AssertNotLocked(_case.NodeId);
            NodeLockService.AssertNotLocked(dossier.NodeId);
            return BOMDossierHandler.CreateOrUpdate(args.DossierNodeId, args.Status, args.LogEntry);
        }

        /// <summary>
        /// Send calls this first, so a dossier without a dossier document is rejected before
        /// anything is read or written.
        /// </summary>
        private void AssertDossierDocumentExist(F2Dossier dossier)
        {
            if (!dossier.HasDossierDocument) throw new ValidationException(@_("Dossier document does not exist."));
        }

        public void Send(SendArgs args)
        {
            F2Case c;
            F2Dossier d;
            ReadCaseAndDossier(args.NodeId, out c, out d);
            AssertDossierDocumentExist(d);

            // Read before any state change, so a failing document read leaves the dossier and
            // records untouched. The text is null unless the document is a non-empty .txt file.
            string dossierText = ReadDossierText(d);

            NodeLockService.AssertNotLocked(c.NodeId);
            NodeLockService.AssertNotLocked(d.NodeId);

            // DocSearchId is required because its value becomes SenderPartyNo in the published
            // event.
            EsdhParty EsdhSender = EsdhPartyHandler.GetSender(d.NodeId, CurrentUserInfo);
            if (EsdhSender == null) throw new UIApplicationException(string.Format("Could not find a sender party on dossier '{0}' ({1})", d.Title, d.DocumentNumber));
            if (EsdhSender.DocSearchId == null)
                throw new UIApplicationException(string.Format("Sender '{0}' does not have a party number", EsdhSender.DisplayTitle));

            // The existing dossier record, if any, feeds the resend check in VerifySend.
            var bd = BOMDossierHandler.GetNullable(d.NodeId);
            VerifySend(c, d, args, bd);

            // Side effects start here; every step above only reads and validates.
            new F2.Services.DossierLocationService().AddDossierToOutbox(d.NodeId, UserHandler.GetUserId(CurrentUserInfo.StaffId));

            // Indicate that dossier is registered in Byg og Miljø and any previous Byg og Miljø error should be ignored
            NodeInfo.F2NodeInfoHandler infoHandler = new NodeInfo.F2NodeInfoHandler();
            infoHandler.DeleteNodeInfoForNode(d.NodeId, null, NodeInfoTypes.SendToBOM);
            
            // The stamped dossier is saved before the case and dossier records are written.
            d.MailSendDate = DateTime.Now;
            d.DossierType = DossierTypes.BOM;
            d.DocumentsLocked = true;
            DossierHandler.Update(new F2DossierHandler.UpdateDossierArgs(d));
            // d.parentId is the node ReadCase loaded c from, so this updates the same case that
            // passed the lock check.
            var newCase = BOMCaseHandler.CreateOrUpdate(d.parentId, args.Status, args.Phase, args.Initiative, args.Deadline, args.CaseWorkerName, args.CaseWorkerEMail, args.CaseWorkerPhoneNumber);
            // Marking the record Sent makes a later Send fail VerifySend until the status becomes
            // NotSent or SendFailed again. Its ResponseId is copied into the event.
            bd = BOMDossierHandler.CreateOrUpdate(d.NodeId, DossierBOMStatus.Sent, null);

            DeliveryOptionsDTO deliveryOptions = new DeliveryOptionsDTO(d.NodeId, true, true, DeliveryTypes.BOM);
            DeliveryOptionsService.UpdateDeliveryType(deliveryOptions);

            // Published through Rebus's synchronous API, so Send does not return until the publish
            // call completes.
            IBus bus = ObjectContainer.PrivaViaInstance.Resolve<IBus>();
            AnswerSentEvent answerSentEvent = new AnswerSentEvent();
            answerSentEvent.Title = d.Title;
            answerSentEvent.SenderPartyNo = EsdhSender.DocSearchId.Value;
            answerSentEvent.SentDate = args.LetterDate;
            // The ModifiedSinceLastSent flags are copied before RegisterSending runs, so they
            // describe changes made since the previous sending.
            answerSentEvent.StatusUpdated = newCase.StatusModifiedSinceLastSent;
            answerSentEvent.Status = args.Status;
            answerSentEvent.Phase = args.Phase;
            answerSentEvent.Initiative = args.Initiative;
            answerSentEvent.Deadline = args.Deadline;
            answerSentEvent.CaseWorkerUpdated = newCase.CaseWorkerModifiedSinceLastSent;
            answerSentEvent.CaseWorkerName = args.CaseWorkerName;
            answerSentEvent.CaseWorkerEMail = args.CaseWorkerEMail;
            answerSentEvent.CaseWorkerPhoneNumber = args.CaseWorkerPhoneNumber;
            answerSentEvent.CaseNodeId = c.NodeId;
            answerSentEvent.MatterNodeId = args.NodeId;
            answerSentEvent.BOMSagID = c.ExternalId;
            answerSentEvent.ResponseId = bd.ResponseId;
            answerSentEvent.DossierText = dossierText;

            bus.Advanced.SyncBus.Publish(answerSentEvent);

            // Called only after a successful publish, then the case record is saved. A publish
            // that throws leaves the sending unregistered on the case.
            newCase.RegisterSending();
            BOMCaseHandler.Update(newCase);
        }

        /// <summary>
        /// Checks run in order and the first failure throws. They reject a non-active version, a
        /// title over 50 characters, a caseworker name or e-mail over 50, or a phone number over
        /// 20. Null caseworker fields pass the length checks. The last check rejects a dossier
        /// whose record exists with a status other than NotSent or SendFailed. For example, a
        /// SendFailed dossier may be sent again, while a Sent one is refused.
        /// </summary>
        private void VerifySend(F2Case c, F2Dossier d, SendArgs args, BOMDossier bd)
        {
            if (!d.ActiveVersion) throw new ValidationException(@_("Only the active version can be sent."));

            if (d.Title.Length > 50)
                throw new ValidationException("Aktens titel er for lang til Byg og Miljø (maks. 50 tegn)");
            if (args.CaseWorkerName != null && args.CaseWorkerName.Length > 50)
                throw new ValidationException("Sagsbehandlerens navn er for lang til Byg og Miljø (maks. 50 tegn)");
            if (args.CaseWorkerEMail != null && args.CaseWorkerEMail.Length > 50)
                throw new ValidationException("Sagsbehandlerens e-mail er for lang til Byg og Miljø (maks. 50 tegn)");
            if (args.CaseWorkerPhoneNumber != null && args.CaseWorkerPhoneNumber.Length > 20)
                throw new ValidationException("Sagsbehandlerens telefonnummer er for langt til Byg og Miljø (maks. 20 tegn)");

            if (bd != null && bd.Status != DossierBOMStatus.NotSent && bd.Status != DossierBOMStatus.SendFailed)
                throw new ValidationException("Akten er allerede sendt og kan ikke sendes igen");
        }

        /// <summary>
        /// The case and dossier are read only for validation. A dossier with no BOM record yields
        /// an empty history string.
        /// </summary>
        public HistoryDTO GetHistory(long dossierNodeId)
        {
            F2Case _case;
            F2Dossier dossier;
            ReadCaseAndDossier(dossierNodeId, out _case, out dossier);
            var bd = BOMDossierHandler.GetNullable(dossierNodeId);
            return new HistoryDTO
            {
                History = bd != null ? bd.History : ""
            };
        }

        /// <summary>
        /// A null dossier covers both an unknown ID and one the user cannot read. A parentId of
        /// zero or below means the dossier has no case.
        /// </summary>
        private void ReadCaseAndDossier(long dossierNodeId, out F2Case c, out F2Dossier d)
        {
            d = DossierHandler.Read(dossierNodeId);
            if (d == null)
                throw new InvalidOperationException("Unknown dossier ID (or no access to it)");
            if (d.parentId <= 0L)
                throw new InvalidOperationException("Cannot send dossier to Byg og Miljø without associated case (invalid case ID).");

            ReadCase(d.parentId, out c);
        }

        /// <summary>
        /// Returns null unless the dossier document ID resolves and the document has the exact
        /// extension ".txt" with non-empty data. For example, a .pdf document, or ".TXT" under the
        /// case-sensitive comparison, yields null.
        /// </summary>
        private string ReadDossierText(F2Dossier d)
        {
            string document = null;

            if (!d.DossierDocumentId.HasValue) return document;

            if (DocHandler.DocumentIdInfo(d.DossierDocumentId.Value, out long documentId, out short documentVersion))
            {
                byte[] data; string contentType;

                Document doc = DocHandler.GetDocumentUnLogged(out data, out contentType, documentId, documentVersion, true, CurrentUserInfo, false, "You do not have access to this document");
                if (doc != null && doc.FileExtension == ".txt" && data != null && data.Length > 0)
                {
                    document = EncodingUtility.GetString(data, false);
                }
            }
            return document;
        }

        /// <summary>
        /// ExternalId is required because Send forwards it as BOMSagID in the published event.
        /// </summary>
        private void ReadCase(long caseNodeId, out F2Case c)
        {
            c = CaseService.Read(caseNodeId, false);
            if (c == null)
                throw new InvalidOperationException("Byg og Miljø dossier needs an associated case (no case found).");
            if (string.IsNullOrEmpty(c.ExternalId))
                throw new InvalidOperationException("Byg og Miljø dossier needs ExternalId on associated case (assuming ExternalId = BOM-sag-Id).");
        }
    }
}
