using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Cabinet.Server.Log;
using PrivaVia.Cabinet.Server.Server.Dossier;
using PrivaVia.Cabinet.Server.Server.F2.Services;
using PrivaVia.Cabinet.Server.Server.Party;
using PrivaVia.Cabinet.Server.Server.PushNotifications;
using PrivaVia.Castle;
using PrivaVia.F2.BOMConnector.BOMAPI;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.BOM;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.DossierOperations;
using CuttingEdge.Conditions;
using static PrivaVia.Product.F2.Common.F2Dossier;

using DossierOperations = PrivaVia.Product.F2.Common.DossierOperations;
namespace PrivaVia.Cabinet.Server.Server.F2
{
    /// <summary>
    /// DossierImport factory
    /// </summary>
    public class F2DossierImportFactory
    {
        /// <summary>
        /// Source of incoming dossier
        /// </summary>
        public enum DossierSource
        {
            /// <summary>
            /// Email
            /// </summary>
            Email = 0,
            /// <summary>
            /// BOM
            /// </summary>
            BOM = 1
        }

        /// <summary>
        /// Create mail creator type
        /// </summary>
        public enum MailCreatorType
        {
            /// <summary>Personal</summary>
            Personal,
            /// <summary>Unit</summary>
            Unit
        }

        /// <summary>Type of case creators responsible</summary>
        public enum ResponsibleCondition
        {
            /// <summary>
            /// Responsible required
            /// </summary>
            ResponsibleRequired,
            /// <summary>
            /// Responsible not required
            /// </summary>
            ResponsibleNotRequired
        }

        /// <summary>Type of logstatement condition</summary>
        public enum LogstatementCondition
        {
            /// <summary>
            /// Logstatement required
            /// </summary>
            LogstatementRequired,
            /// <summary>
            /// Logstatement not required
            /// </summary>
            LogstatementNotRequired
        }

        /// <summary>
        /// Current user
        /// </summary>
        protected EsdhUserInfo CurrentUser { get; set; }


        /// <summary>
        /// Dossier handler
        /// </summary>
        protected F2DossierHandler DossierHandler { get; set; }

        /// <summary>
        /// Dossier Deliver Options handler
        /// </summary>
        protected DeliveryOptionsService DossierBehaviorService { get; set; }

        /// <summary>
        /// Bom dossier handler
        /// </summary>
        protected BOMDossierHandler BOMDossierHandler { get; set; }

        /// <summary>
        /// Constructs a new DossierImport object
        /// </summary>
        public F2DossierImportFactory()
            : this(ObjectContainer.Instance.Resolve<ICurrentUserService>().Context.CurrentUserInfo)
        {
        }

        /// <summary>
        /// Constructs a new DossierImport object
        /// </summary>
        /// <param name="currentUser"></param>
        public F2DossierImportFactory(EsdhUserInfo currentUser)
        {
            // Each factory owns its own handlers, and the BOM handler is bound to the same user
            // that is used for logging.
            CurrentUser = currentUser;
            DossierHandler = new F2DossierHandler();
            DossierBehaviorService = new DeliveryOptionsService();
            BOMDossierHandler = new BOMDossierHandler(currentUser);
        }

