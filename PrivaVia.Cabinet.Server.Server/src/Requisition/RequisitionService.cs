/*
 * Serves the requisitions attached to dossiers. It reads them along with their types, contributors
 * and additional recipients, and hides some of them from readers who lack edit rights. It also
 * converts them to DTOs, exports a single requisition as indented XML, and lists the current
 * user's open requisitions that a chosen dossier could answer. Storage work is done by handlers
 * that the constructor creates once per service instance. The current user is resolved from the
 * container each time it is read. Dossier read access for that user is checked by
 * GetRequisitionsForDossier (unless skipped), by GetRequisitionById and by the XML export.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Text;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.NodeInfo;
using PrivaVia.Cabinet.Server.Server.NodeLock;
using PrivaVia.Cabinet.Server.Server.Users;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using static PrivaVia.Product.F2.Common.NodeAccess;
using PrivaVia.Product.F2.Common.Requisitions;
using PrivaVia.Product.F2.Common.SharedServices;
using PrivaVia.Cabinet.Server.Server.Documents;
using PrivaVia.Cabinet.Server.Server.Requisition.EventLog;
using PrivaVia.Database;
using PrivaVia.Log;
using PrivaVia.Product.F2.Common.NgDP;
using PrivaVia.Utility;
using Dapper;
using AccessHandler = PrivaVia.Cabinet.Server.Server.AccessHandler;
using F2DossierHandler = PrivaVia.Cabinet.Server.Server.F2.F2DossierHandler;
using PrivaVia.Cabinet.Server.Server.Dossier;
using PrivaVia.Cabinet.Server.Server.Dossier.DossierSend;
using PrivaVia.Castle;
using PrivaVia.Localization;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.ExternalMessage;

namespace PrivaVia.Cabinet.Server.Server.Requisition
{
    [LocalizeCalls(Ignore = false, UnreachableExceptions = true)]
    public partial class RequisitionService : IRequisitionService, ISendDossierService
    {
        #region Properties

        protected static readonly ILog Logger = LogManager.GetLogger(typeof (RequisitionService));
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
        private static readonly LazyLocalizeFormatDelegate __ = LazyLocalizedString.New;
        protected RequisitionHandler RequisitionHandler { get; set; }
        private RequisitionTypeHandler RequisitionTypeHandler { get; set; }
        private ContributorHandler ContributorHandler { get; set; }
        private RequisitionAdditionalRecipientHandler AdditionalRecipientHandler { get; set; }
        protected F2DossierHandler F2DossierHandler { get; set; }
        private PrivaVia.Cabinet.Server.Server.Dossier.DeliveryOptionsService DeliveryOptionsService { get; }
        private DossierService DossierService { get; set; }
        private RequisitionDescriptionTemplateLoader TemplateLoader { get; set; }
        private NodeLockService LockService { get; set; }
        private DocumentService _documentService;
        /// <summary>
        /// Created lazily on first use and then reused for the life of this service instance.
        /// </summary>
        private DocumentService DocumentService { get { return _documentService ?? (_documentService = new DocumentService()); } }
        private UserService UserService { get { return new UserService(); } }
        protected string TemplateDirectory = F2HtmlTemplateHandler.RequisitionTemplateDir;
        /// <summary>
        /// Resolved from the container on every access and never cached, so CurrentUserInfo and
        /// CurrentUserId always reflect the current context.
        /// </summary>
        public static ICurrentUserService CurrentUserService { get { return ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>(); } }
        private static EsdhUserInfo CurrentUserInfo { get { return CurrentUserService.Context.CurrentUserInfo; } }
        private static int CurrentUserId { get { return CurrentUserService.Context.CurrentUserId; } }
        private string _currentUserDisplayTitle;
        /// <summary>
        /// The system user gets the localized "The system" text on every call. Anyone else triggers
        /// one party-registry lookup, whose display title is cached in the field. Because the test
        /// is IsNullOrEmpty, an empty title is looked up again on the next read.
        /// </summary>
        private string CurrentUserDisplayTitle
        {
            get { return CurrentUserInfo.IsSystemUser ? "The system".Localize() : string.IsNullOrEmpty(_currentUserDisplayTitle) ? _currentUserDisplayTitle = EsdhPartyHandler.GetPartyFromPartyRegistry(CurrentUserId, CurrentUserInfo.SelectedMembershipId, CurrentUserInfo, true, false, false).DisplayTitle : _currentUserDisplayTitle; }
        }
        private string _currentUserAuthorityName;
        /// <summary>
        /// Cached with ??, so a user with no AuthorityId yields null, and that null is recomputed
        /// on every access.
        /// </summary>
        private string CurrentUserAuthorityName { get { return _currentUserAuthorityName ?? (_currentUserAuthorityName = CurrentUserInfo.AuthorityId.HasValue ? EsdhPartyHandler.GetOrganizationAsEsdhParty(CurrentUserInfo.AuthorityId.Value, CurrentUserInfo, true).DisplayTitle : null); } }
        private DistributedRequisitionsService _distributedRequisitionsService;
        private RequisitionEventLogInstanceHandlers RequisitionEventLogInstanceHandler { get; }
        #endregion Properties

        /// <summary>
        /// Builds one instance of each handler. The template loader is rooted at the configured
        /// requisition description templates directory.
        /// </summary>
        public RequisitionService()
        {
            RequisitionHandler = new RequisitionHandler();
            RequisitionTypeHandler = new RequisitionTypeHandler();
            ContributorHandler = new ContributorHandler();
            AdditionalRecipientHandler = new RequisitionAdditionalRecipientHandler();
            F2DossierHandler = new F2DossierHandler();
            DossierService = new DossierService();
            DeliveryOptionsService = new PrivaVia.Cabinet.Server.Server.Dossier.DeliveryOptionsService();
            LockService = new NodeLockService();
            TemplateLoader = new RequisitionDescriptionTemplateLoader(RequisitionAppSettings.RequisitionDescriptionTemplatesDir);
            DistributedRequisitionHandler = new DistributedRequisitionHandler();
            ForeignRequisitionEnumTypeItemHandler = new ForeignRequisitionEnumTypeItemHandler();
            ForeignRequisitionPartyHandler = new ForeignRequisitionPartyHandler();
            RequisitionEventLogInstanceHandler = new RequisitionEventLogInstanceHandlers();
        }

        /// <summary>
        /// Returns an empty list when the user lacks read access and skipAccessCheck is false.
        /// Passing skipAccessCheck skips both the read check and the reader filter below.
        /// Requisitions that are returned get their types, contributors and additional recipients
        /// filled in.
        /// </summary>
        public IList<Requisition> GetRequisitionsForDossier(long dossierNodeId, bool skipAccessCheck = false)
        {
            IList<Requisition> requisitions;
            //If we have read access to the dossier
            bool read, edit, modifyAccessRight, showUnshared;
            // AccessRights fills four flags, but only read and edit decide anything here.
            AccessHandler.AccessRights(dossierNodeId, CurrentUserInfo, out read, out edit, out modifyAccessRight, out showUnshared);

            if (read || skipAccessCheck)
            {
                requisitions = RequisitionHandler.GetRequisitionsForNodeId(dossierNodeId);
                // Editors see every requisition on the dossier, so the filter only applies to
                // read-only users.
                if (!skipAccessCheck && !edit)
                {
                    var userId = UserHandler.GetUserId(CurrentUserInfo);

                    // Without edit rights, a reader sees a requisition only if one of these holds.
                    // It was created by one of the user's units. It has a status that is
                    // unanswered, a query or open. The user or one of their units is the executor
                    // or the return-to party. Or it has been answered and distributed. The user id
                    // compared here comes from UserHandler.
                    requisitions = requisitions.Where(r => (r.CreatedByUnitDocId.HasValue && IsInUnit(r.CreatedByUnitDocId.Value))
                        || (HasStatus(r) && (IsUnanswered(r) || IsQuery(r) || IsOpen(r)))
                        || r.ExecutorDocId == userId
                        || (r.ExecutorDocId.HasValue && IsInUnit(r.ExecutorDocId.Value))
                        || r.ReturnToDocId == userId
                        || (r.ReturnToDocId.HasValue && IsInUnit(r.ReturnToDocId.Value))
                        || IsAnsweredAndDistributed(r)).ToList();
                }

                // Types for all remaining requisitions are fetched in one call. The loop looks a
                // requisition up only when Requisition_Id changes from the previous item. For
                // example, types for ids 5, 5, 7 cause a lookup at 5, a reuse, and a lookup at 7.
                var requisitionTypes = RequisitionTypeHandler.GetRequisitionTypesFromRequisitionIds(requisitions.Select(r => r.Id).ToList());
                long currentRequisitionId = 0;
                Requisition currentRequisition = null;
                foreach (var type in requisitionTypes)
                {
                    if (type.Requisition_Id != currentRequisitionId)
                    {
                        currentRequisition = requisitions.FirstOrDefault(r => r.Id == type.Requisition_Id);
                        currentRequisitionId = currentRequisition.Id;
                    }
                    if (currentRequisition != null)
                    {
                        // A requisition's list is created on its first type, so requisitions
                        // without types keep whatever RequisitionTypes they had.
                        if (currentRequisition.RequisitionTypes == null)
                            currentRequisition.RequisitionTypes = new List<RequisitionType>();
                        currentRequisition.RequisitionTypes.Add(type);
                    }
                }
                // Grouped the same way as the types. currentRequisitionId carries over from the
                // loop above, so a first contributor for the last requisition that loop touched
                // reuses it with no new lookup.
                var contributors = ContributorHandler.Get(requisitions.Select(r => r.Id).ToList());
                foreach (var contributor in contributors)
                {
                    if (contributor.Requisition_Id != currentRequisitionId)
                    {
                        currentRequisition = requisitions.FirstOrDefault(r => r.Id == contributor.Requisition_Id);
                        currentRequisitionId = currentRequisition.Id;
                    }
                    if (currentRequisition != null)
                    {
                        if (currentRequisition.Contributors == null)
                            currentRequisition.Contributors = new List<Contributor>();
                        currentRequisition.Contributors.Add(contributor);
                    }
                }

                // Additional recipients are read with one call per requisition, and each result
                // replaces that requisition's list.
                var additionalRecipientHandler = new RequisitionAdditionalRecipientHandler();

                foreach (var requisition in requisitions)
                {
                    requisition.AdditionalRecipients = additionalRecipientHandler.ReadAll(requisition.Id);
                }
            }
            else
            {
                requisitions = new List<Requisition>();
            }

            return requisitions;
        }

        /// <summary>
        /// Always passes skipAccessCheck false, so the DTOs are subject to both the read check and
        /// the reader filter.
        /// </summary>
        public IList<RequisitionDTO> GetRequisitionDTOsForDossier(long dossierNodeId)
        {
            return GetRequisitionsForDossier(dossierNodeId, false).Select(r => GetRequisitionDTOWithRelatedData(r)).ToList();
        }

        /// <summary>
        /// Throws a ValidationException both when the requisition does not exist and when its
        /// dossier node is not readable. GetRequisitionByIdNullable returns null in those same two
        /// cases instead.
        /// </summary>
        public RequisitionDTO GetRequisitionById(GetRequisitionArgs args)
        {
            var requisition = GetRequisitionAndRelatedDataNullable(args.RequisitionId);

            if (requisition == null)
                throw new ValidationException("The requested requisition cannot found".Localize());

            if (!AccessHandler.AccessRightRead(requisition.NodeId, CurrentUserInfo))
                throw new ValidationException("The requisition cannot be accessed because there is no read access to the dossier".Localize());

            return GetRequisitionDTOWithRelatedData(requisition);
        }

        public RequisitionDTO GetRequisitionByIdNullable(GetRequisitionArgs args)
        {
            var requisition = GetRequisitionAndRelatedDataNullable(args.RequisitionId);

            if (requisition == null || !AccessHandler.AccessRightRead(requisition.NodeId, CurrentUserInfo))
                return null;

            return GetRequisitionDTOWithRelatedData(requisition);
        }

        /// <summary>
        /// No access check is made. The result is null when no requisition has this id.
        /// </summary>
        public long? GetNodeIdForRequisition(long requisitionId)
        {
            var requisition = RequisitionHandler.Get(requisitionId);
            return requisition?.NodeId;
        }

        /// <summary>
        /// Does nothing when the dossier has no external requisition. Otherwise the requisition is
        /// touched and saved straight away.
        /// </summary>
        public void TouchExternalRequisitionDueToDossierSendFailed(long dossierNodeId)
        {
            var requisition = RequisitionHandler.GetExternalRequisitionFromNodeId(dossierNodeId);

            if (requisition != null)
            {
                requisition.Touch();
                RequisitionHandler.Save(requisition);
            }
        }

        /// <summary>
        /// The requisition is loaded through GetRequisitionById, which already throws when it is
        /// missing or unreadable. The dossier itself must then resolve and be readable before the
        /// XML is built.
        /// </summary>
        public RequisitionXmlExport GetRequisitionXml(long requisitionId)
        {
            var requisition = GetRequisitionById(new GetRequisitionArgs { RequisitionId = requisitionId });

            if (requisition == null)
                throw new ValidationException("The requested requisition could not be found".Localize());

            var dossier = requisition.NodeId.ToDossier();

            if (dossier == null || !AccessHandler.AccessRightRead(dossier.NodeId, CurrentUserInfo))
            {
                throw new ValidationException("The requisition cannot be exported because there is no read access to the dossier".Localize());
            }

            var nodeInfo = F2DossierHandler.GetSubNodesForF2Dossier(dossier.NodeId, false, false);
            // A parent dossier is passed only when this dossier has a ForwardOfDossier id;
            // otherwise null is passed.
            var parentDossier = dossier.ForwardOfDossier.HasValue ? dossier.ForwardOfDossier.Value.ToDossier() : null;

            var xml = CreateRequisitionXml(requisition, dossier, nodeInfo, parentDossier);

            // Uses two-space indentation and CRLF line breaks, and any newlines inside content are
            // replaced with CRLF as well.
            var settings = new XmlWriterSettings
            {
                Indent = true,
                NewLineChars = "\r\n",
                NewLineHandling = NewLineHandling.Replace,
                IndentChars = "  ",
                Encoding = Encoding.UTF8,
            };

            var stringBuilder = new StringBuilder();
            // The writer is flushed before disposal, so the builder holds the whole document by
            // the time ToString runs.
            using (var xmlWriter = XmlWriter.Create(stringBuilder, settings))
            {
                xml.WriteTo(xmlWriter);
                xmlWriter.Flush();
            }

            return new RequisitionXmlExport { XmlString = stringBuilder.ToString(), FileName = RequisitionXmlFileName(requisition.Id) };
        }

        public bool GetSendFailed(long dossierNodeId)
        {
            // A send counts as failed if any node info for the dossier has type SendDossierFailed.
            // Null or empty info means false.
            var infos = new F2NodeInfoHandler().GetUserInfosForDossierInternal(dossierNodeId);

            // A send counts as failed if any node info for the dossier has type SendDossierFailed. Null
            // or empty info means false.
            return infos != null && infos.Any(n => n.NodeInfoType == NodeInfoTypes.SendDossierFailed);
        }

        /// <summary>
        /// Rejects an answer dossier that does not resolve for the user, and one that is already a
        /// requisition answer. Of the user's unanswered, uncompleted requisitions, only those that
        /// CanPickAnswer allows for this dossier are returned as DTOs with related data.
        /// </summary>
        public RequisitionsDTO GetMyUnansweredUncompletedRequisitions(GetMyUnansweredUncompletedRequisitionsArgs args)
        {
            var answerDossier = args.AnswerDossierNodeId.ToDossier();

            if (answerDossier == null)
                throw new ValidationException("You do not have access to the dossier and cannot attach it as answer to any requisition".Localize());

            if (answerDossier.ExternalMessageType == ExternalMessageTypes.Requisition)
                throw new ValidationException("You cannot select a dossier that is already a requisition answer".Localize());

            var requisitions = RequisitionHandler.GetAllMyUnansweredUncompletedRequisitions();
            // A fresh args object carrying only the answer dossier id is built for each
            // requisition. Each check uses the configured allowed answer types and the dossier's
            // lock state.
            requisitions = requisitions.Where(r => new PickRequisitionAnswerArgs {AnswerDossierNodeId = args.AnswerDossierNodeId}.CanPickAnswer(r, answerDossier, RequisitionAppSettings.AllowedAnswerTypes, answerDossier.NodeIsLocked).Can).ToList();
            return new RequisitionsDTO
            {
                Requisitions = requisitions.Select(r => r.ToDTO(GetReceiver(r), GetReturnTo(r), GetExecutor(r), GetContributors(r), GetAnswerDossier(r), logMessages: GetLogMessages(r.Id), newStatus: GetNewRequisitionStatus(r.Id))).ToArray()
            };
        }

        /// <summary>
        /// Returns whatever templates the loader finds in its configured directory.
        /// </summary>
        public RequisitionDescriptionTemplatesDTO GetDescriptionTemplates()
        {
            return new RequisitionDescriptionTemplatesDTO
            {
                Templates = TemplateLoader.GetTemplates()
            };
        }

        // The visibility tests of GetRequisitionsForDossier, read from the requisition's dates.
        private static bool HasStatus(Requisition r) => r.Sent && !r.Retracted;

        /// <summary>
        /// No answer dossier is attached, the requisition is not assessed, and it has not been
        /// executed.
        /// </summary>
        private bool IsUnanswered(Requisition r) => r.AnswerDossierNodeId == null && !r.Assessed && !IsRequisitionExecuted(r);

        // Opened by the receiver with a comment back to the sender.
        private static bool IsQuery(Requisition r) => r.Seen && r.SeenComment != null;

        /// <summary>
        /// Seen by the receiver but neither assessed nor executed.
        /// </summary>
        private bool IsOpen(Requisition r) => r.Seen && !r.Assessed && !IsRequisitionExecuted(r);

        /// <summary>
        /// A distributed requisition whose answer has been sent.
        /// </summary>
        private static bool IsAnsweredAndDistributed(Requisition r) => r.IsDistributedRequisition && r.AnswerSent;
    }
}
