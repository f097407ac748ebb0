namespace PrivaVia.Cabinet.Server.Server.Requisition {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    
    using PrivaVia.DBAppSettings;
    using PrivaVia.Localization;
    
    using PrivaVia.Product.F2.Common;
    
    
    /// <summary>
    /// RequisitionDomainEventHandler
    /// </summary>
    public class RequisitionDomainEventHandler : PrivaVia.Utility.IDomainEventHandler<PrivaVia.Cabinet.Server.Server.Dossier.DomainEvents.DossierSentDomainEvent>, PrivaVia.Utility.IDomainEventHandler<PrivaVia.Cabinet.Server.Server.ApprovalProcess.DomainEvents.ApprovalProcessApprovedDomainEvent>, PrivaVia.Utility.IDomainEventHandler<PrivaVia.Cabinet.Server.Server.NodeInfo.NodeInfoCreatedDomainEvent> {
        
        /// <summary>
        /// Current user
        /// </summary>
        public PrivaVia.Product.F2.Common.CurrentUser.ICurrentUserService CurrentUserService {
            get;
            set;
        }
        
        /// <summary>
        /// Handle DossierSentDomainEvent and mark all requisitions as answer sent
        /// </summary>
        /// <param name="e">
        /// DossierSentDomainEvent
        /// </param>
        public void Handle(PrivaVia.Cabinet.Server.Server.Dossier.DomainEvents.DossierSentDomainEvent e) {
            // Each event builds a new RequisitionService, so no state is shared between events.
            new RequisitionService().SetAnswerSent(e.DossierNodeId);
        }
        
        /// <summary>
        /// Handle ApprovalProcessApprovedDomainEvent and execute the requisition when its answer is approved
        /// </summary>
        /// <param name="e">
        /// ApprovalProcessApprovedDomainEvent
        /// </param>
        public void Handle(PrivaVia.Cabinet.Server.Server.ApprovalProcess.DomainEvents.ApprovalProcessApprovedDomainEvent e) {
            new RequisitionService().ExecuteOnAnswerApprovalApproved(e.Data);
        }
        
        /// <summary>
        /// Handle NodeInfoCreatedDomainEvent and touch the external requisition when sending the dossier failed
        /// </summary>
        /// <param name="e">
        /// NodeInfoCreatedDomainEvent
        /// </param>
        public void Handle(PrivaVia.Cabinet.Server.Server.NodeInfo.NodeInfoCreatedDomainEvent e) {
            // Only a node info of type SendDossierFailed touches the external requisition. A null
            // event or null data is ignored.
            if (e != null && e.Data != null && e.Data.NodeInfoType == NodeInfoTypes.SendDossierFailed) {
                new RequisitionService().TouchExternalRequisitionDueToDossierSendFailed(e.Data.NodeId);
            }
        }
    }
    
    /// <summary>
    /// RequisitionHandler
    /// </summary>
    public class RequisitionHandler {
        
        /// <summary>
        /// A shared localizer for the messages that users see from this handler.
        /// </summary>
        private static PrivaVia.Utility.LocalizeFormatDelegate _ = PrivaVia.Utility.FileLocalizer.Default.Localize;
        
        /// <summary>
        /// Current user
        /// </summary>
        protected PrivaVia.Product.F2.Common.EsdhUserInfo CurrentUser;
        
        /// <summary>
        /// Gets or sets requisitionHandler
        /// </summary>
        protected PrivaVia.Database.Generic.GenericHandler<Requisition> Handler {
            get;
            set;
        }
        
        /// <summary>
        /// Gets or sets requisitionTypeHandler
        /// </summary>
        protected RequisitionTypeHandler RequisitionTypeHandler {
            get;
            set;
        }
        
        /// <summary>
        /// Construct a requisition handler for the current user
        /// </summary>
        public RequisitionHandler() {
            // Resolves the current user once, when the handler is constructed. A handler kept
            // across requests keeps that first user.
            this.CurrentUser = PrivaVia.Castle.ObjectContainer.Instance.Resolve<PrivaVia.Product.F2.Common.CurrentUser.ICurrentUserService>().Context.CurrentUserInfo;
            Handler = new PrivaVia.Database.Generic.GenericHandler<Requisition>();
            this.RequisitionTypeHandler = new RequisitionTypeHandler();
        }
        
        /// <summary>
        /// Get a Requisition
        /// </summary>
        /// <param name="id">
        /// Id of the requisition to get
        /// </param>
        /// <param name="useLock">
        /// True if gets row lock
        /// </param>
        /// <returns>
        /// Requisition
        /// </returns>
        public Requisition Get(long id, bool useLock= false) {
            return Handler.Get(id, useLock);
        }
        
        /// <summary>
        /// Get a Requisition
        /// </summary>
        /// <param name="id">
        /// Id of the requisition to get
        /// </param>
        /// <param name="useLock">
        /// True if gets row lock
        /// </param>
        /// <returns>
        /// Requisition
        /// </returns>
        public Requisition GetNullable(long id, bool useLock= false) {
            return Handler.GetNullable(id, useLock);
        }
        
        /// <summary>
        /// GetExternalRequisitionFromNodeId
        /// </summary>
        /// <param name="nodeId">
        /// The node id.
        /// </param>
        /// <returns>
        /// Requisition
        /// </returns>
        public Requisition GetExternalRequisitionFromNodeId(long nodeId) {
            // Returns only a requisition on this node that has a dossier with ExternalMessageType
            // 1 pointing back at it. When there are several, the first row read is returned.
            List<Requisition> requisitions = Handler.Read("Requisition.NodeId = @nodeId and exists (select top 1 1 from F2Dossier where F2Dossier.ExternalMessageType = 1 and F2Dossier.ExternalRequisitionId=Requisition.Id)", new { nodeId });
            return requisitions != null ? requisitions.FirstOrDefault() : null;
        }
        
        /// <summary>
        /// GetVanillaRequisitions. Finds all requisitions that don't have the new design. A requisition is not a vanilla requisition if it has any external requisitions connected to it (that has been created through the rest endpoints)
        /// </summary>
        public System.Collections.Generic.List<Requisition> GetVanillaRequisitions() {
            // A requisition that is not latest design counts as vanilla only when no dossier with
            // ExternalMessageType 1 or 4 refers to it.
            return Handler.Read("IsLatestDesign = 0 and not exists (select top 1 1 from F2Dossier where F2Dossier.ExternalMessageType in (1,4) and F2Dossier.ExternalRequisitionId=Requisition.Id)");
        }
        
        /// <summary>
        /// Get all the requisitions for a node
        /// </summary>
        /// <param name="nodeId">
        /// The id of the node
        /// </param>
        /// <returns>
        /// Requisitions
        /// </returns>
        public System.Collections.Generic.List<Requisition> GetRequisitionsForNodeId(long nodeId) {
            return Handler.Read("NodeId = @nodeId", new { nodeId });
        }
        
        /// <summary>
        /// GetRequisitionFromAnswerNodeId
        /// </summary>
        /// <param name="nodeId">
        /// The node id.
        /// </param>
        /// <param name="useLock">
        /// The use lock.
        /// </param>
        /// <returns>
        /// Requisition
        /// </returns>
        public Requisition GetRequisitionFromAnswerNodeId(long nodeId, bool useLock= false) {
            // FirstOrDefault gives null when no requisition has this answer dossier.
            return Handler.Read("AnswerDossierNodeId = @nodeId", new { nodeId }, -1, null, null, null, useLock).FirstOrDefault();
        }
        
        /// <summary>
        /// GetOverdueRequisitions
        /// </summary>
        /// <returns>
        /// The <see cref="List{T}"/>.
        /// </returns>
        public System.Collections.Generic.List<Requisition> GetOverdueRequisitions() {
            // Returns null rather than an empty list when the feature is not functional, so
            // callers must check for null.
            if (!RequisitionHelper.FinishWhenDeadlineIsOverdueIsFunctional) {
                return null;
            }
            
            // The deadline column follows the settings. The regular deadline is used when it is
            // enabled, and the internal deadline otherwise.
            string deadlineColumn = (bool)RequisitionAppSettings.DeadlineIsEnabled ? "DeadLine" : "InternalDeadline";
            // Uses the local server time, not UTC, as the cut-off for the deadline comparison.
            return Handler.Read(
                "RetractedDate is null AND " +
                "AssessedDate is null AND " +
                $"FinishRequisitionWhenDeadlineIsOverdue = 1 AND {deadlineColumn} is not null AND {deadlineColumn} < @param1",
                new object[] { DateTime.Now });
        }
        
        /// <summary>
        /// Get the latest Requisition
        /// </summary>
        public Requisition GetLatestRequisition() {
            // Reads one row ordered by id descending. First throws when the table is empty.
            return Handler.Read("1=1", new { }, 1, "id desc").First();
        }
        
        /// <summary>
        /// GetAllMyUnansweredUncompletedRequisitions
        /// </summary>
        /// <returns>
        /// The list of found requisitions
        /// </returns>
        public System.Collections.Generic.List<Requisition> GetAllMyUnansweredUncompletedRequisitions() {
            // Lists requisitions the current user may read that are sent but not retracted,
            // assessed, executed or answered, and that have a return-to unit set. The user must
            // also match one party role directly by doc id or through an active 'job' membership
            // in that role's unit. Each role is checked both by the unit doc id on the requisition
            // and by the unit of its membership id. The executor role is matched only by doc id.
            // Memberships count only while their end date is after the database server's current
            // time.
            return Handler.Read(@"exists 
        (select [Read] from AccessRights(Requisition.NodeId, @staffid) 
        where [Read]=1 and 
          Requisition.SentDate is not null and 
          Requisition.RetractedDate is null and 
          Requisition.AssessedDate is null and 
          Requisition.ExecutedDate is null and 
          Requisition.AnswerCreated = 0 and 
          Requisition.ReturnToDocId is not null and 
          (Requisition.ReturnToDocId = @docid or 
            Requisition.ReturnToDocId in 
              (select OrgId from Membership 
                join TrustCode on Membership.trustCode=TrustCode.trustCode and 
                  TrustCode.trustCategory = 'job' and 
                  Membership.endDate > GETDATE() 
                where Membership.StaffId = @staffid
              ) or 
            (select OrgId from Membership 
              where Membership.id = Requisition.ReturnToMembershipId
            ) in 
            (select OrgId from Membership 
              join TrustCode on TrustCode.trustCode = Membership.trustCode and 
                TrustCode.trustCategory = 'job' and 
                Membership.endDate > GETDATE() 
              where Membership.StaffId = @staffid
            ) or
            Requisition.CreatedByDocId = @docid or 
            Requisition.CreatedByDocId in 
              (select OrgId from Membership 
                join TrustCode on Membership.trustCode=TrustCode.trustCode and 
                  TrustCode.trustCategory = 'job' and 
                  Membership.endDate > GETDATE() 
                where Membership.StaffId = @staffid
              ) or 
            (select OrgId from Membership 
               where Membership.id = Requisition.CreatedByMembershipId
            ) in 
            (select OrgId from Membership 
              join TrustCode on TrustCode.trustCode = Membership.trustCode and 
                TrustCode.trustCategory = 'job' and 
                Membership.endDate > GETDATE() 
              where Membership.StaffId = @staffid
            ) or
            Requisition.ReceiverDocId = @docid or 
            Requisition.ReceiverDocId in 
              (select OrgId from Membership 
                join TrustCode on Membership.trustCode=TrustCode.trustCode and 
                  TrustCode.trustCategory = 'job' and 
                  Membership.endDate > GETDATE() 
                where Membership.StaffId = @staffid
              ) or 
            (select OrgId from Membership 
              where Membership.id = Requisition.ReceiverMembershipId
            ) in 
            (select OrgId from Membership 
              join TrustCode on TrustCode.trustCode = Membership.trustCode and 
                TrustCode.trustCategory = 'job' and 
                Membership.endDate > GETDATE() 
              where Membership.StaffId = @staffid
            ) or
            Requisition.ExecutorDocId = @docid
          )
        )", new { staffid = this.CurrentUser.StaffId, docid = UserHandler.GetUserId(this.CurrentUser) });
        }
        
        /// <summary>
        /// Create/Insert requisition to the database
        /// </summary>
        /// <param name="requisition">
        /// The Requisition
        /// </param>
        private long Create(Requisition requisition) {
            // The created event is raised before the insert, so handlers see the requisition while
            // its id is still 0.
            PrivaVia.Utility.DomainEvents.Raise(new PrivaVia.Cabinet.Server.Server.Requisition.DomainEvents.RequisitionCreatedDomainEvent(this.CurrentUser, requisition));
            return (long)Handler.Create(requisition);
        }
        
        /// <summary>
        /// Update requisition in the database
        /// </summary>
        /// <param name="requisition">
        /// The Requisition
        /// </param>
        private void Update(Requisition requisition) {
            // The updated event is raised before the database write. In Delete the event is raised
            // after the delete instead.
            PrivaVia.Utility.DomainEvents.Raise(new PrivaVia.Cabinet.Server.Server.Requisition.DomainEvents.RequisitionUpdatedDomainEvent(this.CurrentUser, requisition));
            Handler.Update(requisition);
        }
        
        /// <summary>
        /// Delete a requisition
        /// </summary>
        /// <param name="requisition">
        /// The Requisition
        /// </param>
        public void Delete(Requisition requisition) {
            Handler.Delete(requisition);
            PrivaVia.Utility.DomainEvents.Raise(new PrivaVia.Cabinet.Server.Server.Requisition.DomainEvents.RequisitionDeletedDomainEvent(this.CurrentUser, requisition));
        }
        
        /// <summary>
        /// Save requisition to the database
        /// </summary>
        /// <param name="requisition">
        /// The Requisition
        /// </param>
        public long Save(Requisition requisition) {
            // An id of 0 means a new requisition. A non-zero id whose row can no longer be read is
            // inserted again as a new row.
            long id = requisition.Id;
            if (id == 0) {
                id = Create(requisition);
            }
            else {
                Requisition existing = Get(requisition.Id);
                if (requisition.Id != 0 && existing != null) {
                    Update(requisition);
                }
                else {
                    id = Create(requisition);
                }
            }
            
            // Fails when the create returned an id that is zero or negative.
            if (!(id > 0)) {
                throw new PrivaVia.ErrorHandling.UIApplicationException(_("An unexpected error occured while saving the requisition"));
            }
            
            return id;
        }
    }
    
    /// <summary>
    /// RequisitionHelper
    /// </summary>
    public class RequisitionHelper {
        
        /// <summary>
        /// Gets a value indicating whether the FinishWhenDeadlineIsOverdue functionality is truly active and functional
        /// </summary>
        public static bool FinishWhenDeadlineIsOverdueIsFunctional {
            get {
                // The feature counts as working only when it is enabled and at least one deadline
                // kind is enabled, because otherwise no column holds a deadline to compare
                // against.
                return (bool)RequisitionAppSettings.FinishWhenDeadlineIsOverdueIsEnabled
                    && ((bool)RequisitionAppSettings.DeadlineIsEnabled
                        || (PrivaVia.Product.F2.Common.RequisitionsNew.DomainLogic.InternalRequisitionDeadlineIsEnabledEnum)RequisitionAppSettings.InternalDeadlineIsEnabled != PrivaVia.Product.F2.Common.RequisitionsNew.DomainLogic.InternalRequisitionDeadlineIsEnabledEnum.Disabled);
            }
        }
        
        /// <summary>
        /// Get the template name
        /// </summary>
        /// <param name="isLatestDesign">
        /// Is the requisition a latest design requisition
        /// </param>
        /// <returns>
        /// Template name
        /// </returns>
        public static string GetTemplateName(bool isLatestDesign) {
            return isLatestDesign ? "RequisitionTemplateForLatestDesign" : "RequisitionTemplate";
        }
    }
    
    /// <summary>
    /// RequisitionMergeDataExtractor
    /// </summary>
    public class RequisitionMergeDataExtractor {
        
        /// <summary>
        /// Gets the current user info
        /// </summary>
        private static PrivaVia.Product.F2.Common.EsdhUserInfo CurrentUserInfo {
            get {
                return PrivaVia.Castle.ObjectContainer.PrivaViaInstance.Resolve<PrivaVia.Product.F2.Common.CurrentUser.ICurrentUserService>().Context.CurrentUserInfo;
            }
        }
        
        /// <summary>
        /// Extract merge data from Requisition class
        /// </summary>
        /// <param name="req">
        /// Requisition
        /// </param>
        /// <param name="htmlEscapeMergefields">
        /// Whether or not to HTML escape the content in mergefields
        /// </param>
        /// <param name="eventLogMergeData">
        /// Event log merge data
        /// </param>
        /// <returns>
        /// Hashtable
        /// </returns>
        public static System.Collections.Hashtable ExtractMergeData(Requisition req, bool htmlEscapeMergefields= false, PrivaVia.Cabinet.Server.Server.Requisition.EventLog.RequisitionEventLogMergeData eventLogMergeData= null) {
            return ExtractCommonMergeData(req, htmlEscapeMergefields, eventLogMergeData);
        }
        
        /// <summary>
        /// Extract merge data from DistributedRequisition class
        /// </summary>
        /// <param name="req">
        /// DistributedRequisition
        /// </param>
        /// <param name="htmlEscapeMergefields">
        /// Whether or not to HTML escape the content in mergefields
        /// </param>
        /// <param name="eventLogMergeData">
        /// Event log merge data
        /// </param>
        /// <returns>
        /// Hashtable
        /// </returns>
        public static System.Collections.Hashtable ExtractMergeData(DistributedRequisition req, bool htmlEscapeMergefields= false, PrivaVia.Cabinet.Server.Server.Requisition.EventLog.RequisitionEventLogMergeData eventLogMergeData= null) {
            Hashtable mergeData = ExtractCommonMergeData(req, htmlEscapeMergefields, eventLogMergeData);
            // Distributed requisitions never expose the mysecret field, even though the common
            // extraction includes it.
            mergeData.Remove("requisition_mysecret");
            // Foreign requisitions show their own type titles. They show their requisition number
            // in place of the id when one is set.
            if (req.DistributedRequisitionType == PrivaVia.Product.F2.Common.Requisitions.DistributedRequisitionType.Incoming) {
                mergeData["requisition_requisitiontypesstring"] = string.Join(", ", req.ForeignRequisitionTypes.Select(t => t.Title));
                if (req.RequisitionNumber.HasValue) {
                    mergeData["requisition_id"] = req.RequisitionNumber.Value.ToString();
                }
            }
            
            return mergeData;
        }
        
        /// <summary>
        /// Extract merge data from requisition class
        /// </summary>
        /// <param name="req">
        /// Requisition
        /// </param>
        /// <param name="htmlEscapeMergefields">
        /// Whether or not to HTML escape the content in mergefields
        /// </param>
        /// <param name="eventLogMergeData">
        /// Event log merge data
        /// </param>
        /// <returns>
        /// Hashtable
        /// </returns>
        private static System.Collections.Hashtable ExtractCommonMergeData(Requisition req, bool htmlEscapeMergefields= false, PrivaVia.Cabinet.Server.Server.Requisition.EventLog.RequisitionEventLogMergeData eventLogMergeData= null) {
            // The requisition types string must be filled in before the object is flattened so it
            // ends up in the merge data.
            req.PopulateRequisitionTypesString();
            // Every key is prefixed "requisition_". The helper methods below read and write keys
            // built on that same prefix.
            Hashtable mergeData = PrivaVia.Utility.HashtableUtil.ConvertObjectToHashtable(req, true, false, true, "requisition_", "", true, htmlEscapeMergefields, null);
            
            // Builds each role's title by combining its user name and unit name entries. Any entry
            // the converter left null is passed on as null.
            AddCombinedPartyName(mergeData, "createdby");
            AddCombinedPartyName(mergeData, "sentby");
            AddCombinedPartyName(mergeData, "executedby");
            AddCombinedPartyName(mergeData, "retractedby");
            AddCombinedPartyName(mergeData, "assessedby");
            AddCombinedPartyName(mergeData, "returnto");
            AddCombinedPartyName(mergeData, "receiver");
            AddCombinedPartyName(mergeData, "executor");
            
            AddBoolFromString(mergeData, "created");
            AddBoolFromString(mergeData, "sent");
            AddBoolFromString(mergeData, "executed");
            AddBoolFromString(mergeData, "retracted");
            AddBoolFromString(mergeData, "assessed");
            AddBoolFromString(mergeData, "approved");
            AddBoolFromEnum(mergeData, "visibleforall", "VisibleFor", "AllWithAccess");
            AddBoolFromEnum(mergeData, "visibleforunit", "VisibleFor", "ReceiversUnit");
            // Visibility for all implies visibility for the receiving unit, so the unit flag is
            // widened after both flags are set. This line must stay after both AddBoolFromEnum
            // calls, or the cast reads a missing entry and throws.
            mergeData[GetBoolMergeFieldName("visibleforunit")] = (bool)mergeData[GetBoolMergeFieldName("visibleforunit")] || (bool)mergeData[GetBoolMergeFieldName("visibleforall")];
            AddBoolFromString(mergeData, "editedaftersent");
            AddBoolFromString(mergeData, "hasreceiver");
            AddBoolFromString(mergeData, "hasreturnto");
            AddBoolFromString(mergeData, "answercreated");
            AddBoolFromString(mergeData, "answersent");
            
            // The converter may have stored the deadline as a string or as another object. A
            // string counts only when it is non-empty, and anything else counts when it is not
            // null.
            string deadline = mergeData["requisition_deadline"] as string;
            if (deadline != null) {
                mergeData["requisition_hasdeadline"] = !string.IsNullOrEmpty(deadline);
            }
            else {
                mergeData["requisition_hasdeadline"] = mergeData["requisition_deadline"] != null;
            }
            
            mergeData["requisition_htmldescription"] = req.Description;
            // Takes 60 characters of the converted description and marks the cut with "...". When
            // the description has HTML, the plain-text variant is rebuilt from the raw description
            // so tags are not counted or cut in half.
            mergeData["requisition_shortdescription"] = PrivaVia.StringUtility.Utility.Truncate((string)mergeData["requisition_description"], 60, "...");
            mergeData["requisition_shortdescriptionwithouthtml"] = mergeData["requisition_shortdescription"];
            if (PrivaVia.HtmlAgilityPack.HtmlAgilityUtil.ContainsHtml(req.Description)) {
                mergeData["requisition_shortdescriptionwithouthtml"] = PrivaVia.StringUtility.Utility.Truncate(PrivaVia.StringUtility.HtmlTagCleaner.ConvertHTML2Text(req.Description), 60, "...");
            }
            
            // Only an exact empty string gives false here, so a null or missing comment counts as
            // having a comment.
            mergeData["requisition_hasassessedcomment"] = (string)mergeData["requisition_assessedcomment"] != "";
            // First throws when no assessment item type has the stored id. A requisition with no
            // assessment gets an empty title.
            mergeData["requisition_assessmenttitle"] = req.Assessment.HasValue
                ? PrivaVia.Product.F2.Common.DynamicEnums.Impl.F2RequisitionAssessmentItemTypeList.First(item => item.Id == req.Assessment.Value).Title
                : "";
            
            // When Contributors is null the contributor string key is never written, but the
            // has-contributors flag below is still set to false.
            if (req.Contributors != null) {
                List<EsdhParty> contributorParties = req.Contributors
                    .Select(c => EsdhPartyHandler.GetPartyFromPartyRegistry(c.DocId, c.MembershipId, CurrentUserInfo, false, false, true, false))
                    .Where(c => c != null)
                    .ToList();
                if (contributorParties != null && contributorParties.Any()) {
                    mergeData["requisition_contributors_string"] = PrivaVia.StringUtility.Utility.SmartJoin("", "", ", ", contributorParties.Select(c => c.DisplayTitle).ToArray());
                }
                else {
                    mergeData["requisition_contributors_string"] = "";
                }
            }
            
            mergeData["requisition_hascontributors_bool"] = req.Contributors != null && req.Contributors.Count > 0;
            mergeData["requisition_hasexecutor_bool"] = req.ExecutorDocId.HasValue;
            
            // The answer fields are written only when the answer dossier can be read. If it
            // cannot, the has-access flag stays unset instead of false.
            if (req.AnswerDossierNodeId.HasValue) {
                F2Dossier answerDossier = new PrivaVia.Cabinet.Server.Server.F2.F2DossierHandler().Read(req.AnswerDossierNodeId.Value, false);
                if (answerDossier != null) {
                    mergeData["requisition_hasaccesstoanswerdossier"] = true;
                    mergeData["requisition_answercreator"] = answerDossier.CreatedByUserName;
                    mergeData["requisition_answercreateddate"] = answerDossier.CreatedDate;
                    mergeData["requisition_answerusername"] = answerDossier.SenderName;
                    mergeData["requisition_answerdate"] = answerDossier.MailSendDate;
                }
            }
            
            if (eventLogMergeData != null) {
                mergeData["requisition_logMessages"] = eventLogMergeData;
                mergeData["requisition_haslogmessages"] = !PrivaVia.Utility.IEnumerableExtensions.IsNullOrEmpty(eventLogMergeData.AllLogMessages);
                mergeData["requisition_alllogmessages"] = eventLogMergeData.AllLogMessages;
                mergeData["requisition_hassaveexecutioncommentlogmessages"] = !PrivaVia.Utility.IEnumerableExtensions.IsNullOrEmpty(eventLogMergeData.SaveExecutionCommentLogMessages);
                mergeData["requisition_saveexecutioncommentlogmessages"] = eventLogMergeData.SaveExecutionCommentLogMessages;
                mergeData["requisition_saveexecutioncomments"] = eventLogMergeData.SaveExecutionComments;
            }
            
            return mergeData;
        }
        
        /// <summary>
        /// AddCombinedPartyName
        /// </summary>
        /// <param name="mergeData">
        /// The merge data.
        /// </param>
        /// <param name="propertyName">
        /// The property name.
        /// </param>
        private static void AddCombinedPartyName(System.Collections.Hashtable mergeData, string propertyName) {
            mergeData["requisition_" + propertyName + "title"] = PrivaVia.StringUtility.Utility.CombinePartyName(
                (string)mergeData["requisition_" + propertyName + "username"],
                (string)mergeData["requisition_" + propertyName + "unitname"]);
        }
        
        /// <summary>
        /// AddBoolFromString
        /// </summary>
        /// <param name="mergeData">
        /// The merge data.
        /// </param>
        /// <param name="propertyName">
        /// The property name.
        /// </param>
        private static void AddBoolFromString(System.Collections.Hashtable mergeData, string propertyName) {
            // The converter stores booleans as their text, so only the exact string "True" counts.
            // A null, missing or differently cased value gives false.
            mergeData[GetBoolMergeFieldName(propertyName)] = (string)mergeData["requisition_" + propertyName] == "True";
        }
        
        /// <summary>
        /// AddBoolFromEnum
        /// </summary>
        /// <param name="mergeData">
        /// The merge data.
        /// </param>
        /// <param name="mergeFieldName">
        /// The merge field name.
        /// </param>
        /// <param name="propertyName">
        /// The property name.
        /// </param>
        /// <param name="enumValue">
        /// The enum value to compare with.
        /// </param>
        private static void AddBoolFromEnum(System.Collections.Hashtable mergeData, string mergeFieldName, string propertyName, string enumValue) {
            // The property name is lowercased to build the key, so VisibleFor reads
            // requisition_visiblefor, and the stored string must equal the enum member name
            // exactly. A null or missing entry gives false.
            mergeData[GetBoolMergeFieldName(mergeFieldName)] = (string)mergeData["requisition_" + propertyName.ToLower()] == enumValue;
        }
        
        /// <summary>
        /// GetBoolMergeFieldName
        /// </summary>
        /// <param name="propertyName">
        /// The property name.
        /// </param>
        /// <returns>
        /// The merge field name
        /// </returns>
        private static string GetBoolMergeFieldName(string propertyName) {
            return "requisition_" + propertyName + "_bool";
        }
    }
    
    /// <summary>
    /// RequisitionNodeInfoMessages
    /// </summary>
    public static class RequisitionNodeInfoMessages {
        
        /// <summary>
        /// Localize.
        /// </summary>
        public static PrivaVia.Localization.LazyLocalizedString GetRequisitionSentMessage() {
            return "Requisition sent".LazyLocalize();
        }
        
        /// <summary>
        /// Localize.
        /// </summary>
        public static PrivaVia.Localization.LazyLocalizedString GetRequisitionRetractedMessage() {
            return "Requisition retracted".LazyLocalize();
        }
        
        /// <summary>
        /// Localize requisition retracted by.
        /// </summary>
        /// <param name="retractorDisplayTitle">
        /// The retractor display title
        /// </param>
        /// <returns>
        /// The <see cref="LocalizedString"/>.
        /// </returns>
        public static PrivaVia.Localization.LazyLocalizedString GetRequisitionRetractedByMessage(string retractorDisplayTitle) {
            return "The requisition was retracted by {0}.".LazyLocalize(retractorDisplayTitle);
        }
        
        /// <summary>
        /// Localize requisition accepted.
        /// </summary>
        /// <param name="acceptedBy">
        /// The accepted by.
        /// </param>
        /// <param name="withComment">
        /// The with comment.
        /// </param>
        /// <returns>
        /// The <see cref="LocalizedString"/>.
        /// </returns>
        public static PrivaVia.Localization.LazyLocalizedString GetAcceptWithCommentMessage(string acceptedBy, string withComment) {
            return "The requisition has been accepted by {0} with the comment: {1}".LazyLocalize(acceptedBy, withComment);
        }
        
        /// <summary>
        /// Localize requisition Rejected.
        /// </summary>
        /// <param name="rejectedBy">
        /// The rejected by.
        /// </param>
        /// <returns>
        /// The <see cref="LocalizedString"/>.
        /// </returns>
        public static PrivaVia.Localization.LazyLocalizedString GetRejectMessage(string rejectedBy) {
            return "The requisition was rejected by {0}.".LazyLocalize(rejectedBy);
        }
        
        /// <summary>
        /// GetDistributedRequisitionMessage
        /// </summary>
        /// <returns>
        /// The <see cref="LocalizedString"/>.
        /// </returns>
        public static PrivaVia.Localization.LazyLocalizedString GetDistributedRequisitionMessage() {
            return "Requisition distributed".LazyLocalize();
        }
        
        /// <summary>
        /// GetSetExecutorMessage
        /// </summary>
        /// <returns>
        /// The LocalizedString
        /// </returns>
        public static PrivaVia.Localization.LazyLocalizedString GetSetExecutorMessage() {
            return "You have been added as executioner on a requisition on this dossier.".LazyLocalize();
        }
        
        /// <summary>
        /// Localize string
        /// </summary>
        /// <returns>
        /// The <see cref="LocalizedString"/>.
        /// </returns>
        public static PrivaVia.Localization.LazyLocalizedString GetAnsweredRequisitionMessage() {
            return "Requisition answer created".LazyLocalize();
        }
        
        /// <summary>
        /// Localize string
        /// </summary>
        /// <returns>
        /// The LocalizedString.
        /// </returns>
        public static PrivaVia.Localization.LazyLocalizedString GetRequisitionAnswerAddedMessage() {
            return "Requisition answer added".LazyLocalize();
        }
        
        /// <summary>
        /// Localize
        /// </summary>
        /// <returns>
        /// LocalizedString
        /// </returns>
        public static PrivaVia.Localization.LazyLocalizedString GetRequisitionAnswerSentMessage() {
            return "Requisition answer sent".LazyLocalize();
        }
        
        /// <summary>
        /// Localize string
        /// </summary>
        /// <returns>
        /// The LocalizedString
        /// </returns>
        public static PrivaVia.Localization.LazyLocalizedString GetReceiverAddedMessage() {
            return "Requisition receiver added".LazyLocalize();
        }
        
        /// <summary>
        /// GetRequisitionReceiverChangedMessage
        /// </summary>
        public static PrivaVia.Localization.LazyLocalizedString GetRequisitionReceiverChangedMessage() {
            return "Requisition receiver changed".LazyLocalize();
        }
        
        /// <summary>
        /// GetRequisitionExecutorChangedMessage
        /// </summary>
        public static PrivaVia.Localization.LazyLocalizedString GetRequisitionExecutorChangedMessage() {
            return "Requisition executor changed".LazyLocalize();
        }
        
        /// <summary>
        /// Localize
        /// </summary>
        /// <returns>
        /// The localized string.
        /// </returns>
        public static PrivaVia.Localization.LazyLocalizedString GetRequisitionDeadlineChangedMessage() {
            return "Requisition deadline changed".LazyLocalize();
        }
        
        /// <summary>
        /// Localize
        /// </summary>
        /// <param name="requisitionId">
        /// The requisition id
        /// </param>
        /// <param name="newDeadline">
        /// The new deadline
        /// </param>
        /// <returns>
        /// The localized string.
        /// </returns>
        public static PrivaVia.Localization.LazyLocalizedString GetDeadlineChangedMessage(long requisitionId, DateTime? newDeadline) {
            // The new deadline text is passed already formatted with ToString, so the {1:g}
            // specifier does not apply to it. When there is no deadline, the removed message is
            // shown instead.
            return newDeadline.HasValue
                ? "The deadline of requisition {0} has been changed to {1:g}".LazyLocalize(requisitionId.ToString(), newDeadline.Value.ToString())
                : "The deadline of requisition {0} has been removed".LazyLocalize(requisitionId.ToString());
        }
        
        /// <summary>
        /// Localize
        /// </summary>
        /// <returns>
        /// The localized string
        /// </returns>
        public static PrivaVia.Localization.LazyLocalizedString GetRequisitionIsExecutedMessage() {
            return "Requisition has been executed".LazyLocalize();
        }
        
        /// <summary>
        /// GetRequisitionExecutedMessage
        /// </summary>
        /// <returns>
        /// The LocalizedString
        /// </returns>
        public static PrivaVia.Localization.LazyLocalizedString GetRequisitionExecutedMessage() {
            return "Requisition executed".LazyLocalize();
        }
    }
    
    /// <summary>
    /// RequisitionParty
    /// </summary>
    public struct RequisitionParty {
        
        /// <summary>
        /// Gets docId
        /// </summary>
        public int DocId {
            get;
        }
        
        /// <summary>
        /// Gets unitId
        /// </summary>
        public int? UnitId {
            get;
        }
        
        /// <summary>
        /// Construct a requisition party
        /// </summary>
        /// <param name="docId">
        /// The id of the doc
        /// </param>
        public RequisitionParty(int docId) : this(docId, null) {
        }
        
        /// <summary>
        /// Construct a requisition party
        /// </summary>
        /// <param name="docId">
        /// The id of the doc
        /// </param>
        /// <param name="unitId">
        /// The id of the unit
        /// </param>
        public RequisitionParty(int docId, int? unitId) {
            DocId = docId;
            UnitId = unitId;
        }
    }
}