        /// <summary>
        /// Create a dossier without documents or direction.
        /// </summary>
        /// <param name="title">The title of the new dossier. Required.</param>
        /// <param name="responsible">The dossier creator/responsible. Required.</param>
        /// <param name="logStatement">If specified, the dossier will not append the 'Case created' log statement. Optional.</param>
        /// <param name="caseNodeId">The case that the new dossier will belong to. If not specified, one will be created. Optional.</param>
        /// <param name="accessType">The access the dossier will have for the responsible. Defaults to the dossier default access type.</param>
        /// <param name="bodyText">The bodytext. Optional.</param>
        /// <param name="isFromScanner">True if this dossier is a scanned mail dossier.</param>
        /// <param name="archived">True if the dossier is archived.</param>
        /// <param name="documentsLocked">True if the dossier documents will be locked.</param>
        /// <param name="letterDate">The dossier letter date.</param>
        /// <param name="receivedDate">The dossier received date.</param>
        /// <param name="sentDate">The dossier sent date.</param>
        /// <param name="remindDate">The date that the agent user should be reminded of this dossier.</param>
        /// <param name="sender">The sender of the dossier. Optional.</param>
        /// <param name="receivers">The receivers of the dossier. Optional.</param>
        /// <param name="ccReceivers">Carbon copy receivers. Optional.</param>
        /// <param name="bccReceivers">Blind carbon copy receivers. Optional.</param>
        /// <param name="involvedParties">Involved parties. Optional.</param>
        /// <param name="supplCaseWorkers">Additional case workers. Optional.</param>
        /// <param name="skipCreateLocation">Skip the creation of the dossier document location for responibles current inbox.</param>
        /// <param name="deliveryType">Indicates the type of delivery.</param>
        /// <param name="keywords">Keywords for the dossier.</param>
        /// <param name="skipCreateLocationForCaseWorkers">Skip the creation of the document location for case workers</param>
        public long CreateBasicDossier(
            string title,
            PartyReference responsible,
            string logStatement,
            long? caseNodeId = null,
            AccessTypes? accessType = null,
            string bodyText = null,
            bool isFromScanner = false,
            bool archived = false,
            bool documentsLocked = false,
            DateTime? letterDate = null,
            DateTime? receivedDate = null,
            DateTime? sentDate = null,
            DateTime? remindDate = null,
            PartyReference sender = null,
            IEnumerable<PartyReference> receivers = null,
            IEnumerable<PartyReference> ccReceivers = null,
            IEnumerable<PartyReference> bccReceivers = null,
            IEnumerable<PartyReference> involvedParties = null,
            IEnumerable<EsdhParty> supplCaseWorkers = null,
            bool skipCreateLocation = false,
            DeliveryTypes? deliveryType = null,
            List<KeyWord> keywords = null,
            bool skipCreateLocationForCaseWorkers = false)
        {
            var dossier = CreateDossier(
                        title,
                        responsible,
                        logStatement,
                        caseNodeId,
                        bodyText,
                        isFromScanner,
                        mailCreator: MailCreatorType.Unit,
                        responsibleCondition: ResponsibleCondition.ResponsibleRequired,
                        logstatementCondition: LogstatementCondition.LogstatementRequired,
                        skipCreateLocation: skipCreateLocation,
                        deliveryType: deliveryType.GetValueOrDefault());
            dossier.DossierType = DossierTypes.DraftDossier;
            dossier.DocumentType = DocumentTypes.Document;
            dossier.DocumentsLocked = documentsLocked;
            // Without an explicit access type the default depends only on whether a responsible
            // was passed.
            dossier.AccessType = accessType ?? GetDossierDefaultAccessType(responsible != null);
            dossier.Archived = archived;
            dossier.DossierDate = letterDate;
            dossier.MailReceivedDate = receivedDate;
            dossier.MailSendDate = sentDate;
            dossier.RemindDate = remindDate;

            // A null list becomes empty so the two filters below can run; each party falls into
            // exactly one of them.
            supplCaseWorkers = supplCaseWorkers ?? new List<EsdhParty>();
            // Individuals and distribution lists count as case workers, even when a distribution
            // list is flagged as an organization.
            var supplementaryCaseWorkersNotOrg = supplCaseWorkers.Where(supplementaryCaseWorker => !supplementaryCaseWorker.IsOrganization || supplementaryCaseWorker.IsDistributionList);
            // Only organizations that are not distribution lists count as units; this is the exact
            // complement of the filter above.
            var supplementaryCaseWorkersOrg = supplCaseWorkers.Where(supplementaryCaseWorker => supplementaryCaseWorker.IsOrganization && !supplementaryCaseWorker.IsDistributionList);

            // Responsible is dereferenced without a null check, which relies on CreateDossier
            // having required it through ResponsibleRequired.
            DossierHandler.Update(
                dossier.NodeId,
                dossier,
                responsible.GetEsdhParty(),
                sender?.GetEsdhParty(),
                (receivers ?? new List<PartyReference>()).Select(r => r.GetEsdhParty()).ToList(),
                (ccReceivers ?? new List<PartyReference>()).Select(r => r.GetEsdhParty()).ToList(),
                (bccReceivers ?? new List<PartyReference>()).Select(r => r.GetEsdhParty()).ToList(),
                null,
                supplementaryCaseWorkersOrg.ToList(),
                supplementaryCaseWorkersNotOrg.ToList(),
                (involvedParties ?? new List<PartyReference>()).Select(r => r.GetEsdhParty()).ToList(),
                keywords,
                F2Dossier.SecurityGroupActions.DoNotModifySecurityGroups,
                null,
                null,
                null,
                skipCreateLocationForCaseWorkers: skipCreateLocationForCaseWorkers);

            return dossier.NodeId;
        }

