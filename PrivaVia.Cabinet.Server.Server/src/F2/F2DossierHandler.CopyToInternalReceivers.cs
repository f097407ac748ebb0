/*
 * Copies a sent dossier to internal receivers by creating a new incoming dossier from the subject,
 * parties and mail body, then reading it back to assign message ids, apply reply matching and save
 * it. When a requisition DTO is given and the case handler is one of the receivers, the copy is
 * linked to a requisition according to the source dossier's external message type, and a sent
 * event is raised. Each attachment chosen by the format options is then copied into the new
 * dossier as the original, as a PDF, or both. The caller gets back the id of a newly created
 * requisition copy, if one was made.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.Dossier.DomainEvents;
using PrivaVia.Cabinet.Server.Server.Requisition;
using PrivaVia.PdfGenerator.Common.Domain;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Requisitions;
using PrivaVia.Utility;

using DossierOperations = PrivaVia.Product.F2.Common.DossierOperations;
using ExternalMessage = PrivaVia.Product.F2.Common.ExternalMessage;
namespace PrivaVia.Cabinet.Server.Server.F2;

public partial class F2DossierHandler : EsdhDossierBaseHandler
{
    public enum DocumentProvenance {
        SourceDocuments,
        TargetDocuments
    }

    public enum RequisitionType
    {
        None,
        ExternalRequisition,
        DistributedRequisitionAnswer
    }

    /// <summary>
    /// Returns a value only on the external requisition path when the copy succeeds; every other
    /// path, including distributed requisition answers, returns null.
    /// </summary>
    private long? CopyDossierToInternalReceivers(
        F2Dossier dossier,
        EsdhParty caseHandler,
        EsdhParty senderParty,
        List<EsdhParty> receivers,
        List<EsdhParty> ccList,
        List<EsdhParty> bccList,
        string subject,
        string mailBodyString,
        IEnumerable<DocumentFormatOptions> formatOptions,
        IDictionary<long, Document> attachments,
        RequisitionDTO req,
        EsdhUserInfo esdhUserInfo,
        EsdhUserInfo senderUserInfo)
    {
        long? newReqId = null;
        var handler = new F2DossierHandler();
        var importFactory = new F2DossierImportFactory();

        // Receivers, cc and bcc parties pass through ToCleanParty before conversion, while the
        // sender is converted as given; an organization case handler makes the creator type Unit,
        // otherwise Personal.
        long dossierNodeId = importFactory.CreateIncomingDossierAndAddToInboxes(
            subject,  // dossierName
            PrivaVia.Cabinet.Server.Server.Party.PartyReference.FromEsdhParty(caseHandler.ToCleanParty()), // proleCaseHandler
            null,
            DateTime.Now, // onbehalfDate
            null,
            null, // deadline
            DateTime.Now, // docDate
            null,
            F2Dossier.GetDossierDefaultAccessType(false),
            mailBodyString, // Used to set the sender view document
            false,
            PrivaVia.Cabinet.Server.Server.Party.PartyReference.FromEsdhParty(senderParty), // senderParty
            receivers.Select(r => PrivaVia.Cabinet.Server.Server.Party.PartyReference.FromEsdhParty(r.ToCleanParty())).ToList(),
            ccList.Select(r => PrivaVia.Cabinet.Server.Server.Party.PartyReference.FromEsdhParty(r.ToCleanParty())).ToList(),
            bccList.Select(r => PrivaVia.Cabinet.Server.Server.Party.PartyReference.FromEsdhParty(r.ToCleanParty())).ToList(),
            null,
            null,
            caseHandler.IsOrganization
                ? F2DossierImportFactory.MailCreatorType.Unit
                : F2DossierImportFactory.MailCreatorType.Personal,
            null,
            F2DossierImportFactory.ResponsibleCondition.ResponsibleNotRequired,
            F2DossierImportFactory.LogstatementCondition.LogstatementNotRequired,
            DossierOperations.DeliveryTypes.Physical,
            true,
            null,
            false,
            false);

        // Loads the newly created node so the steps below work on a full dossier object.
        F2Dossier dossierCopy = handler.Read(dossierNodeId, true);
        // Message ids for the copy are created from both the source dossier and the copy.
        F2DossierInternetMessageIdsService.CreateMessageIdsForInternalSend(dossier, dossierCopy);

        handler.ApplyActionFromReplyToMatching(dossierCopy, dossierCopy.Title, dossierCopy.SenderEmail, caseHandler.IsOrganization, caseHandler);

        // Saves the message ids and reply matching before any requisition linking, which saves the
        // copy again through Update.
        handler.UpdateInternal(dossierCopy);

        // Requisition linking only happens when the case handler is itself one of the receivers.
        if (req != null &&
            receivers.Select(r => r.Id).Contains(caseHandler.Id))
        {
            var reqHandler = new RequisitionService();
            // Message types other than these two cases change nothing here, but the sent event
            // below is still raised.
            switch (dossier.ExternalMessageType)
            {
                // External requisition, copy the external requisition to the new dossier
                case ExternalMessage.ExternalMessageTypes.Requisition:
                    // If no requisition copy is returned, the dossier stays unmarked and newReqId
                    // stays null.
                    var newReq = reqHandler.CreateCopyFromDTO(dossierNodeId, req);
                    if (newReq != null)
                    {
                        newReqId = newReq.Id;
                        dossierCopy.ExternalMessageType = ExternalMessage.ExternalMessageTypes.Requisition;
                        dossierCopy.ExternalRequisitionId = newReq.Id;
                        handler.Update(dossierCopy);
                    }
                    break;
                // Answer to internal requisition, find and update the answer dossier
                case ExternalMessage.ExternalMessageTypes.DistributedRequisitionAnswer:
                    // Without a sync requisition id this case does nothing to the copy.
                    if (req.SyncRequisitionId.HasValue)
                    {
                        // Records the new node as the answer dossier before looking up the dossier
                        // that owns the requisition.
                        reqHandler.SetAnswerDossierNodeId(req.SyncRequisitionId.Value, dossierNodeId);
                        var answerDossierNodeId = reqHandler.GetNodeIdForRequisition(req.SyncRequisitionId.Value);
                        F2Dossier fromDossier = null;
                        if (answerDossierNodeId.HasValue)
                        {
                            fromDossier = handler.Read(answerDossierNodeId.Value, true);
                            // Case number and parent are taken over only when the found dossier
                            // has a non-empty case number; the message type and requisition id are
                            // set whenever the node id was found.
                            if (fromDossier != null && !string.IsNullOrEmpty(fromDossier.F2CaseNumber))
                            {
                                dossierCopy.F2CaseNumber = fromDossier.F2CaseNumber;
                                dossierCopy.parentId = fromDossier.parentId;
                            }
                            dossierCopy.ExternalMessageType = ExternalMessage.ExternalMessageTypes.DistributedRequisitionAnswer;
                            dossierCopy.ExternalRequisitionId = req.SyncRequisitionId.Value;
                        }
                        // Set even when no node id was found, in which case it becomes null.
                        dossierCopy.ReplyToDossier = answerDossierNodeId;
                        handler.Update(dossierCopy);
                    }
                    break;
            }

            // Raised once per call, after linking, whenever the requisition condition above holds.
            PrivaVia.Utility.DomainEvents.Raise(new DossierSentDomainEvent(esdhUserInfo, dossierCopy.NodeId));
        }

        // Options whose document id is not among the attachments are skipped.
        foreach (var postFormat in formatOptions)
        {
            if (attachments.ContainsKey(postFormat.Documents_DocumentId))
            {
                var dossierDoc = new Document(attachments[postFormat.Documents_DocumentId]);
                byte[] content = null;
                string fileExtension = null;

                // Examples: a .docx with Pdf format skips this block and is only converted below;
                // a .pdf with Pdf format is copied here only, because the PDF block needs a
                // non-PDF extension; a linked mail .docx with Pdf format goes through both blocks.
                if (dossierDoc.IsLinkedMailDocument ||
                    postFormat.DocumentAttachmentFormat == DossierOperations.DocumentAttachmentFormat.Original ||
                    postFormat.DocumentAttachmentFormat == DossierOperations.DocumentAttachmentFormat.OriginalCleaned ||
                    dossierDoc.FileExtension == ".pdf")
                {
                    // Create the regular document copy
                    DocHandler.GetDocumentLogged(out content, out fileExtension, dossierDoc.NodeId, -1, true, senderUserInfo, false);
                    // Content is read under the sender's user info, and the copy is created under
                    // the receiving user's info at the bottom of the new dossier, keeping the
                    // source Md5.
                    DocHandler.CreateDocument(dossierDoc, content, dossierDoc.Md5, dossierNodeId, esdhUserInfo, false, 0, true, false,
                        NodeHandler.DocumentInsertPosition.Bottom, false, false, true, false);
                }

                // Create the print PDF copy
                if ((postFormat.DocumentAttachmentFormat == DossierOperations.DocumentAttachmentFormat.Pdf ||
                     postFormat.DocumentAttachmentFormat == DossierOperations.DocumentAttachmentFormat.PdfCleaned) &&
                    dossierDoc.FileExtension != ".pdf")
                {
                    // Asks for an automatic PDF rendition of the document; null content means no
                    // rendition was produced.
                    DocHandler.GetTransformedDoc(out content, out fileExtension, dossierDoc.DocumentId,
                        Transform.AutoPdf, senderUserInfo, false);
                    if (content != null)
                    {
                        // Extension and hash are changed to match the converted content before it
                        // is stored.
                        dossierDoc.FileExtension = ".pdf";
                        dossierDoc.Md5 = Document.ContentMd5(content);
                        DocHandler.CreateDocument(dossierDoc, content, dossierDoc.Md5, dossierNodeId, esdhUserInfo, false, 0, true, false,
                            NodeHandler.DocumentInsertPosition.Bottom, false, false, true, false);
                    }
                    else
                    {
                        // Fallback if the transform is not available
                        DocHandler.GetDocumentLogged(out content, out fileExtension, dossierDoc.NodeId, -1, true, senderUserInfo, false);
                        // Stores the original content with its unchanged extension and Md5 in
                        // place of the PDF.
                        DocHandler.CreateDocument(dossierDoc, content, dossierDoc.Md5, dossierNodeId, esdhUserInfo, false, 0, true, false,
                            NodeHandler.DocumentInsertPosition.Bottom, false, false, true, false);
                    }
                }
            }
        }

        // Null unless an external requisition copy was created above.
        return newReqId;
    }
}
