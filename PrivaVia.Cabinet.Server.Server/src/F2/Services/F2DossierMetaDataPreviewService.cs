/*
 * Builds the metadata preview shown for a dossier: title, dates, attachments, mail parties, and
 * optional approval, chat, requisition and endorsement data. GetMetaDataPreviewDTOIfNewer lets a
 * caller skip the rebuild when its last-modified stamp is still current. Party rows read from
 * NodePartyHandler are turned into ListNodeParty values by looking up each row's specific party.
 * The To, CC and BCC lists are capped at a caller-given count, with a flag set when more exist.
 * Every entry point is static and creates its handlers per call.
 */
using System;
using log4net;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Dossiers.Preview;
using PrivaVia.Product.F2.Common.Party;
using PrivaVia.Cabinet.Server.Server.Dossier;
using PrivaVia.Castle;
using PrivaVia.Cabinet.Server.Server.License;
using PrivaVia.Cabinet.Server.Server.ApprovalProcess;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.ApprovalProcess;
using PrivaVia.Cabinet.Server.Server.Chat;
using PrivaVia.Cabinet.Server.Server.NodeInfo;
using PrivaVia.Cabinet.Server.Server.Requisition;
using PrivaVia.Cabinet.Server.Server.Party;
using PrivaVia.Cabinet.Server.Server.Endorsement;
using PrivaVia.Product.F2.Common.Endorsements;

namespace PrivaVia.Cabinet.Server.Server.F2.Services
{
    public class F2DossierMetaDataPreviewService
    {
        private static DossierService DossierService { get { return new DossierService(); } }

        private static readonly ILog logger = LogManager.GetLogger(typeof(F2DossierMetaDataPreviewService));

        /// <summary>
        /// Resolves each row's specific party with one handler lookup per row and keeps the input
        /// order. An empty array gives an empty result.
        /// </summary>
        public static ListNodeParty[] GetListNodeParty(long nodeId, DBListNodeParty[] list)
        {
            List<ListNodeParty> nodeParties = new List<ListNodeParty>();
            NodePartyHandler nodePartyHandler = new NodePartyHandler();
            foreach (var nodeParty in list)
            {
                nodeParties.Add(nodeParty.GetNodeParty(nodePartyHandler.GetSpecificParty(nodeParty.SpecificPartyId)));
            }

            return nodeParties.ToArray();
        }

        /// <summary>
        /// Both this and GetCCListNodeParty pass the current user's staff id to the handler. Which
        /// rows come back therefore depends on who is calling.
        /// </summary>
        public static ListNodeParty[] GetToListNodeParty(long nodeId)
        {
            var userInfo = ObjectContainer.Instance.Resolve<ICurrentUserService>().Context;
            var nodePartyHandler = new NodePartyHandler();
            var list = nodePartyHandler.GetToListNodeParty(nodeId, userInfo.CurrentUserInfo.StaffId);
            return GetListNodeParty(nodeId, list);
        }

        public static ListNodeParty[] GetCCListNodeParty(long nodeId)
        {
            var userInfo = ObjectContainer.Instance.Resolve<ICurrentUserService>().Context;
            var nodePartyHandler = new NodePartyHandler();
            var list = nodePartyHandler.GetCCListNodeParty(nodeId, userInfo.CurrentUserInfo.StaffId);
            return GetListNodeParty(nodeId, list);
        }

        /// <summary>
        /// Returns null when the stamp equals the dossier's current last-modified time, meaning the
        /// caller's copy is still current. Otherwise it builds the full preview.
        /// </summary>
        public static F2DossierMetaDatePreviewDTO GetMetaDataPreviewDTOIfNewer(long dossierId, int reciversCount, DateTime dossierLastModified)
        {
            if (dossierLastModified == new DossierLastModifiedHandler().GetLastModified(dossierId))
                return null;
            return GetMetaDatePreviewDTO(dossierId, reciversCount);
        }
        