        /// <summary>
        /// Create a dossier
        /// </summary>
        /// <param name="title">The title of the new dossier. Required.</param>
        /// <param name="responsible">The dossier creator/responsible.</param>
        /// <param name="logStatement">If specified, the dossier will not append the 'Case created' log statement. Optional.</param>
        /// <param name="source">Origin of incoming dossier</param>
        /// <param name="receivedDate">The dossier received date. Defaults to Now. Optional.</param>
        /// <param name="remindDate">The date that the agent user should be reminded of this dossier. Optional.</param>
        /// <param name="letterDate">The dossier letter date. Optional.</param>
        /// <param name="sentDate">The dossier sent date. Optional.</param>
        /// <param name="caseNodeId">The case that the new dossier will belong to. If not specified, one will be created. Optional.</param>
        /// <param name="accessType">The access the dossier will have for the responsible. Defaults to Journal.</param>
        /// <param name="bodyText">The bodytext. Optional.</param>
        /// <param name="archived">True if the dossier is archived. Optional.</param>
        /// <param name="sender">The sender of the dossier. Optional.</param>
        /// <param name="receivers">The receivers of the dossier. Optional.</param>
        /// <param name="ccReceivers">Carbon copy receivers. Optional.</param>
        /// <param name="bccReceivers">Blind carbon copy receivers. Optional.</param>
        /// <param name="involvedParties">Involved parties. Optional.</param>
        /// <param name="supplCaseWorkers">Additional case workers. Optional.</param>
        /// <param name="keywords">Keywords for the dossier. Optional.</param>
        /// <param name="skipCreateLocationForCaseWorkers">Skip the creation of the document location for case workers. Optional.</param>
        public long CreateIncomingDossier(
            string title,
            PartyReference responsible,
            string logStatement,
            DossierSource source,
            DateTime? receivedDate = null,
            DateTime? remindDate = null,
            DateTime? letterDate = null,
            DateTime? sentDate = null,
            long? caseNodeId = null,
            AccessTypes accessType = AccessTypes.Involved,
            string bodyText = null,
            bool archived = false,
            PartyReference sender = null,
            IEnumerable<PartyReference> receivers = null,
            IEnumerable<PartyReference> ccReceivers = null,
            IEnumerable<PartyReference> bccReceivers = null,
            IEnumerable<PartyReference> involvedParties = null,
            IEnumerable<EsdhParty> supplCaseWorkers = null,
            MailCreatorType mailCreator = MailCreatorType.Unit,
            ResponsibleCondition responsibleCondition = ResponsibleCondition.ResponsibleRequired,
            LogstatementCondition logstatementCondition = LogstatementCondition.LogstatementRequired,
            List<KeyWord> keywords = null,
            bool skipCreateLocationForCaseWorkers = false)
        {
            // A missing received date defaults to the local server time at creation.
            if (receivedDate == null)
                receivedDate = DateTime.Now;

            // A null list becomes empty; individuals and distribution lists go to case workers,
            // other organizations go to units.
            supplCaseWorkers = supplCaseWorkers ?? new List<EsdhParty>();
            var supplementaryCaseWorkersNotOrg = supplCaseWorkers.Where(supplementaryCaseWorker => !supplementaryCaseWorker.IsOrganization || supplementaryCaseWorker.IsDistributionList);
            var supplementaryCaseWorkersOrg = supplCaseWorkers.Where(supplementaryCaseWorker => supplementaryCaseWorker.IsOrganization && !supplementaryCaseWorker.IsDistributionList);

            var dossier = CreateDossier(
                title,
                responsible,
                logStatement,
                caseNodeId,
                bodyText,
                isIncommingMail: true,
                mailCreator: mailCreator,
                responsibleCondition: responsibleCondition,
                logstatementCondition: logstatementCondition,
                deliveryType: source == DossierSource.Email ? DeliveryTypes.None : DeliveryTypes.BOM);

            DossierTypes dossierType;
            switch (source)
            {
                case DossierSource.Email:
                    dossierType = DossierTypes.ReceivedMail;
                    break;
                case DossierSource.BOM:
                    dossierType = DossierTypes.BOM;
                    // Incoming BOM orders are marked Received here, while outgoing ones are marked
                    // Sent; this call runs before the dossier type is assigned and before Update
                    // persists it.
                    BOMDossierHandler.CreateOrUpdate(dossier.NodeId, DossierBOMStatus.Received);
                    break;
                default:
                    // Only Email and BOM are handled; an enum value outside these, for example a
                    // cast integer, throws after the dossier has already been created by
                    // CreateDossier.
                    throw new InvalidOperationException($"Unhandled incoming dossier type '{source}'");
            }

            dossier.DossierType = dossierType;
            dossier.DocumentType = DocumentTypes.NoDocument;
            // Incoming mail dossiers always lock their documents and carry no document type.
            dossier.DocumentsLocked = true;
            dossier.AccessType = accessType;
            dossier.MailReceivedDate = receivedDate;
            dossier.RemindDate = remindDate;
            dossier.DossierDate = letterDate;
            dossier.MailSendDate = sentDate;
            dossier.Archived = archived;
            dossier.IsImportedFromMail = true;
            // The responsible may be null here because the caller can pass ResponsibleNotRequired.
            DossierHandler.Update(
                dossier.NodeId,
                dossier,
                responsible?.GetEsdhParty(),
                sender?.GetEsdhParty(),
                (receivers ?? new List<PartyReference>()).Select(r => r.GetEsdhParty()).ToList(),
                (ccReceivers ?? new List<PartyReference>()).Select(r => r.GetEsdhParty()).ToList(),
                (bccReceivers ?? new List<PartyReference>()).Select(r => r.GetEsdhParty()).ToList(),
                null,
                supplementaryCaseWorkersOrg.ToList(),
                supplementaryCaseWorkersNotOrg.ToList(),
                (involvedParties ?? new List<PartyReference>()).Select(r => r.GetEsdhParty()).ToList(),
                keywords,
                F2Dossier.SecurityGroupActions.DoNotModifySecurityGroups,
                null,
                null,
                null,
                skipCreateLocationForCaseWorkers: skipCreateLocationForCaseWorkers);

            return dossier.NodeId;
        }

