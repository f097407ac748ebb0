using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Antlr4.StringTemplate;
#if ESDH
using PrivaVia.Cabinet.Server.Server.Access;
#endif
using PrivaVia.Cabinet.Server.Server.Case;
using PrivaVia.Cabinet.Server.Server.Dossier;
using PrivaVia.Cabinet.Server.Server.Dossier.DomainEvents;
using PrivaVia.Cabinet.Server.Server.FolderTrees;
using PrivaVia.Cabinet.Server.Server.License;
using PrivaVia.Cabinet.Server.Server.MeetingOrganizer;
using PrivaVia.Cabinet.Server.Server.F2Manager;
using PrivaVia.Cabinet.Server.Server.Localization;
using PrivaVia.Database;
using PrivaVia.EncodingTools;
using PrivaVia.ErrorHandling;
using PrivaVia.Functional;
using PrivaVia.Localization;
using PrivaVia.OpenXml;
using PrivaVia.Product.F2.Common;
using static PrivaVia.Product.F2.Common.Document;
using PrivaVia.Product.F2.Common.Dossiers;
using PrivaVia.Product.F2.Common.Localization;
using PrivaVia.StringUtility;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.F2 {
  public partial class F2DossierHandler : EsdhDossierBaseHandler {

    public override void GetCustomReadSql(ref string joinSql, ref string whereClause, ref Dictionary<string, object> cmdParams, ref string preSelect) {
      base.GetCustomReadSql(ref joinSql, ref whereClause, ref cmdParams, ref preSelect);

      if (string.IsNullOrEmpty(whereClause))
        whereClause = " node.deleted is null ";
      else
        whereClause = whereClause + " and node.deleted is null ";

      var idList = new List<long>() { CurrentUserInformation.CurrentUserId };
      if (CurrentUserInfo.Memberships != null && CurrentUserInfo.Memberships.Count > 0)
        idList.AddRange(CurrentUserInfo.Memberships.Select(x => (long)x.OrgId));

      string preSelectClause;
      string tableName;
      string paramName;
      PrivaVia.Database.Utility.GenerateIdListAsXML(idList, "myDocIdsList", "@myDocIdsXMLHandle", "@myDocIdsAsXml", 2, out preSelectClause, out tableName, out paramName);
      cmdParams["@myDocIdsAsXml"] = paramName;
      preSelect = preSelect + preSelectClause;

      joinSql = joinSql +
                string.Format(
                    @" join (select nodeid, sortdate 
                            from dossierlocation 
                           where dossierlocation.docid = @LocationDocid
                                                 and dossierlocation.location = @Searchlocation 
                          union select nodeid,lastupdated sortdate from esdhdossierbase where  @SearchLocation  = -1
                          ) dossierlocation on dossierlocation.nodeid = f2dossier.nodeid 

                    OUTER APPLY ( SELECT TOP 1 * FROM  UserDossierLocation AS personalLocation
                    WHERE personalLocation.nodeId = f2dossier.Nodeid AND personalLocation.docId = @userDocId) personalLocation
                    OUTER APPLY ( SELECT TOP 1 * FROM  EnumTypeItems AS personalFlag WHERE personalFlag.id = personalLocation.flag) personalFlag

                    OUTER APPLY ( SELECT TOP 1 * FROM  UserDossierLocation AS unitLocation
                    WHERE unitLocation.nodeId = f2dossier.Nodeid AND unitLocation.docId = @orgDocId) unitLocation
                    OUTER APPLY ( SELECT TOP 1 * FROM  EnumTypeItems AS unitFlag WHERE unitFlag.id = unitLocation.flag) unitFlag

                    -- SQL-Server preferred index starting with docId
                    OUTER APPLY ( SELECT TOP 1 * FROM  NodeParty AS receiverUnitRegParty with (index(IX_NodeParty_NodeId_PartyType_Active_DossierRead_DocId_Name))
                    WHERE receiverUnitRegParty.nodeId = f2dossier.Nodeid
                    AND receiverUnitRegParty.partyType = @receiverRegPartyType
                    AND receiverUnitRegParty.active = 1
                    AND receiverUnitRegParty.docId = @orgDocId) receiverUnitRegParty

                    OUTER APPLY ( SELECT TOP 1 * FROM  NodeParty AS receiverEmployeeRegParty
                    WHERE receiverEmployeeRegParty.nodeId = f2dossier.Nodeid
                    AND receiverEmployeeRegParty.partyType = @receiverRegPartyType
                    AND receiverEmployeeRegParty.active = 1
                    AND receiverEmployeeRegParty.membershipId in
                        (select membership.id
                        from membership
                        join organization on orgId=organizationId
                        where organizationID = @orgDocId)) receiverEmployeeRegParty

                    OUTER APPLY ( SELECT TOP 1 * FROM  NodeParty caseWorkerParty WHERE caseWorkerParty.NodeId=f2dossier.Nodeid and caseWorkerParty.PartyType=@caseWorkerPartyType 
                                                                                          and caseWorkerParty.active = 1) caseWorkerParty
                    OUTER APPLY ( SELECT TOP 1 * FROM  NodeParty responsibleUnitParty WHERE responsibleUnitParty.NodeId=f2dossier.Nodeid and responsibleUnitParty.PartyType=@responsibleUnitPartyType 
                                                                                          and responsibleUnitParty.active = 1)  responsibleUnitParty
                    OUTER APPLY ( 
                      SELECT TOP 1 
                        senderParty.DocId,
                        senderParty.Name,
                        senderParty.EMail,
                        senderParty.telefax,
                        senderParty.contactperson,
                        senderParty.web,
                        senderParty.isOrganization,
                        senderParty.SentByName,
                        senderParty.SentByEmailAdress,
                        (CASE WHEN senderParty.docId is null THEN 0 ELSE 1 END) isInRegistry,
                        orgType.isContactGroup isDistributionList,
                        orgType.isExternal isExternal,
                        orgDetails.protectedAddress registryProtectedAddress,
                        orgDetails.CPRStatusCode registryCPRStatusCode
                      FROM  NodeParty senderParty 
                        left join OrganizationDetails orgDetails on senderParty.docid=orgDetails.organizationid 
                        left join OrganizationType orgType on senderParty.organizationType=orgType.Name
                      WHERE senderParty.NodeId=f2dossier.Nodeid and senderParty.PartyType=@senderPartyType and senderParty.active = 1)  senderParty
                    OUTER APPLY ( SELECT TOP 1 * FROM  F2Case WHERE F2Case.nodeid=node.parentid) F2Case
                    OUTER APPLY ( SELECT TOP 1 * FROM TaskGuide WHERE TaskGuide.Id = (SELECT TaskGuide_Id FROM TaskGuideInstance WHERE CaseNodeId = node.parentid)) TaskGuide
                    OUTER APPLY ( SELECT TOP 1 * FROM  OldRequisition WHERE OldRequisition.nodeId = node.Id AND isRequisition = 1) as OldRequisition
                    OUTER APPLY ( SELECT TOP 1 (select mailSendDate from EsdhDossierBase answerDossier where answerDossier.nodeId = Requisition.AnswerDossierNodeId) AnswerDossierSentDate,
                                               (select [FinishedDate] FROM [ApprovalProcess] WHERE Approved = 1 AND DossierNodeId = Requisition.AnswerDossierNodeId) AnswerDossierApprovedDate,
                                               Requisition.*
                                    FROM  Requisition 
                                    WHERE Requisition.nodeId = node.Id 
                                    ORDER BY 
                                        CASE WHEN RetractedDate IS NULL THEN '9999-12-31' ELSE LastUpdatedDateTime END DESC,
                                        CASE WHEN AssessedDate IS NULL THEN '9999-12-31' ELSE LastUpdatedDateTime END DESC,
                                        isnull(deadline,'9999-12-31'),
                                        LastUpdatedDateTime DESC) Requisition

                    OUTER APPLY ( SELECT TOP 1 * FROM  f2nodeInfo WHERE f2nodeInfo.Id = 
                                          (select max(id) from f2nodeInfo 
                                              where f2nodeInfo.nodeId=f2Dossier.nodeId 
                                                and (f2nodeInfo.DocId is null or f2nodeInfo.DocId=@userDocId or f2nodeInfo.DocId=@orgDocId or NodeInfoType= 1))
                                )f2nodeInfo
                    OUTER APPLY (SELECT TOP 1 
                                      ChatEntry.TimeStamp,
                                      Chat.Type ChatType,
                                      doc.docTitle ChatEntryCreator,
                                      ChatEntry.Text ChatText,
                                      cp.seen ChatSeen,
                                      chat.id ChatId,
                                      chat.Title ChatTitle
                                    FROM chat
                                    JOIN chatentry ON chatentry.chatid = chat.id
                                    JOIN doc              on Doc.id = ChatEntry.UserDocId
                                    CROSS APPLY (SELECT TOP 1 seen FROM chatparticipants WHERE chatparticipants.chatid = chat.id  AND (chatparticipants.userdocid in ({0})) ORDER BY seen) cp
                                    WHERE 
                                      Chat.DossierId = f2Dossier.nodeId AND Chat.Type = 0
                                    ORDER BY cp.seen, ChatEntry.TimeStamp DESC
                                ) LastChat
                    OUTER APPLY (SELECT TOP 1 
                                      ChatEntry.TimeStamp,
                                      Chat.Type ChatType,
                                      doc.docTitle ChatEntryCreator,
                                      ChatEntry.Text ChatText,
                                      cp.seen ChatSeen,
                                      chat.id ChatId,
                                      chat.Title NoteTitle
                                    FROM chat
                                    JOIN chatentry ON chatentry.chatid = chat.id
                                    JOIN doc              on Doc.id = ChatEntry.UserDocId
                                    OUTER APPLY (SELECT TOP 1 seen FROM chatparticipants WHERE chatparticipants.chatid = chat.id  AND (chatparticipants.userdocid in ({0})) ORDER BY seen) cp
                                    WHERE 
                                      Chat.DossierId = f2Dossier.nodeId AND Chat.Type = 1
                                    ORDER BY (case when cp.seen is null then 2 else cp.seen end), ChatEntry.TimeStamp DESC
                                ) LastNote
                    OUTER APPLY ( SELECT TOP 1 * FROM  ExtensionSearchData esd WHERE esd.nodeId = F2Dossier.NodeId) esd
                    OUTER APPLY ( SELECT MAX(LastModified) LastModified FROM 
                                    (
                                      SELECT LastModified FROM DossierLastModified where DossierNodeID=F2Dossier.nodeid
                                      UNION
                                      SELECT EsdhDossierBase.LastUpdated
                                      UNION
                                      SELECT EsdhCaseBase.LastUpdated LastModified FROM EsdhCaseBase where EsdhCaseBase.NodeId = Node.ParentId
                                      ) DossierLastmodified) DossierModified", 
                                          tableName);

      cmdParams["@userDocId"] = CurrentUserInformation.CurrentUserId;
      cmdParams["@orgDocId"] = CurrentUserInfo.OrganizationId != null ? CurrentUserInfo.OrganizationId.Value : 0;
      cmdParams["@caseWorkerPartyType"] = PartyType.CaseWorker;
      cmdParams["@senderPartyType"] = PartyType.Sender;
      cmdParams["@responsibleUnitPartyType"] = PartyType.ResponsibleUnit;
      cmdParams["@receiverRegPartyType"] = PartyType.ReceiverRegistration;
      cmdParams["@SearchLocation"] = -1;
      cmdParams["@LocationDocid"] = -1;
    }

    private Boolean ApprovalProcessLicensed {
      get {
        if (!_approvalProcessLicensed.HasValue) {
          _approvalProcessLicensed = new LicenseService().LicenseInformation.ApprovalProcessLicensed;
        }

        return _approvalProcessLicensed.Value;
      }
    }

    public override void AfterRead(object obj) {
      base.AfterRead(obj);
      var dossier = obj as F2Dossier;
      if (dossier == null)
        return;

      DeserializeNodeInfoDescription(dossier);

      if (!ApprovalProcessLicensed) dossier.HasApprovalProcess = false;
    }

    public override void AfterReadList(object objectList) {
      base.AfterReadList(objectList);
      foreach (var dossier in (IEnumerable<F2Dossier>)objectList) {
        DeserializeNodeInfoDescription(dossier);
        if (!ApprovalProcessLicensed) dossier.HasApprovalProcess = false;
      }
    }

    private static void DeserializeNodeInfoDescription(F2Dossier dossier) {
      if (dossier == null || dossier.NodeInfoSerializedDescription == null)
        return;

      LazyLocalizedStringXmlSerializer.Deserialize(dossier.NodeInfoSerializedDescription)
        .OnSuccess(lazyLocalizedString => dossier.NodeInfoDescription = (string)lazyLocalizedString)
        .OnFailure(result => {
          logger.Error($"Error deserializing {nameof(F2Dossier)}.{nameof(dossier.NodeInfoSerializedDescription)}: {result.Error.Message}");
          dossier.NodeInfoDescription = _(result.Error.Message);
        });
    }

    public override void AfterIdentityAssigned(object obj) {
      base.AfterIdentityAssigned(obj);
      var doss = (F2Dossier)obj;
      doss.ActiveNodeId = doss.NodeId;
    }

    public override void BeforeCreate(object obj) {
      base.BeforeCreate(obj);
      var dossier = (F2Dossier)obj;
      dossier.KeyWords = PrivaVia.StringUtility.Utility.Truncate(dossier.KeyWords, 400, "...");
    }

    public override void AfterCreate(object obj) {
      base.AfterCreate(obj);
      var dossier = (F2Dossier)obj;
      if (!dossier.IsNewVersionUnderConstruction)
        PrivaVia.Utility.DomainEvents.Raise(new DossierCreatedDomainEvent(CurrentUserInfo, dossier));
    }

    public override void BeforeUpdate(object obj, object original) {
      base.BeforeUpdate(obj, original);
      var dossier = (F2Dossier)obj;
      var dossierOrig = (F2Dossier)original;

      dossier.KeyWords = PrivaVia.StringUtility.Utility.Truncate(dossier.KeyWords, 400, "...");

      if (dossier.AccessType != dossierOrig.AccessType) {
        if (!dossier.CanEditAccess()) {
          throw new ValidationException(_("You do not have permission to change the access type on this dossier."));
        }
      }

      if (!dossierOrig.ActiveVersion) {
        if (dossier.BinnedBy != dossierOrig.BinnedBy) {
          if (!AccessHandler.AccessRightWrite(dossierOrig.ActiveNodeId, CurrentUserInfo))
            throw new ValidationException(DossierErrorReason.NoWriteAccess, _("No permission to Update Dossier {0}, staffid: {1}", dossierOrig.Name, CurrentUserInfo.StaffId));
        } else if (dossier.IsPrivate != dossierOrig.IsPrivate || dossier.InLibrary != dossierOrig.InLibrary) {
          if (!dossierOrig.WriteAccessToDossier)
            throw new ValidationException(DossierErrorReason.NoWriteAccess, _("No permission to Update Dossier {0}, staffid: {1}", dossierOrig.Name, CurrentUserInfo.StaffId));
        }
      } else if (!dossierOrig.HasEditAccess() && !devineRights) {
        throw new ValidationException(DossierErrorReason.NoWriteAccess, _("No permission to Update Dossier {0}, staffid: {1}", dossierOrig.Name, CurrentUserInfo.StaffId));
      }

      if (dossier.parentId != dossierOrig.parentId) {
        F2Case currCase = null;
        F2Case originalCase = null;
        var caseHandler = new CaseHandler();
        currCase = caseHandler.ReadWithoutNodeAccessChecks(dossier.parentId, false);
        originalCase = caseHandler.ReadWithoutNodeAccessChecks(dossierOrig.parentId, false);

        if (dossierOrig.ActiveVersion && originalCase != null
          && !(dossierOrig.BinnedBy != null && dossier.BinnedBy == null)) {

          if (BlockOperationBecauseCaseIsClosed(originalCase))
            throw new ValidationException(DossierErrorReason.CaseClosed, _("The dossier '{0}' cannot be removed from the case {1}, because the case is closed.", dossier.Title, originalCase.F2CaseNumber));
        }

        if (dossierOrig.IsOnCase && !NewVersionAlreadyCreate) {
          dossierOrig = CreateNewDossierVersion(dossierOrig.NodeId, true);
          dossier.VersionNumber = dossierOrig.VersionNumber;
        }

        if (currCase != null) {
          if (currCase.Status == CaseBase.CaseStatus.Closed && CaseHandler.CaseStatusSemantics == F2Case.CaseStatusSemantics.Full)
            throw new ValidationException(DossierErrorReason.CaseClosed, _("The dossier '{0}' cannot be added to the case {1}, because the case is closed.", dossier.Title, currCase.F2CaseNumber));

          dossier.F2CaseNumber = currCase.F2CaseNumber;
          dossier.F2DossierNumber = null;
          NodeHandler.MoveNode(dossier.NodeId, dossier.parentId, dossier.Name, CurrentUserInfo);
          AccessHandler.SetNodeAccessLookup(dossier.NodeId, 0, true, null);
        }
      }

      if (dossierOrig.ActiveVersion && dossier.BinnedDate != dossierOrig.BinnedDate) {
        if (new MeetingDossierHandler().IsDossierOnMeeting(dossier.NodeId)) {
          List<string> meetingTitles = new MeetingHandler().GetMeetingTitles(dossier.NodeId);
          string meetingNames = "";
          if (meetingTitles.Count == 1)
            throw new ValidationException(DossierErrorReason.OnMeeting, _("The dossier '{0}' has been placed on the meeting '{1}' and hence cannot be deleted.", dossier.Title, meetingTitles[0]));
          meetingTitles.ForEach(title => { meetingNames += "\n" + title; });
          throw new ValidationException(DossierErrorReason.OnMeeting, _("The dossier '{0}' has been placed on a meeting and hence cannot be deleted.\n\nMeetings:{1}", dossier.Title, meetingNames));
        }

        if (dossierOrig.BinnedBy == null && dossier.BinnedBy != null) {
          string caseNumber;
          if (BlockOperationBecauseCaseIsClosed(dossierOrig.parentId, out caseNumber))
            throw new ValidationException(DossierErrorReason.CaseClosed, _("The dossier '{0}' cannot be moved to the bin, because it belongs to the case {1} which is closed.", dossier.Title, caseNumber));
        }
      }

      if (dossier.Archived == false) {
        dossier.F2DossierNumber = null;
      } else if (dossier.Archived == true && !String.IsNullOrEmpty(dossier.F2CaseNumber) && dossier.F2DossierNumber == null) {
        dossier.F2DossierNumber = new CaseHandler().AllocateDossierNumber(dossier.parentId);
      }

      if (dossierOrig.IsOnCase && (dossier.BinnedDate != dossierOrig.BinnedDate || dossier.parentId != dossierOrig.parentId)) {
        new FolderTreeHandler().DeleteDossierFileFromCase(dossierOrig.parentId, dossier.NodeId, DateTime.MaxValue);
        new F2ManagerDossierHandler().DeleteByDossierNodeId(dossier.NodeId);
      }

      if (dossier.Status != dossierOrig.Status) {
        if (dossier.Status == DossierStatusTypes.Closed) {
          dossier.ClosedByUserId = CurrentUserInformation.CurrentUserId;
          dossier.ClosedDate = new DBHandler().Now;
        } else {
          dossier.ClosedByUserId = null;
          dossier.ClosedDate = null;
        }
      }

      if (dossierOrig.DispatchStatus == DispatchStatus.Recalled && dossier.DispatchStatus == DispatchStatus.ReadyToSend)
        throw new ValidationException(_("A recalled dossier cannot be marked ready to send."));

      if (dossierOrig.DispatchStatus == DispatchStatus.ReadyToSend && dossier.DispatchStatus == DispatchStatus.Recalled)
        throw new ValidationException(_("A dossier marked ready to send cannot be recalled."));
    }

    public override void AfterUpdate(object obj, object original) {
      base.AfterUpdate(obj, original);
      var dossier = (F2Dossier)obj;
      var dossierOrig = (F2Dossier)original;

      if (dossier.AccessType != dossierOrig.AccessType || dossier.parentId != dossierOrig.parentId) //Makes DossierAccess
        EsdhPartyHandler.UpdateDossierAccessTypeRepresentation(dossier, dossier.AccessType, dossier.ResponsibleUnitId,
          doUpdateDossierAccessControlInAfterUpdate ? EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccess : EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe,
          CurrentUserInfo);
      doUpdateDossierAccessControlInAfterUpdate = true;

      if (dossier.parentId != dossierOrig.parentId)
        AccessHandler.SetNodeAccessLookup(dossier.NodeId, 0, true);

      PrivaVia.Utility.DomainEvents.Raise(new DossierUpdatedDomainEvent(CurrentUserInfo, dossier));
    }

    private byte[] GetDossierDocumentContent(long dossierNodeId) {
      var document = DocHandler.GetChildDocumentByF2DocumentType(dossierNodeId, F2DocumentType.Journalized,
        CurrentUserInfo);

      if (document == null)
        return null;

      byte[] content;
      string contentType;
      DocHandler.GetDocumentLogged(out content, out contentType, document.NodeId, -1, true, CurrentUserInfo, false);

      return content;
    }

    private byte[] GetApprovalProcessDocumentContent(long dossierNodeId) {
      byte[] content;
      string contentType;
      DocHandler.GetApprovalProcessDocument(dossierNodeId, out content, out contentType, CurrentUserInfo);

      return content;
    }

    private List<string> GetContentIds(byte[] content) {
      var encoding = EncodingUtility.TryResolveEncoding(content);
      var html = encoding.GetString(content);

      return ImageHelper.GetImageContentIds(html);
    }

    /// <summary>
    /// Attempts to find all hidden files that are not referenced by the dossier's html documents, and deletes them.
    /// </summary>
    public void SyncHiddenFilesToHtmlDocuments(long dossierNodeId) {
      var hiddenFiles = DocHandler.GetHiddenChildrenDocuments(dossierNodeId, true, CurrentUserInfo).ToList();
      if (hiddenFiles.Count == 0)
        return;

      var imageContentIds = new HashSet<string>();
      var dossierContent = GetDossierDocumentContent(dossierNodeId);
      if (dossierContent != null)
        imageContentIds.UnionWith(GetContentIds(dossierContent));
      var approvalProcessContent = GetApprovalProcessDocumentContent(dossierNodeId);
      if (approvalProcessContent != null)
        imageContentIds.UnionWith(GetContentIds(approvalProcessContent));

      foreach (var file in hiddenFiles) {
        if (!imageContentIds.Contains(file.ContentId))
          DocHandler.DeleteDocument(file.NodeId, CurrentUserInfo);
      }
    }
  }
}