        public static F2DossierMetaDatePreviewDTO GetMetaDatePreviewDTO(long dossierId, int reciversCount)
        {
            var licenseInfo = new LicenseService().LicenseInformation;
            var approvalProcessLicensed = licenseInfo.ApprovalProcessLicensed;
            var service = new F2DossierMetaDatePreviewDTO();
            var hander = new F2DossierHandler();
            var handler = new AttachedDossierService();


            var dossier = hander.ProtectedRead(dossierId, true);
           
            service.Title = dossier.Title;
            service.DossierLastModified = dossier.LastModified;

            // The letter date falls back in order: the dossier date, else the mail received date,
            // else the mail send date. It can still end up null.
            DateTime? letterDate = null;
            if (dossier.DossierDate != null)
                letterDate = dossier.DossierDate;
            else
            {
                letterDate = dossier.MailReceivedDate ?? dossier.MailSendDate;
            }

            service.LetterDate = letterDate;
            service.MailSendDate = dossier.MailSendDate;

            var nodeInfos = new F2NodeInfoHandler().GetUserInfosForDossierInternal(dossierId);

            service.HasSendMailNodeInfo = nodeInfos.Any(n => n.NodeInfoType == NodeInfoTypes.SendMail);

            var listAttachments = new List<ListAttachment>();
            service.OriginalMailTitle = dossier.OriginalTitle;

            // Documents are listed directly. An attached dossier is listed through its linked
            // document, which supplies the id, file and PDF details, but keeps the attached
            // dossier's display title.
            foreach (var dossierSubNode in hander.GetSubNodesForF2Dossier(dossierId, false, true))
            {
                if (dossierSubNode.IsDocument)
                {
                    listAttachments.Add(new ListAttachment(dossierSubNode.Document.NodeId, dossierSubNode.Document.DocumentId, dossierSubNode.Document.Title, dossierSubNode.Document.FileExtension, dossierSubNode.Document.F2DocumentType, dossierSubNode.Document.PdfStatus, dossierSubNode.Document.PdfPages, dossierSubNode.Document.CheckedOut, dossierSubNode.Document.CheckedOutText, dossierSubNode.Document.EditorSpecialization));
                }
                else if (dossierSubNode.AttachedDossier != null)
                {
                    var docToLinkedDoc = handler.ReadAttachedDossierDocument(dossierSubNode.AttachedDossier.NodeId);
                    if (docToLinkedDoc == null)
                    {//file attached only to installation no real file version
                        // Without a linked document, only the node id, title and type are set, so
                        // the remaining attachment fields keep their defaults.
                        listAttachments.Add(new ListAttachment() { Id = dossierSubNode.AttachedDossier.NodeId, FileName = dossierSubNode.AttachedDossier.DisplayTitle, DocumentType = F2DocumentType.AttachedDossierDocument });
                    }
                    else
                    {
                        listAttachments.Add(new ListAttachment(docToLinkedDoc.NodeId, docToLinkedDoc.DocumentId, dossierSubNode.AttachedDossier.DisplayTitle, docToLinkedDoc.FileExtension, docToLinkedDoc.F2DocumentType, docToLinkedDoc.PdfStatus, docToLinkedDoc.PdfPages, docToLinkedDoc.CheckedOut, docToLinkedDoc.CheckedOutText, docToLinkedDoc.EditorSpecialization));
                    }
                }
            }

            
            service.Attachments = listAttachments.ToArray();

            //partiers
            var userInfo = ObjectContainer.Instance.Resolve<ICurrentUserService>().Context;
            var nodePartyHandler = new NodePartyHandler();
            // Asks for one more than reciversCount so the result can show whether the cap is
            // exceeded. For example, with reciversCount 3 and four receivers, To gets the first
            // three and MoreToRecivers becomes true.
            var list = nodePartyHandler.GetFromToReplyToCCBCCListNodeParty(dossierId, reciversCount + 1, userInfo.CurrentUserInfo.StaffId);
            // Only the first Sender row is used; From stays unset when there is none.
            var from = list.FirstOrDefault(n => n.PartyType == PartyType.Sender);
            if (from != null)
            {
                service.From = from.GetNodeParty(nodePartyHandler.GetSpecificParty(from.SpecificPartyId));
            }
            service.ReplyTo = GetPartiesWithPartyType (list, PartyType.ReplyTo).ToArray();

            var to = GetPartiesWithPartyType (list, PartyType.Receiver);
            service.MoreToRecivers = false;
            if (to.Count > reciversCount)
            {
                service.MoreToRecivers = true;
                service.To = to.Take(reciversCount).ToArray();
            }
            else
                service.To = to.ToArray();

            var cc = GetPartiesWithPartyType(list, PartyType.CopyTo);
            service.MoreCCRecivers = false;
            if (cc.Count > reciversCount)
            {
                service.MoreCCRecivers = true;
                service.CC = cc.Take(reciversCount).ToArray();
            }
            else
                service.CC = cc.ToArray();

            var bcc = GetPartiesWithPartyType(list, PartyType.BCCReceiver);
            service.MoreBCCRecivers = false;
            if (bcc.Count > reciversCount)
            {
                service.MoreBCCRecivers = true;
                service.BCC = bcc.Take(reciversCount).ToArray();
            }
            else
                service.BCC = bcc.ToArray();
                        
            // Approval data is only loaded when the license allows it, the dossier has a process,
            // and the dossier is not binned.
            if (approvalProcessLicensed && dossier.HasApprovalProcess && !dossier.IsBinned)
                service.ApprovalProcess = new ApprovalProcessService().GetApprovalProcess(new GetApprovalProcessArgs() { DossierNodeId = dossierId });

            // Chats are only fetched when the dossier records a most important chat or note
            // message, which avoids the call for dossiers without either.
            if (dossier.MostImportantChatMessageChatId != null || dossier.MostImportantNoteMessageChatId != null)
                service.Chats = new ChatService().GetChatsForDossierForMe(dossier.NodeId, ChatHandler.DossierNoteMode.includeAllDossierNotes, true);
            
            if (dossier.RequisitionId != null)
                service.Requisitions = new RequisitionService().GetRequisitionAndDistributedDTOsForDossier(dossier.NodeId, false);

            if (dossier.EndorsementCount > 0)
            {
                service.Endorsements = new EndorsementService().GetEndorsementsDTOForNode(new GetEndorsementsForNodeArgs(dossier.NodeId), false);
            }
            else
                service.Endorsements = new EndorsementsDTO(new List<EndorsementDTO>());
            
            return service;
        }
        /// <summary>
        /// Filters by party type in list order and resolves each match's specific party. The result
        /// may be empty, which the cap checks above treat as zero.
        /// </summary>
        private static List<ListNodeParty> GetPartiesWithPartyType(List<DBListNodeParty> allParties, PartyType partyType)
        {
            List<ListNodeParty> nodeParties = new List<ListNodeParty>();
            var nodePartyHandler = new NodePartyHandler();
            foreach (var nodeParty in allParties)
            {
                if (nodeParty.PartyType == partyType)
                {
                    nodeParties.Add(nodeParty.GetNodeParty(nodePartyHandler.GetSpecificParty(nodeParty.SpecificPartyId)));
                }
            }
            return nodeParties;
        }
        
    }
}