        /// <summary>
        /// Legacy method. Do NOT use for new features!
        /// Create a dossier
        /// </summary>
        /// <param name="title">The title of the new dossier. Required.</param>
        /// <param name="responsible">The dossier creator/responsible.</param>
        /// <param name="logStatement">If specified, the dossier will not append the 'Case created' log statement. Optional.</param>
        /// <param name="receivedDate">The dossier received date. Defaults to Now. Optional.</param>
        /// <param name="remindDate">The date that the agent user should be reminded of this dossier. Optional.</param>
        /// <param name="letterDate">The dossier letter date. Optional.</param>
        /// <param name="sentDate">The dossier sent date. Optional.</param>
        /// <param name="caseNodeId">The case that the new dossier will belong to. If not specified, one will be created. Optional.</param>
        /// <param name="accessType">The access the dossier will have for the responsible. Defaults to Journal.</param>
        /// <param name="bodyText">The bodytext. Optional.</param>
        /// <param name="archived">True if the dossier is archived. Optional.</param>
        /// <param name="sender">The sender of the dossier. Optional.</param>
        /// <param name="receivers">The receivers of the dossier. Optional.</param>
        /// <param name="ccReceivers">Carbon copy receivers. Optional.</param>
        /// <param name="bccReceivers">Blind carbon copy receivers. Optional.</param>
        /// <param name="involvedParties">Involved parties. Optional.</param>
        /// <param name="supplCaseWorkers">Additional case workers. Optional.</param>
        /// <param name="mailCreator">The creator of the email. Defaults to Unit.</param>
        /// <param name="replyToDossierNodeId">If specified, the dossier will be linked to the original dossier.</param>
        /// <param name="deliveryType">Indicates the type of delivery. Defaults to Normal.</param>
        /// <param name="omitAddReceversToInboxes">Omit add receivers to case inboxes</param>
        /// <param name="skipCreateLocationForCaseWorkers">Skip create document location for case workers inboxes options</param>
        /// <param name="keywords">Keywords for the dossier. Optional.</param>
        /// <param name="skipCaseHelp">Omit notification to the case workers but grant the document access</param>
        public long CreateIncomingDossierAndAddToInboxes(
            string title,
            PartyReference responsible,
            string logStatement,
            DateTime? receivedDate = null,
            DateTime? remindDate = null,
            DateTime? letterDate = null,
            DateTime? sentDate = null,
            long? caseNodeId = null,
            AccessTypes accessType = AccessTypes.Involved,
            string bodyText = null,
            bool archived = false,
            PartyReference sender = null,
            IEnumerable<PartyReference> receivers = null,
            IEnumerable<PartyReference> ccReceivers = null,
            IEnumerable<PartyReference> bccReceivers = null,
            IEnumerable<PartyReference> involvedParties = null,
            IEnumerable<EsdhParty> supplCaseWorkers = null,
            MailCreatorType mailCreator = MailCreatorType.Unit,
            long? replyToDossierNodeId = null,
            ResponsibleCondition responsibleCondition = ResponsibleCondition.ResponsibleRequired,
            LogstatementCondition logstatementCondition = LogstatementCondition.LogstatementRequired,
            DeliveryTypes deliveryType = DeliveryTypes.None,
            bool omitAddReceversToInboxes = false,
            List<KeyWord> keywords = null,
            bool skipCreateLocationForCaseWorkers = false,
            bool skipCaseHelp = false)
        {
            // A missing received date defaults to the local server time at creation.
            if (receivedDate == null)
                receivedDate = DateTime.Now;

            var dossier = CreateDossier(
                title,
                responsible,
                logStatement,
                caseNodeId,
                bodyText,
                isIncommingMail: true,
                mailCreator: mailCreator,
                responsibleCondition: responsibleCondition,
                logstatementCondition: logstatementCondition,
                deliveryType: deliveryType);
            dossier.DossierType = DossierTypes.ReceivedMail;
            dossier.DocumentType = DocumentTypes.NoDocument;
            dossier.DocumentsLocked = true;
            dossier.AccessType = accessType;
            dossier.MailReceivedDate = receivedDate;
            dossier.RemindDate = remindDate;
            dossier.DossierDate = letterDate;
            dossier.MailSendDate = sentDate;
            dossier.Archived = archived;
            dossier.IsImportedFromMail = true;
            dossier.ReplyToDossier = replyToDossierNodeId;

            supplCaseWorkers = supplCaseWorkers ?? new List<EsdhParty>();
            var supplementaryCaseWorkersNotOrg = supplCaseWorkers.Where(supplementaryCaseWorker => !supplementaryCaseWorker.IsOrganization || supplementaryCaseWorker.IsDistributionList);
            var supplementaryCaseWorkersOrg = supplCaseWorkers.Where(supplementaryCaseWorker => supplementaryCaseWorker.IsOrganization && !supplementaryCaseWorker.IsDistributionList);
            // Access for parties without access is replaced rather than merged, and the dossier
            // security group is updated along with the parties.
            DossierHandler.Update(new F2DossierHandler.UpdateDossierArgs(dossier)
            {
                Responsible = responsible?.GetEsdhParty(),
                Sender = sender?.GetEsdhParty(),
                Receivers = (receivers == null) ? new List<EsdhParty>(0) : receivers.Select(r => r.GetEsdhParty()).ToList(),
                CcList = (ccReceivers == null) ? new List<EsdhParty>(0) : ccReceivers.Select(r => r.GetEsdhParty()).ToList(),
                BccList = (bccReceivers == null) ? new List<EsdhParty>(0) : bccReceivers.Select(r => r.GetEsdhParty()).ToList(),
                InvolvedParties = (involvedParties == null) ? new List<EsdhParty>(0) : involvedParties.Select(r => r.GetEsdhParty()).ToList(),
                SupplCaseWorkers = supplementaryCaseWorkersNotOrg.ToList(),
                SupplUnits = supplementaryCaseWorkersOrg.ToList(),
                SecurityGroupAction = F2Dossier.SecurityGroupActions.ModifyDossierSecurityGroups,
                PartiesWithoutAccessArgs =
                    new DossierOperations.PartiesWithoutAccessArgs
                    { Mode = DossierOperations.PartiesWithoutAccessArgs.AccessHandlingModeType.IgnoreAccessRestriction },
                Keywords = keywords,
                SkipInboxForCaseWorkers = skipCreateLocationForCaseWorkers,
                SkipCaseHelp = skipCaseHelp
            });

            // Receivers are added to inboxes only when the dossier has a sent date and at least
            // one receiver, and the caller has not opted out. A null receivers collection makes
            // the count comparison false, so nothing is added.
            if (!omitAddReceversToInboxes && dossier.MailSendDate != null && receivers?.Count() > 0)
            {
                // The origin string is the full type name plus this method's name, for example
                // "PrivaVia.Cabinet.Server.Server.F2.F2DossierImportFactory.CreateIncomingDossierAndAddToInboxes",
                // and is passed to the push message.
                var origin = GetType().FullName + "." + System.Reflection.MethodBase.GetCurrentMethod().Name;
                AddToInbox(dossier, receivers, origin);
            }

            return dossier.NodeId;
        }

