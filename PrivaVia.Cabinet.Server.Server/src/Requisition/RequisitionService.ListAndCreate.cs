/*
 * Lists the requisitions the current user may see and creates new ones. The list is built as one
 * raw SQL query: a dossier search yields candidate node ids, then a requisition filter and an
 * access clause narrow the rows, and each row's status is recomputed in C# after reading. Plain,
 * external and copied requisitions are created here. The first two go through a generic
 * CreateRequisition helper that takes validation, licence, creation and logging callbacks, and an
 * external creation also calls the plain one. Two MapRequisitionToItsStatus overloads share
 * IsRequisitionExecuted: one gives list-level RequisitionStatusTypes and the other the finer
 * RequisitionStatuses.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using PrivaVia.Cabinet.Server.Log;
using PrivaVia.Cabinet.Server.Server.Dossier.DossierSend;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.F2.Services;
using PrivaVia.Cabinet.Server.Server.Members;
using PrivaVia.Cabinet.Server.Server.NodeInfo;
using PrivaVia.Cabinet.Server.Server.NodeLock;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Product.F2.Common.ExternalMessage;
using PrivaVia.Product.F2.Common.Requisitions;
using PrivaVia.Product.F2.Common.Requisitions.Preview;
using PrivaVia.Product.F2.Common.RequisitionsNew;
using PrivaVia.Product.F2.Common.RequisitionsNew.DomainLogic;
using PrivaVia.Product.F2.Common.SharedServices;
using PrivaVia.Cabinet.Server.Server.Requisition;
using PrivaVia.StringUtility;
using PrivaVia.Utility;
using CuttingEdge.Conditions;
using Castle.MicroKernel;
using Newtonsoft.Json;

namespace PrivaVia.Cabinet.Server.Server.Requisition
{
    public partial class RequisitionService : IRequisitionService
    {
        /// <summary>
        /// Get a list of requisitions.
        /// </summary>
        /// <param name="args">Arguments for getting requisitions. See <see cref="GetRequisitionsListArgs"/> for details.</param>
        /// <see cref="GetRequisitionsListArgs"/>
        /// <see cref="GetDistributedRequisitions"/>
        /// <returns>A collection of <see cref="RequisitionListItemDTO"/></returns>
        public RequisitionListDTO GetRequisitions(GetRequisitionsListArgs args)
        {
            var dossierHandler = new F2DossierHandler();
            var dbHandler = new DBHandler();
            // The command carries SQL text and parameters. BuildSearchSql and F2RequisitonWhereSql
            // both receive it, and every parameter on it when the copy loop below runs becomes a
            // value for the final raw query.
            var comm = dbHandler.NewCommand();

            // The flag is cleared on the caller's own SearchArgs object, so the change is still
            // there after this method returns.
            args.SearchArgs.IsRequisition = false;

            // The generated search selects node.id and is embedded as an IN subquery in
            // contentSql. Only its text is taken later; its parameters stay on comm.
            dossierHandler.BuildSearchSql(comm, true, "node.id", args.SearchArgs, args.MaxCount);

            string sql = comm.CommandText;
            // Builds a comma-separated list of the org ids of the user's job memberships. For
            // example, memberships with OrgId 12 and 40 give "12,40".
            var jobOrgIds = PrivaVia.StringUtility.Utility.Join(",", CurrentUserInfo.Memberships.Where(m => m.IsJob)
                    .Select(d => d.OrgId));
            // Wraps the list for use as an SQL IN list, for example "(12,40)". With no job
            // memberships the list becomes "(NULL)". That keeps the SQL valid, and since x IN
            // (NULL) is never true, every unit-based condition then fails.
            var userMemberships =
                "(" + (string.IsNullOrEmpty(jobOrgIds) ? "NULL" : jobOrgIds) + ")";


            // A row passes if any branch holds: the creator's unit is one of the user's units; the
            // requisition was sent and the user is its receiver or in the receiver's unit
            // (VisibleFor=1 also widens this to units reached through a receiver membership); the
            // user or the user's unit is the executor or the return-to party; or VisibleFor=2. A
            // party's unit is the doc id itself when no membership id is set, otherwise that
            // membership's OrgId. @userDocId is not added here, so it must be on comm before the
            // parameters are copied.
            var accessSql = string.Format(
                @"
            ((case when createdByMembershipId is null 
                                      then createdByDocId
                                      else (select orgid from membership
                                            where membership.id=createdByMembershipId) end)  IN {0})  --user is in same unit as creator
              OR
              ((SentDate is not null  And  ReceiverDocId is not null) -- NOTE: sent requisitions should invariantly have a receiver
               AND
               ((ReceiverDocId = @userDocId) -- user is receiver
                OR
                (VisibleFor=1 AND (case when receiverMembershipId is null 
                                      then receiverDocId
                                      else (select orgid from membership
                                            where membership.id=ReceiverMembershipId) end) IN {0})  -- visible for unit and user is in same unit as receiver
                OR
                (ReceiverDocId IN {0}) -- user is in receiver unit
              ))
              OR
              ((case when executedByMembershipId is null 
                                      then executedByDocId
                                      else (select orgid from membership 
                                            where membership.id=executedByMembershipId) end) = @userDocId) -- user is executor
              OR
              ((case when executedByMembershipId is null 
                                      then executedByDocId
                                      else (select orgid from membership 
                                            where membership.id=executedByMembershipId) end) in {0}) -- user is in executor unit
              OR
              (ReturnToDocId = @userDocId) -- user is return to
              OR
              (ReturnToDocId in {0}) -- user is in return-to unit 
              OR
              (VisibleFor=2)", userMemberships);


            // A MaxCount of zero or less means no practical limit. For example, 0 gives TOP
            // 2147483647.
            var maxCount = args.MaxCount > 0 ? args.MaxCount : Int32.MaxValue;
            // PreSelect is put before the SELECT unchanged. RequisitionTypes uses STUFF with FOR
            // XML PATH to join type titles: ", A, B" has its first two characters removed, giving
            // "A, B". The typeKeys join yields one row per type, and DISTINCT collapses them
            // because no typeKeys column is selected. The SQL status CASE checks conditions in the
            // same order as the C# list mapping, but its value is overwritten after reading. The
            // final WHERE requires all three parts: the dossier search, the requisition filter and
            // the access clause.
            var contentSql = String.Format(
                $@"{args.SearchArgs.PreSelect}
                                    select distinct TOP {maxCount}
                                    Requisition.Id,
                                    Requisition.Description,
                                    Requisition.DeadLine,
                                    Requisition.InternalDeadline,
                                    Requisition.[LastUpdatedDateTime] LastUpdated,
                                    receiverDoc.docTitle as Reciver,
                                    executorDoc.docTitle as Executor,
                                    EsdhDossierBase.Title as DossierTitle,
                                    EsdhDossierBase.NodeId as DossierNodeId,
                                    F2Dossier.documentNumber as DossierId,
                                    CaseNode.Inherit as NoCaseAccessRestriction,
                                    F2Dossier.ReceiverNames as DossierReceiverNames,
                                    dlastmodified.LastModified as DossierLastModified,
                                    Requisition.CreatedDate as RequisitionCreatedDate,
                                    (select doctitle from doc where Id = Requisition.createdByDocId) AS RequisitionCreatedByName,
                                    Requisition.SentDate as RequisitionSentDate,
                                    (select doctitle from doc where Id = Requisition.sentByDocId) AS RequisitionSentByName,
                                    (select name from nodeParty where partyType = 3 and nodeParty.nodeId=F2Dossier.Nodeid and nodeParty.active = 1) as DossierSenderName,
                                    esdhcasebase.Title as CaseTitle,
                                    f2case.F2CaseNumber as CaseNumber,
                                    f2case.nodeId as CaseNodeId,
                                    stuff((select ', '+
                                    title AS [data()]
                                     from RequisitionType join EnumTypeItems on EnumTypeItems.id=RequisitionType.EnumTypeItem_Id 
                                    where Requisition_ID=Requisition.Id
                                    order by EnumTypeItems.id
                                    FOR XML PATH('')), 1, 2,'') as RequisitionTypes,
                                    (Select top 1 Documents.DocumentId from Documents 
                                                join Node on Node.id=Documents.NodeId 
                                                  where ParentId = F2Dossier.NodeId AND (F2DocumentType=1 or F2DocumentType=2) And Active=1) as DossierDocumentId,
                                    CASE
                                          WHEN RetractedDate IS NOT NULL THEN {(int)RequisitionStatusTypes.Retracted}
                                          WHEN Requisition.Approved = 1 AND AssessedDate IS NOT NULL THEN {(int)RequisitionStatusTypes.Approved}
                                          WHEN AssessedDate IS NOT NULL THEN {(int)RequisitionStatusTypes.Assessed}
                                          WHEN ExecutedDate IS NOT NULL OR AnswerSent = 1 OR (
                                                SELECT TOP 1 [Approved]
                                                FROM [NodeParty]
                                                WHERE nodeId = answerDossierNodeId
                                                AND PartyType IN (7, 8, 9, 10)
                                                AND Active = 1
                                                ORDER BY PartyType DESC) = 1 THEN {(int)RequisitionStatusTypes.Executed}
                                          WHEN RejectedDate IS NOT NULL THEN {(int)RequisitionStatusTypes.Rejected}
                                          WHEN SeenDate IS NOT NULL THEN {(int)RequisitionStatusTypes.Seen}
                                          WHEN EditedAfterSentDate IS NOT NULL THEN {(int)RequisitionStatusTypes.EditedAfterSent}
                                          WHEN SentDate IS NOT NULL THEN {(int)RequisitionStatusTypes.Sent}
                                          ELSE {(int)RequisitionStatusTypes.Created}
                                    END AS status,
                                    case when createdByMembershipId is null 
                                    then createdByDocId
                                    else (select membership.OrgId 
                                          from membership 
                                          where membership.id=createdByMembershipId) end as CreatedByUnitDocId,
                              case when createdByMembershipId is null 
                                    then (select doctitle from doc where id=createdByDocId) 
                                    else (select organization.docTitle 
                                          from membership join organization on membership.orgId=organization.organizationId
                                          where membership.id=createdByMembershipId) end as CreatedByUnitName,
                                    (SELECT top 1 ExternalMessageType FROM F2Dossier WHERE F2Dossier.NodeId = Requisition.NodeId) AS ExternalMessageType,
                                    (SELECT top 1 ExternalRequisitionId FROM F2Dossier WHERE F2Dossier.NodeId = Requisition.NodeId) AS ExternalRequisitionId,
                                    Requisition.ReceiverDocId,
                                    Requisition.ReceiverMembershipId,
                                    case when receiverMembershipId is null 
                                      then receiverDocId
                                      else (select membership.OrgId 
                                            from membership 
                                           where membership.id=ReceiverMembershipId) end AS ReceiverUnitDocId,
                                    case when receiverMembershipId is null 
                                    then (select doctitle from doc where id=ReceiverDocId) 
                                    else (select organization.docTitle 
                                          from membership join organization on membership.orgId=organization.organizationId
                                          where membership.id=ReceiverMembershipId) end AS ReceiverUnitName,
                                    case when sentByMembershipId is null 
                                      then sentByDocId
                                      else (select membership.OrgId 
                                            from membership 
                                            where membership.id=sentByMembershipId) end AS SentByUnitDocId,
                                    (SELECT TOP 1 1
FROM F2NodeInfo
WHERE NodeId = Requisition.NodeId
AND NodeInfoType = 7
AND (DocId IS NULL OR DocId = @userDocId OR DocId = @orgDocId)) AS SendFailed,
                                    Requisition.ReturnToDocId,
                                    case when Requisition.ReturnToMembershipId is null 
                                      then Requisition.ReturnToDocId
                                      else (select membership.OrgId 
                                            from membership 
                                            where membership.id=Requisition.ReturnToMembershipId) end AS ReturnToUnitDocId,
                                    Requisition.ExecutorDocId,
                                    Requisition.AnswerCreated,
                                    Requisition.AnswerSent,
                                    case when exists(select top 1 1 from DistributedRequisition where DistributedRequisition.Requisition_Id = Requisition.Id) then 1 else 0 end AS IsDistributedRequisition,
                                    (SELECT TOP 1 [Approved]
      FROM [ApprovalProcess]
      WHERE Approved = 1
        AND DossierNodeId = Requisition.AnswerDossierNodeId) AS AnswerApprovalApproved,
                                    Requisition.RetractedDate,
                                    Requisition.RejectedDate,
                                    Requisition.Approved,
                                    Requisition.EditedAfterSentDate,
                                    Requisition.SeenDate,
                                    (case when Requisition.SeenByMembershipId is null 
                                      then Requisition.SeenByDocId
                                      else (select membership.OrgId 
                                            from membership 
                                            where membership.id=Requisition.SeenByMembershipId) end) AS SeenByUnitDocId,
                                    Requisition.ExecutedDate,
                                    (case when Requisition.ExecutedByMembershipId is null 
                                      then Requisition.ExecutedByDocId
                                      else (select membership.OrgId 
                                            from membership 
                                            where membership.id=Requisition.ExecutedByMembershipId) end) AS ExecutedByUnitDocId,
                                    Requisition.AssessedDate,
                                    (case when Requisition.AssessedByMembershipId is null 
                                      then Requisition.AssessedByDocId
                                      else (select membership.OrgId 
                                            from membership 
                                            where membership.id=Requisition.AssessedByMembershipId) end) AS AssessedByUnitDocId,
                                    (select LockId from NodeLock where NodeId = EsdhDossierBase.NodeId) AS NodeLockId,
                                    Requisition.IsLatestDesign,
                                    Requisition.VisibleFor
                                    from Requisition       
                                    left join Doc as receiverDoc on receiverDoc.Id=Requisition.ReceiverDocId  
                                    left join Doc as executorDoc on executorDoc.Id=Requisition.ExecutorDocId             
                                    join EsdhDossierBase on EsdhDossierBase.nodeId=Requisition.nodeId 
                                    join F2Dossier on F2Dossier.nodeId=Requisition.nodeId  
                                    join Node as dossierNode on dossierNode.id=Requisition.nodeId 
                                    left join f2case on f2case.nodeid=dossierNode.parentid
                                    left join esdhcasebase on esdhcasebase.nodeid=f2case.nodeid 
                                    left join node AS CaseNode ON CaseNode.Id=F2Case.NodeId  
                                    left join RequisitionType as typeKeys on typeKeys.Requisition_ID=Requisition.Id
                                    left join DossierLastModified as dlastmodified on Requisition.NodeId = dlastmodified.DossierNodeId
                                    where Requisition.NodeId in ({sql}) and {args.SearchArgs.F2RequisitonWhereSql(comm, CurrentUserId, CurrentUserInfo)} AND ({accessSql})");

            // Copies comm's parameters into a name-to-value map for the raw query. Writing through
            // the indexer means a repeated name keeps the last value.
            var commandValues = new Dictionary<string, object>();
            foreach (SqlParameter commParameter in comm.Parameters)
            {
                commandValues[commParameter.ParameterName] = commParameter.Value;
            }

            var genericHandler = new GenericHandler<RequisitionListItemDTO>();
            var requisitionListDTO = new RequisitionListDTO
            {
                Requisition = genericHandler.ReadFromRawSql(contentSql, commandValues)
            };
            // Replaces the status read from SQL with the C# mapping, so the reported status comes
            // from MapRequisitionToItsStatus.
            foreach (var requisitionListItemDto in requisitionListDTO.Requisition)
            {
                //still has its status from the requisition view as it should only be requisitions
                requisitionListItemDto.Status = MapRequisitionToItsStatus(requisitionListItemDto);
            }
            return requisitionListDTO;
        }


        /// <summary>
        /// Null args fails the condition check before any lookup. When no requisition or
        /// distributed requisition is found, both the requisition and the preview metadata are
        /// returned as null. Otherwise the preview is built for the requisition's node, with the
        /// count of all its receivers.
        /// </summary>
        public RequisitionAndPreviewMetadataDTO GetRequisitionAndPreviewMetadataDTO(GetRequisitionAndPreviewMetadataArgs args)
        {
            Condition.Requires(args, "args").IsNotNull();

            var returnDto = new RequisitionAndPreviewMetadataDTO();
            returnDto.RequisitionDTO = GetRequisitionOrDistributedRequisitionDTOByIdNullable(args.RequisitionId);
            returnDto.PreviewMetadataDTO = returnDto.RequisitionDTO == null ? null : F2DossierMetaDataPreviewService.GetMetaDatePreviewDTO(returnDto.RequisitionDTO.NodeId,
                // every receiver is shown in the requisition's preview
                EsdhPartyHandler.GetAllReceivers(returnDto.RequisitionDTO.NodeId, CurrentUserInfo, false).Count);
            return returnDto;
        }

        /// <summary>
        /// Each vanilla requisition is converted in turn, with isDryRun and ignoreErrors merged
        /// into a single flag. ConvertedRequisitions is set to the number fetched, whatever each
        /// conversion did.
        /// </summary>
        public ConvertOldRequisitionLogsResult ConvertOldReqiusitionLogsToNewRequisitions(bool isDryRun, bool ignoreErrors)
        {
            var returnResult = new ConvertOldRequisitionLogsResult();
            var vanillaRequisitions = RequisitionHandler.GetVanillaRequisitions();
            foreach (var vanillaReq in vanillaRequisitions)
            {
                ConvertOldReqiusitionToNewRequisition(vanillaReq, returnResult, isDryRun || ignoreErrors);
            }

            returnResult.ConvertedRequisitions = vanillaRequisitions.Count;
            return returnResult;
        }

        public bool IsLatestDesign(long requisitionId)
        {
            return RequisitionHandler.Get(requisitionId).IsLatestDesign;
        }

        /// <summary>
        /// Loads the requisition with the second argument false and maps it to the detailed
        /// RequisitionStatuses.
        /// </summary>
        public RequisitionStatuses GetNewRequisitionStatus(long requisitionId)
        {
            var req = RequisitionHandler.Get(requisitionId, false);
            return MapRequisitionToItsStatus(req);
        }

        /// <summary>
        /// The first matching check wins, so order sets priority. For example, a row with both
        /// RetractedDate and AssessedDate set is Retracted, and a row with AssessedDate but
        /// Approved false or null is Assessed. When nothing else is set, RequisitionSentDate alone
        /// decides between Sent and Created.
        /// </summary>
        private RequisitionStatusTypes MapRequisitionToItsStatus(RequisitionListItemDTO req)
        {
            if (req.RetractedDate != null)
                return RequisitionStatusTypes.Retracted;
            if (req.Approved == true && req.AssessedDate != null)
                return RequisitionStatusTypes.Approved;
            if (req.AssessedDate != null)
                return RequisitionStatusTypes.Assessed;
            if (IsRequisitionExecuted(req))
                return RequisitionStatusTypes.Executed;
            if (req.RejectedDate != null)
                return RequisitionStatusTypes.Rejected;
            if (req.SeenDate != null)
                return RequisitionStatusTypes.Seen;
            if (req.EditedAfterSentDate != null)
                return RequisitionStatusTypes.EditedAfterSent;
            return req.RequisitionSentDate != null ? RequisitionStatusTypes.Sent : RequisitionStatusTypes.Created;
        }

        /// <summary>
        /// Gives finer states than the list overload. An assessment is split by whether Assessment
        /// is set. An answer dossier counts before rejection: with no SeenDate it gives
        /// AnswerSentEarlier, with one AnswerAndSeen. Seen is split by whether a comment exists,
        /// and Forwarded ranks above EditedAfterSent. For example, a sent requisition seen without
        /// comment and with no answer dossier maps to RequisitionNotComment.
        /// </summary>
        private RequisitionStatuses MapRequisitionToItsStatus(Requisition req)
        {
            if (req.RetractedDate != null) return RequisitionStatuses.Retracted;

            if (req.AssessedDate != null)
                return req.Assessment != null ? RequisitionStatuses.ResponseApproved : RequisitionStatuses.ResponseNotApproved;

            if (IsRequisitionExecuted(req)) return RequisitionStatuses.Executed;

            if (req.AnswerDossierNodeId != null)
            {
                return req.SeenDate == null ? RequisitionStatuses.AnswerSentEarlier : RequisitionStatuses.AnswerAndSeen;
            }

            if (req.RejectedDate != null) return RequisitionStatuses.Rejected;

            if (req.SeenDate != null) return req.SeenComment == null ? RequisitionStatuses.RequisitionNotComment : RequisitionStatuses.RequisitionOpenedAndComment;

            if (req.ForwardedDate != null) return RequisitionStatuses.Forwarded;

            if (req.EditedAfterSentDate != null) return RequisitionStatuses.EditedAfterSent;

            if (req.SentDate != null) return RequisitionStatuses.Sent;

            return RequisitionStatuses.Created;
        }

        /// <summary>
        /// A requisition counts as executed if any one of the three flags is true.
        /// </summary>
        private bool IsRequisitionExecuted(IRequisition req)
        {
            return req.Executed || req.RelevantAnswerSent || req.RelevantApprovalApproved;
        }

        /// <summary>
        /// Creates a requisition for external sending on the given dossier or on a separate dossier
        /// built from it, then sets its external sender data. The lock assertion runs first, before
        /// the generic helper and its validation and licence callbacks.
        /// </summary>
        public RequisitionDTO CreateExternalRequisition(CreateExternalRequisitionArgs args)
        {
            Action validateArgs = () => Condition.Requires(args, "args").IsNotNull();
            Action validateLicense = () => VerifyLicenseForExternalRequisitions();
            LockService.AssertNotLocked(args.DossierNodeId);

            return CreateRequisition<CreateExternalRequisitionArgs, RequisitionDTO>(args, true, validateArgs, validateLicense,
                (originalDossier) =>
                {
                    var dossier = originalDossier;
                    // The original dossier is kept only if it has no MailSendDate, CanEdit() is
                    // true, and its ExternalMessageType is none of Requisition, Both, Sent or
                    // None. In every other case ExternalRequisitionDossier builds a separate
                    // dossier, and its delivery type is set to email.
                    if (!(originalDossier.MailSendDate == null
                        && originalDossier.CanEdit()
                        && originalDossier.ExternalMessageType != ExternalMessageTypes.Requisition
                        && originalDossier.ExternalMessageType != ExternalMessageTypes.Both
                        && originalDossier.ExternalMessageType != ExternalMessageTypes.Sent)
                        || originalDossier.ExternalMessageType == ExternalMessageTypes.None)
                    {
                        dossier = F2DossierHandler.ExternalRequisitionDossier(args.DossierNodeId, true, false);
                        if (dossier == null) throw new ValidationException("Error creating external requisition dossier");
                        DeliveryOptionsService.SetNewDeliveryType(ref dossier, DeliveryTypes.Email);
                    }


                    // The title comes from the original dossier's title even when the dossier
                    // being changed is the original itself.
                    dossier.Title = GenerateExternalRequisitionDossierTitle(originalDossier.Title);
                    // Goes through the public plain-creation method, so it runs that method's own
                    // validation and logging callbacks inside this creation callback.
                    var reqDTO = CreateRequisition(new CreateRequisitionArgs
                    {
                        DossierNodeId = dossier.NodeId,
                        VisibleFor = RequisitionAppSettings.VisibleForDefaultValue
                    });

                    if (reqDTO == null) throw new ValidationException("Error creating new requisition");

                    // Marks the dossier as carrying an external requisition and links it to the
                    // new requisition's id.
                    dossier.ExternalMessageType = ExternalMessageTypes.Requisition;
                    dossier.ExternalRequisitionId = reqDTO.Id;
                    // The current user, under the selected membership, becomes the dossier's
                    // responsible party, and dossier node access is updated.
                    EsdhPartyHandler.SetResponsible(dossier, EsdhPartyHandler.GetPartyFromPartyRegistry(UserHandler.GetUserId(CurrentUserInfo),
                                                                                                        CurrentUserInfo.SelectedMembershipId,
                                                                                                        CurrentUserInfo,
                                                                                                        true,
                                                                                                        false,
                                                                                                        false,
                                                                                                        false),
                                                    EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccess, CurrentUserInfo);
                    //We need to set the sender before calling update on the dossier.
                    bool senderUpdated;
                    EsdhPartyHandler.SetSender(dossier, null, EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccess, CurrentUserInfo, out senderUpdated);
                    if (senderUpdated)
                        dossier.SetSenderName(null);
                    // Saves the dossier once the title, external fields and both parties are set.
                    F2DossierHandler.Update(dossier);

                    // The requisition is reloaded by id so its external fields can be set on the
                    // stored entity. Null here throws.
                    var req = RequisitionHandler.Get(reqDTO.Id, false);
                    if (req == null) throw new ValidationException("Error fetching newly created requisition");

                    //convert/populate the new requisition's Receiver node's fields with the originaldossier's Sender node's values at the time of conversion.  
                    var sender = EsdhPartyHandler.GetSender(originalDossier.NodeId, CurrentUserInfo);
                    // The receiver side takes the original dossier's sender name and sender e-mail
                    // (null if no sender). The date is DossierDate, falling back to
                    // MailReceivedDate and then MailSendDate.
                    req.SetExternals(originalDossier.SenderName, sender?.EMail, originalDossier.DossierDate ?? originalDossier.MailReceivedDate ?? originalDossier.MailSendDate);
                    return SaveRequisitionAndGetDTOWithReceiver(req);
                },
                (req) => LogDB.WriteExternalRequisitionCreated(CurrentUserInfo, req)
                );
        }

        /// <summary>
        /// Plain creation passes false to the helper where external creation passes true, and uses
        /// an empty licence check. The creation callback ignores its dossier argument and builds
        /// the requisition from args alone. A created event is logged only for requisitions of the
        /// latest design.
        /// </summary>
        public RequisitionDTO CreateRequisition(CreateRequisitionArgs args)
        {
            Action validateArgs = () => Condition.Requires(args, "args").IsNotNull();
            Action validateLicense = () => { };

            return CreateRequisition<CreateRequisitionArgs, RequisitionDTO>(args, false, validateArgs, validateLicense,
                (dossier) =>
                {
                    var req = new Requisition();
                    // IsVanillaRequisition is passed separately into Initialize alongside the same
                    // args.
                    req.Initialize(args, args.IsVanillaRequisition);
                    return SaveRequisitionAndRelatedDataGetDTOWithRelatedData(req, args.RequisitionTypes, args.Contributors, args.AdditionalRecipients);
                },
                (req) => LogDB.WriteNewRequisitionCreated(CurrentUserInfo, req),
                (req) =>
                {
                    if (req.IsLatestDesign) LogCreatedEvent(req.Id, null, null);
                }
            );
        }

        /// <summary>
        /// Copies a requisition from a DTO into another dossier and registers its receiver. Unlike
        /// the create methods, it does not go through the generic helper.
        /// </summary>
        public RequisitionDTO CreateCopyFromDTO(long newDossierNodeId, RequisitionDTO dto)
        {

            var dossier = newDossierNodeId.ToDossier();
            if (dossier == null) throw new ValidationException(_("The requisition cannot be created because there is no read access to the dossier"));

            // The lock check runs only after the dossier is resolved, so an unreadable dossier
            // fails with the access message first.
            LockService.AssertNotLocked(newDossierNodeId);

            var req = new Requisition();

            req.CreateCopyFromDTO(newDossierNodeId, dto);

            // dto is replaced by the saved result, so the receiver handling and logging below use
            // the stored values, including the new ids. No additional recipients are passed here.
            dto = SaveRequisitionAndRelatedDataGetDTOWithRelatedData(req, dto.RequisitionTypes, dto.Contributors); //there should only be one contributor and it will have the dossier node id as its id

            if (dto.HasReceiver)
            {
                // With a receiver, the receiver is added as a node party and the requisition is
                // put in its inbox as unread. A push message built for the target dossier goes
                // with it.
                AddReceiverAsNodePartyAndAddToInboxUnread(dto.ReceiverDocId.Value, dto.ReceiverMembershipId, dto.ReceiverUnitDocId.Value, dto.VisibleFor, dto.NodeId, dto.AnswerDossierNodeId, CreatePushMessage(dossier, RequisitionNodeInfoMessages.GetReceiverAddedMessage()));
            }

            // A copy is logged as a received external requisition, not as a new creation.
            LogDB.WriteExternalRequisitionReceived(CurrentUserInfo, dto);
            return dto;
        }

    }
}