        /// <summary>
        /// Create a dossier
        /// </summary>
        /// <param name="title">The title of the new dossier. Required.</param>
        /// <param name="responsible">The dossier creator/responsible.</param>
        /// <param name="logStatement">If specified, the dossier will not append the 'Case created' log statement. Optional.</param>
        /// <param name="caseNodeId">The case that the new dossier will belong to. If not specified, one will be created. Optional.</param>
        /// <param name="letterDate">The dossier letter date. Optional.</param>
        /// <param name="sentDate">The dossier sent date. Optional.</param>
        /// <param name="remindDate">The date that the agent user should be reminded of this dossier. Optional.</param>
        /// <param name="accessType">The access the dossier will have for the responsible. Defaults to Journal.</param>
        /// <param name="bodyText">The bodytext. Optional.</param>
        /// <param name="archived">True if the dossier is archived. Optional.</param>
        /// <param name="sender">The sender of the dossier. Optional.</param>
        /// <param name="receivers">The receivers of the dossier. Optional.</param>
        /// <param name="ccReceivers">Carbon copy receivers. Optional.</param>
        /// <param name="bccReceivers">Blind carbon copy receivers. Optional.</param>
        /// <param name="involvedParties">Involved parties. Optional.</param>
        /// <param name="supplCaseWorkers">Additional case workers. Optional.</param>
        /// <param name="source">Origin of outgoing dossier</param>
        /// <param name="skipCreateLocation">Skip the creation of the dossier document location for responibles current inbox.</param>
        /// <param name="deliveryType">Indicates the type of delivery. Defaults to Normal for email and Bom otherwise.</param>
        /// <param name="keywords">Keywords belonging to a dossier</param>
        /// <param name="skipCreateLocationForCaseWorkers">Skip the creation of the document location for case workers</param>
        public long CreateOutgoingMailDossier(
            string title,
            PartyReference responsible,
            string logStatement,
            long? caseNodeId = null,
            DateTime? letterDate = null,
            DateTime? sentDate = null,
            DateTime? remindDate = null,
            AccessTypes accessType = AccessTypes.Involved,
            string bodyText = null,
            bool archived = false,
            PartyReference sender = null,
            IEnumerable<PartyReference> receivers = null,
            IEnumerable<PartyReference> ccReceivers = null,
            IEnumerable<PartyReference> bccReceivers = null,
            IEnumerable<PartyReference> involvedParties = null,
            IEnumerable<EsdhParty> supplCaseWorkers = null,
            DossierSource source = DossierSource.Email,
            bool skipCreateLocation = false,
            DeliveryTypes? deliveryType = null,
            List<KeyWord> keywords = null,
            bool skipCreateLocationForCaseWorkers = false)
        {
            // When no delivery type is given it follows the source: Email maps to Normal and BOM
            // maps to Bom. An explicit delivery type always wins, even if it disagrees with the
            // source.
            var dossier = CreateDossier(title, responsible, logStatement, caseNodeId, bodyText, deliveryType: deliveryType ?? (source == DossierSource.Email ? DeliveryTypes.None : DeliveryTypes.BOM), skipCreateLocation: skipCreateLocation);

            switch (source)
            {
                case DossierSource.Email:
                    dossier.DossierType = DossierTypes.SendMail;
                    break;
                case DossierSource.BOM:
                    dossier.DossierType = DossierTypes.BOM;
                    // A BOM order records the Sent status in the BOM handler right after the
                    // dossier exists, before its type and parties are written, so a failure later
                    // in this method leaves the status already stored.
                    BOMDossierHandler.CreateOrUpdate(dossier.NodeId, DossierBOMStatus.Sent);
                    break;
                default:
                    // This throws after CreateDossier has already created the dossier, so an
                    // unknown source leaves a created dossier behind.
                    throw new InvalidOperationException($"Unhandled incoming dossier type '{source}'");
            }

            // Outgoing dossiers begin as working documents, and they stay unlocked unless a sent
            // date is given below.
            dossier.DocumentType = DocumentTypes.WorkingDocument;
            dossier.AccessType = accessType;
            dossier.Archived = archived;
            dossier.RemindDate = remindDate;
            dossier.DossierDate = letterDate;

            // set case workers
            supplCaseWorkers = supplCaseWorkers ?? new List<EsdhParty>();
            var supplementaryCaseWorkersNotOrg = supplCaseWorkers.Where(supplementaryCaseWorker => !supplementaryCaseWorker.IsOrganization || supplementaryCaseWorker.IsDistributionList);
            var supplementaryCaseWorkersOrg = supplCaseWorkers.Where(supplementaryCaseWorker => supplementaryCaseWorker.IsOrganization && !supplementaryCaseWorker.IsDistributionList);
            // The responsible must be non-null, because CreateDossier is called with its default
            // ResponsibleRequired.
            DossierHandler.Update(
                dossier.NodeId,
                dossier,
                responsible.GetEsdhParty(),
                sender?.GetEsdhParty(),
                (receivers ?? new List<PartyReference>()).Select(r => r.GetEsdhParty()).ToList(),
                (ccReceivers ?? new List<PartyReference>()).Select(r => r.GetEsdhParty()).ToList(),
                (bccReceivers ?? new List<PartyReference>()).Select(r => r.GetEsdhParty()).ToList(),
                null,
                supplementaryCaseWorkersOrg.ToList(),
                supplementaryCaseWorkersNotOrg.ToList(),
                (involvedParties ?? new List<PartyReference>()).Select(r => r.GetEsdhParty()).ToList(),
                keywords,
                F2Dossier.SecurityGroupActions.DoNotModifySecurityGroups,
                null,
                null,
                null,
                skipCreateLocationForCaseWorkers: skipCreateLocationForCaseWorkers);
            // Without a sent date the dossier stays unlocked and keeps no MailSendDate, so a draft
            // outgoing mail can still be edited.
            if (sentDate != null)
            {
                // The dossier is read again after Update so the sent date and lock are applied to
                // the stored state; the returned object replaces the local reference, which is why
                // NodeId is taken from it afterwards.
                dossier = DossierHandler.Read(dossier.NodeId, true);
                dossier.MailSendDate = sentDate;
                dossier.DocumentsLocked = true;
                DossierHandler.UpdateInternal(dossier);
            }

            return dossier.NodeId;
        }

        /// <summary>
        /// Get the current user reference
        /// </summary>
        /// <returns></returns>
        public PartyReference GetCurrentUserReference()
        {
            // Returns null when the current user has no organization id, so callers must handle a
            // missing reference.
            return CurrentUser.OrganizationId == null ? null : PartyReference.FromUserInfo(CurrentUser);
        }

        /// <summary>
        /// Create a dossier without any documents or direction.
        /// </summary>
        /// <param name="title">The title of the new dossier. Required.</param>
        /// <param name="responsible">The dossier creator/responsible. Required.</param>
        /// <param name="logStatement">If specified, will not add the log statement 'Case created'. Optional.</param>
        /// <param name="caseNodeId">The case that the new dossier will belong to. If not specified, one will be created. Optional.</param>
        /// <param name="bodyText">The dossier document body text. Optional</param>
        /// <param name="isFromScanner">The dossier is created from scanner</param>
        /// <param name="isIncommingMail">Is dossier is from incoming mail</param>
        /// <param name="mailCreator">The creator of the email. Defaults to Unit.</param>
        /// <param name="responsibleCondition">Indicates if a responsible should be included or not</param>
        /// <param name="logstatementCondition">Indicates if a logstatement should be included or not</param>
        /// <param name="skipCreateLocation">Skip the creation of the dossier document location for responibles current inbox.</param>
        /// <param name="deliveryType">Indicates the type of delivery.</param>
        protected F2Dossier CreateDossier(
            string title,
            PartyReference responsible,
            string logStatement,
            long? caseNodeId = null,
            string bodyText = null,
            bool isFromScanner = false,
            bool isIncommingMail = false,
            MailCreatorType mailCreator = MailCreatorType.Unit,
            ResponsibleCondition responsibleCondition = ResponsibleCondition.ResponsibleRequired,
            LogstatementCondition logstatementCondition = LogstatementCondition.LogstatementRequired,
            bool skipCreateLocation = false,
            DeliveryTypes deliveryType = default)
        {
            // The title must be non-empty for every creation path; the condition library throws on
            // null or empty before any dossier is stored.
            title.Requires(nameof(title)).IsNotNullOrEmpty();

            // With ResponsibleNotRequired a null responsible is allowed, and then no responsible
            // is set below.
            if (responsibleCondition == ResponsibleCondition.ResponsibleRequired)
                responsible.Requires(nameof(responsible)).IsNotNull();

            // With LogstatementNotRequired a null or empty log statement is accepted, and no
            // creation log line is written.
            if (logstatementCondition == LogstatementCondition.LogstatementRequired)
                logStatement.Requires(nameof(logStatement)).IsNotNullOrEmpty();

            var nodeId = DossierHandler.CreateNewEmptyDossier(title, caseNodeId, isIncommingMail, isFromScanner, useUserAsCreator: mailCreator == MailCreatorType.Personal, skipCreateLocation: skipCreateLocation, deliveryType: deliveryType);

            // The log line is written whenever text is present, even if the caller passed
            // LogstatementNotRequired.
            if (!string.IsNullOrEmpty(logStatement))
                LogDB.WriteCreateDossierFromOther(CurrentUser, nodeId, logStatement);

            var dossier = DossierHandler.Read(nodeId, true);
            // The body text is written only when non-empty, and the existing title is passed
            // through unchanged.
            if (!string.IsNullOrEmpty(bodyText))
                DossierHandler.UpdateDossierTitleAndContent(dossier, dossier.Title, bodyText, CurrentUser, false);

            // Sets the responsible and updates node access before the final read, so the returned
            // dossier reflects that access.
            if (responsible != null)
                EsdhPartyHandler.SetResponsible(dossier, responsible.GetEsdhParty(), EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccess, CurrentUser, false);

            // Reads the dossier once more so the caller gets the state after the body text and
            // responsible were stored, not the copy read before them.
            return DossierHandler.Read(nodeId, true);
        }

        /// <summary>
        /// Useful method for virtual mail dossier append to stakeholders inbox
        /// </summary>
        /// <param name="dossier"></param>
        /// <param name="receivers"></param>
        /// <param name="origin"></param>
        private void AddToInbox(F2Dossier dossier, IEnumerable<PartyReference> receivers, string origin)
        {
            foreach (var party in receivers)
            {
                var endReceiver = party.GetEsdhParty();
                // Receivers that resolve to no party or to a party without a document id are
                // skipped silently instead of failing the whole loop.
                if (endReceiver != null && endReceiver.DocId != null)
                    new DossierLocationService()
                        .AddDossierToInbox(
                            nodeId: dossier.NodeId,
                            docId: endReceiver.DocId.Value,
                            pushMessage: PushNotificationsHandler.CreateDossierPushMessage(dossier: dossier, reason: null, origin: origin));
            }
        }
    }
}
