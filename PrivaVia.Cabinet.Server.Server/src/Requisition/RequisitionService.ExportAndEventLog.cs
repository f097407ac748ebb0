/*
 * Builds a requisition's export files and records the events in a requisition's life.
 * CreateAndAttachXmlOfRequisitionToDossier checks read access, collects the dossier, its sub-nodes
 * and any dossier it was forwarded from, and serializes them with the sender and recipient emails
 * into one RequisitionAndFriendsDTO XML document. It then stores that XML as a document of the
 * target dossier; AttachRequisitionPdfToDossier stores a PDF it is given in the same way.
 * FindExternalRequisitionDataFile and MatchReceivedRequisitionTypesWithKnown work in reverse: they
 * find such an XML among a dossier's attachments and map its type titles back to known enum items.
 * Each Log*Event method builds one event-log object, fills the shared fields through a
 * PopulateRequisitionEventLog overload and passes it to a new handler typed to that event class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using PrivaVia.Cabinet.Server.Server.Documents;
using PrivaVia.Cabinet.Server.Server.Dossier.DossierSend;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.Requisition.EventLog;
using PrivaVia.EncodingTools;
using PrivaVia.ErrorHandling;
using PrivaVia.Functional;
using PrivaVia.Log;
using PrivaVia.Product.F2.Common;
using static PrivaVia.Product.F2.Common.NodeAccess;
using PrivaVia.Product.F2.Common.Requisitions;
using PrivaVia.Product.F2.Common.RequisitionsNew.DomainLogic;
using PrivaVia.Product.F2.Common.SharedServices;
using PrivaVia.Utility;
using RequisitionStatuses = PrivaVia.Product.F2.Common.RequisitionsNew.DomainLogic.RequisitionStatuses;

namespace PrivaVia.Cabinet.Server.Server.Requisition
{
    public partial class RequisitionService : IRequisitionService, ISendDossierService
    {
        /// <summary>
        /// Stores already rendered PDF bytes as a new document under dossierNodeId, with the
        /// current user recorded as author and the local time as author date.
        /// </summary>
        void AttachRequisitionPdfToDossier(byte[] pdfContent, long requisitionId, long dossierNodeId)
        {
            // When the authority name is null the title gets no suffix. For example, requisition
            // 17 with authority "North" gives the _("Requisition") text followed by " #17
            // (North)"; with no authority it ends at " #17".
            var authorityNameForTitle = CurrentUserAuthorityName;
            var document = new Document()
            {
                Name = _("Requisition") + $" #{requisitionId}" + (authorityNameForTitle != null ? " (" + authorityNameForTitle + ")" : ""),
                FileExtension = ".pdf",
                AuthorDate = DateTime.Now,
                AuthorTxt = CurrentUserInfo.Username,
            };
            // The MD5 is computed from the same bytes that are stored, so the checksum passed to
            // CreateDocument matches the content.
            var md5 = Document.ContentMd5(pdfContent);
            // Stored as a plain document of the dossier.
            DocHandler.CreateDocument(
                document: document, content: pdfContent, md5:md5, parentNodeId: dossierNodeId, userInfo: CurrentUserInfo);
        }

        /// <summary>
        /// Unlike the PDF path, this method builds its content itself. It maps the requisition to a
        /// DTO that carries its resolved parties and answer dossier, serializes it, and attaches
        /// the bytes through AttachRequisitionXmlToDossier.
        /// </summary>
        void CreateAndAttachXmlOfRequisitionToDossier(Requisition requisition, long dossierNodeId)
        {
            var dto = requisition.ToDTO(GetReceiver(requisition), GetReturnTo(requisition), GetExecutor(requisition), GetContributors(requisition), GetAnswerDossier(requisition), null);
            var f2dossier = dto.NodeId.ToDossier();
            // A missing dossier and a dossier without read access both end the export with a
            // ValidationException before any XML is built or stored.
            if (f2dossier == null || !AccessHandler.AccessRightRead(f2dossier.NodeId, CurrentUserInfo))
            {
                throw new ValidationException(_("The requisition cannot be exported because there is no read access to the dossier"));
            }

            var subnodes = F2DossierHandler.GetSubNodesForF2Dossier(f2dossier.NodeId, false, false);

            // Only a forwarded dossier has ForwardOfDossier set. For other dossiers orgf2dossier
            // stays null, and CreateRequisitionXml then takes the original-dossier data from plain
            // DTO fields.
            var orgf2dossier = f2dossier.ForwardOfDossier == null ? null : f2dossier.ForwardOfDossier.Value.ToDossier();

            var doc = CreateRequisitionXml(dto, f2dossier, subnodes, orgf2dossier);

            // XmlDocument.Save writes the "utf-8" declaration added in CreateRequisitionXml, and
            // the byte array is taken from the stream before the stream is disposed.
            using (var stream = new System.IO.MemoryStream())
            {
                doc.Save(stream);
                var bytes = stream.ToArray();

                AttachRequisitionXmlToDossier(bytes, requisition.Id, dossierNodeId);
            }
        }

        /// <summary>
        /// Assembles the export object graph (requisition, dossier, optional original dossier,
        /// attachment names) and serializes it into a new XmlDocument.
        /// FindExternalRequisitionDataFile looks for XML whose root element has this graph's type
        /// name.
        /// </summary>
        private XmlDocument CreateRequisitionXml(RequisitionDTO dto, F2Dossier dossier, List<DossierSubNode> subnodes, F2Dossier orgf2Dossier)
        {
            var dtoWithFriends = new RequisitionAndFriendsDTO();

            // processing the recipient's email for the export
            EsdhParty recipient = null;
            // The recipient is looked up only when a return-to document id exists. Otherwise the
            // recipient stays null and the null-conditional below passes a null email into the
            // export.
            if (dto.ReturnToDocId.HasValue)
                 recipient = EsdhPartyHandler.GetPartyFromPartyRegistry(dto.ReturnToDocId.Value, dto.ReturnToMembershipId, CurrentUserInfo);
            dtoWithFriends.Requisition = new RequisitionExportXml(dto, recipient?.EMail); // put the recipient's email here to export it

            // add empty enum item titles for choices that are left blank
            if (dtoWithFriends.Requisition != null && dtoWithFriends.Requisition.RequisitionTypes != null)
            {
                // Requisition types are exported by title, so a receiving side can match them by
                // title again in MatchReceivedRequisitionTypesWithKnown. An id with no matching
                // enum item adds no entry to RequisitionChoices.
                var knownRequisitionTypes = DynamicEnums.Impl.F2EndorsementMinisterItemTypes;
                foreach (var requisitionType in dtoWithFriends.Requisition.RequisitionTypes)
                {
                    var enumTypeItem = knownRequisitionTypes[requisitionType.EnumTypeItem_Id];
                    if(enumTypeItem != null)
                        dtoWithFriends.Requisition.RequisitionChoices.Add(enumTypeItem.Title);
                }
            }

            // processing the sender's email for the export
            var sender = EsdhPartyHandler.GetSender(dossier.NodeId, CurrentUserInfo);
            // The sender is resolved from the dossier node; if no sender is found, the dossier
            // export gets a null email.
            dtoWithFriends.Dossier = new DossierExportXml(dossier, sender?.EMail); // put the sender's email here to export it

            // The OriginalDossier section is filled only for external requisitions; for internal
            // ones it stays unset in the serialized graph.
            if (dto.IsExternalRequisition)
            {
                if (orgf2Dossier == null) // no internal afslutning dossier
                {
                    // With no forwarded-from dossier to read, the sender name, email and letter
                    // date are copied straight from the DTO fields.
                    dtoWithFriends.OriginalDossier = new DossierExportXml(dto.OriginalDossiersSenderName, dto.OriginalDossiersSenderEmail, dto.OriginalDossiersLetterDate);
                }
                else // there is an internal afslutning dossier
                {
                    var orgSender = EsdhPartyHandler.GetSender(orgf2Dossier.NodeId, CurrentUserInfo);
                    // The original sender email is resolved from the forwarded-from dossier's own
                    // node, not from the current dossier.
                    dtoWithFriends.OriginalDossier = new DossierExportXml(orgf2Dossier, orgSender?.EMail);
                }
            }
            
            if (subnodes != null)
            {
                // Null entries, non-document sub-nodes and documents without a Document object are
                // dropped. Each kept entry becomes title plus extension, for example "Letter" and
                // ".pdf" give "Letter.pdf".
                dtoWithFriends.AttachedDocuments = subnodes.Where(s => s != null && s.IsDocument && s.Document != null).Select(s => $"{s.Document.Title}{s.Document.FileExtension}").ToList();
            }

            var doc = new XmlDocument();

            var declaration = doc.CreateXmlDeclaration("1.0", "utf-8", null);
            doc.AppendChild(declaration);

            // The navigator's writer appends the serialized graph after the declaration. Disposing
            // it at the end of the using block closes the writer, so the nodes are in the document
            // before it is returned.
            var nav = doc.CreateNavigator();
            using (var writer = nav.AppendChild())
                XmlSerializerSingleton<RequisitionAndFriendsDTO>.Serialize(writer, dtoWithFriends);

            return doc;
        }

        /// <summary>
        /// Mirrors AttachRequisitionPdfToDossier for the XML bytes. The name comes from
        /// RequisitionXmlFileName, which takes the suffix from the authority party's DisplayTitle
        /// rather than from CurrentUserAuthorityName.
        /// </summary>
        private void AttachRequisitionXmlToDossier(byte[] xmlContent, long requisitionId, long dossierNodeId)
        {
            var document = new Document()
            {
                Name = RequisitionXmlFileName(requisitionId),
                FileExtension = ".xml",
                AuthorDate = DateTime.Now,
                AuthorTxt = CurrentUserInfo.Username,
            };

            var md5 = Document.ContentMd5(xmlContent);

            DocHandler.CreateDocument(
                document: document, content: xmlContent, md5:md5, parentNodeId: dossierNodeId, userInfo: CurrentUserInfo);
        }
        private string RequisitionXmlFileName(long requisitionId)
        {
            // With no AuthorityId on the current user, no party is looked up and the name has no
            // suffix.
            EsdhParty authorityParty = null;
            if (CurrentUserInfo.AuthorityId.HasValue)
                authorityParty = EsdhPartyHandler.GetOrganizationAsEsdhParty(CurrentUserInfo.AuthorityId.Value, CurrentUserInfo);

            // For example, requisition 42 and an authority party titled "South" give the
            // _("RequisitionXmlFilenamePrefix") text followed by " #42 (South)".
            return _("RequisitionXmlFilenamePrefix") + $" #{requisitionId}" + (authorityParty != null ? " (" + authorityParty.DisplayTitle + ")" : "");
        }

        /// <summary>
        /// Returns the first XML attachment of the dossier that parses and whose root element is
        /// RequisitionAndFriendsDTO, or null if none qualifies.
        /// </summary>
        private XDocument FindExternalRequisitionDataFile(long dossierNodeId)
        {
            var requisitionXmlDocuments = DocumentService.GetXmlAttachments(dossierNodeId);

            // Both a null result and an empty list mean there is nothing to search.
            if (requisitionXmlDocuments == null || requisitionXmlDocuments.Count == 0) 
                return null;

            foreach (var doc in requisitionXmlDocuments)
            {
                var xmlText = PrivaVia.EncodingTools.EncodingUtility.GetString(doc.Content, false);
                XDocument xml = null;
                try
                {
                    // A document that fails to parse is only logged at debug level. xml stays
                    // null, the root check below fails and the loop goes on to the next
                    // attachment, so one malformed file does not stop the search.
                    xml = XDocument.Parse(xmlText);
                }
                catch (XmlException ex)
                {
                    Logger.Debug($"Xml document not parsed: '{doc.DossierTitle}.xml': {ex.Message}");
                }

                // XDocument.Element returns the root only when its name matches exactly, without a
                // namespace. Well-formed XML with a different root is skipped like unparsable
                // content.
                var rootNode = xml?.Element("RequisitionAndFriendsDTO");

                if (rootNode == null)
                    continue;

                return xml;
            }
            return null;
        }

        /// <summary>
        /// Maps each child element's text to a known type when a title matches exactly
        /// (case-sensitive string equality), taking the first match. The result is built lazily by
        /// yield, so the lookups run only as the caller enumerates it.
        /// </summary>
        private IEnumerable<(bool isKnownRequisitionType, int? id, string title)> MatchReceivedRequisitionTypesWithKnown(XElement requisitionTypesNode)
        {
            var knownRequisitionTypes = DynamicEnums.Impl.F2EndorsementMinisterItemTypes;
            
            foreach (var child in requisitionTypesNode.Elements())
            {
                // This linear search over all known items runs once per child, so n children
                // against m known types take n times m comparisons.
                var matchingEnumTypeItem = knownRequisitionTypes.Values.FirstOrDefault(enumTypeItem => enumTypeItem.Title == child.Value);
                if (matchingEnumTypeItem == null)
                {
                    // this is not a known requisition type - we save its title only
                    yield return (false, null, child.Value);
                }
                else
                {
                    // this is a known requisition type - we save it as an id reference and its title only as a cached value
                    yield return (true, matchingEnumTypeItem.Id, child.Value);
                }
            }
        }

        /// <summary>
        /// Every event method that takes userDocId follows the same rule: with userDocId set, the
        /// event is written for that explicit user and time, and eventTime must then also be set or
        /// .Value throws InvalidOperationException. Without userDocId, the current user's context
        /// fills the fields.
        /// </summary>
        void LogCreatedEvent(long requisitionId, int? userDocId = null, int? userMembershipId = null, string userDisplayTitle = null, DateTime? eventTime = null)
        {
            var eventLog = new RequisitionCreatedEventLog();
            if (userDocId.HasValue)
                PopulateRequisitionEventLog(eventLog, requisitionId, userDocId.Value, userMembershipId, userDisplayTitle, eventTime.Value);
            else
                PopulateRequisitionEventLog(eventLog, requisitionId);
            new RequisitionEventLogInstanceHandler<RequisitionCreatedEventLog>().CreateEventLog(eventLog);
        }
        void LogSentEvent(long? nodePartyId, long requisitionId, string receiverDisplayTitle, int? userDocId = null, int? userMembershipId = null, string userDisplayTitle = null, DateTime? eventTime = null, int? newResponsibleDocId = null)
        {
            // NodePartyId is nullable here, so it is set directly rather than through
            // PopulateRequisitionNodePartyEventLog, which only takes a non-null long.
            var eventLog = new RequisitionSentEventLog()
            {
                NewResponsibleDocId = newResponsibleDocId,
                NodePartyId = nodePartyId,
                PartyDisplayTitle = receiverDisplayTitle,
            };
            if (userDocId.HasValue)
                PopulateRequisitionEventLog(eventLog, requisitionId, userDocId.Value, userMembershipId, userDisplayTitle, eventTime.Value);
            else
                PopulateRequisitionEventLog(eventLog, requisitionId);
            new RequisitionEventLogInstanceHandler<RequisitionSentEventLog>().CreateEventLog(eventLog);
        }
        /// <summary>
        /// Always attributed to the current user; there is no overload for an explicit actor or
        /// time.
        /// </summary>
        void LogForwardedEvent(long? nodePartyId, long requisitionId, string receiverDisplayTitle, string comment)
        {
            var eventLog = new RequisitionForwardedEventLog()
            {
                NodePartyId = nodePartyId,
                PartyDisplayTitle = receiverDisplayTitle,
                Comment = comment,
            };
            PopulateRequisitionEventLog(eventLog, requisitionId);
            new RequisitionEventLogInstanceHandler<RequisitionForwardedEventLog>().CreateEventLog(eventLog);
        }
        void LogEditedAfterSendEvent(long requisitionId, int? userDocId = null, int? userMembershipId = null, string userDisplayTitle = null, DateTime? eventTime = null)
        {
            var eventLog = new RequisitionEditedAfterSendEventLog();
            if (userDocId.HasValue)
                PopulateRequisitionEventLog(eventLog, requisitionId, userDocId.Value, userMembershipId, userDisplayTitle, eventTime.Value);
            else
                PopulateRequisitionEventLog(eventLog, requisitionId);
            new RequisitionEventLogInstanceHandler<RequisitionEditedAfterSendEventLog>().CreateEventLog(eventLog);
        }
        void LogRejectedEvent(string comment, long requisitionId)
        {
            var eventLog = new RequisitionRejectedEventLog()
            {
                Comment = comment,
            };
            PopulateRequisitionEventLog(eventLog, requisitionId);
            new RequisitionEventLogInstanceHandler<RequisitionRejectedEventLog>().CreateEventLog(eventLog);
        }
        void LogRetractedEvent(string comment, long requisitionId, int? userDocId = null, int? userMembershipId = null, string userDisplayTitle = null, DateTime? eventTime = null)
        {
            var eventLog = new RequisitionRetractedEventLog()
            {
                Comment = comment,
            };
            if (userDocId.HasValue)
                PopulateRequisitionEventLog(eventLog, requisitionId, userDocId.Value, userMembershipId, userDisplayTitle, eventTime.Value);
            else
                PopulateRequisitionEventLog(eventLog, requisitionId);
            new RequisitionEventLogInstanceHandler<RequisitionRetractedEventLog>().CreateEventLog(eventLog);
        }
        /// <summary>
        /// Picks the event class by whether IsNull holds for the comment. The without-comment
        /// variant is called with only the id, so it too is attributed to the current user.
        /// </summary>
        void LogAcceptedEvent(string comment, long requisitionId)
        {
            if (comment.IsNull())
                LogAcceptedWithoutCommentEvent(requisitionId);
            else
                LogAcceptedWithCommentEvent(comment, requisitionId);
        }
        void LogAcceptedWithCommentEvent(string comment, long requisitionId)
        {
            var eventLog = new RequisitionAcceptedEventLog()
            {
                Comment = comment,
            };
            PopulateRequisitionEventLog(eventLog, requisitionId);
            new RequisitionEventLogInstanceHandler<RequisitionAcceptedEventLog>().CreateEventLog(eventLog);
        }
        void LogAcceptedWithoutCommentEvent(long requisitionId, int? userDocId = null, int? userMembershipId = null, string userDisplayTitle = null, DateTime? eventTime = null)
        {
            var eventLog = new RequisitionAcceptedWithoutCommentEventLog();
            if (userDocId.HasValue)
                PopulateRequisitionEventLog(eventLog, requisitionId, userDocId.Value, userMembershipId, userDisplayTitle, eventTime.Value);
            else
                PopulateRequisitionEventLog(eventLog, requisitionId);
            new RequisitionEventLogInstanceHandler<RequisitionAcceptedWithoutCommentEventLog>().CreateEventLog(eventLog);
        }

        void LogReceiverAssessedEvent(long requisitionId, int? userDocId = null, int? userMembershipId = null, string userDisplayTitle = null, DateTime? eventTime = null)
        {
            var receiverAssessedEventLog = new RequisitionReceiverAssessedEventLog();
            // Routed through a helper typed to this event class that applies the same userDocId
            // branch as the other methods.
            PopulateRequisitionEventLog(requisitionId, userDocId, userMembershipId, userDisplayTitle, eventTime, receiverAssessedEventLog);
            new RequisitionEventLogInstanceHandler<RequisitionReceiverAssessedEventLog>().CreateEventLog(receiverAssessedEventLog);
        }

        /// <summary>
        /// The same branch as the inline versions: explicit user and time when userDocId has a
        /// value, otherwise the current user. eventTime must be non-null whenever userDocId is set.
        /// </summary>
        void PopulateRequisitionEventLog(long requisitionId, int? userDocId, int? userMembershipId, string userDisplayTitle, DateTime? eventTime, RequisitionReceiverAssessedEventLog receiverAssessedEventLog)
        {
            if (userDocId.HasValue)
                PopulateRequisitionEventLog(receiverAssessedEventLog, requisitionId, userDocId.Value, userMembershipId, userDisplayTitle, eventTime.Value);
            else
                PopulateRequisitionEventLog(receiverAssessedEventLog, requisitionId);
        }

        void LogSaveExecutionCommentEvent(string comment, long requisitionId)
        {
            var eventLog = new RequisitionSaveExecutionCommentEventLog()
            {
                Comment = comment,
            };
            PopulateRequisitionEventLog(eventLog, requisitionId);
            new RequisitionEventLogInstanceHandler<RequisitionSaveExecutionCommentEventLog>().CreateEventLog(eventLog);
        }
        void LogExecutedEvent(string comment, long requisitionId, int? userDocId = null, int? userMembershipId = null, string userDisplayTitle = null, DateTime? eventTime = null)
        {
            var eventLog = new RequisitionExecutedEventLog()
            {
                Comment = comment,
            };
            if (userDocId.HasValue)
                PopulateRequisitionEventLog(eventLog, requisitionId, userDocId.Value, userMembershipId, userDisplayTitle, eventTime.Value);
            else
                PopulateRequisitionEventLog(eventLog, requisitionId);
            new RequisitionEventLogInstanceHandler<RequisitionExecutedEventLog>().CreateEventLog(eventLog);
        }
        void LogCreatedReplyDossierEvent(long dossierNodeId, long requisitionId, int? userDocId = null, int? userMembershipId = null, string userDisplayTitle = null, DateTime? eventTime = null)
        {
            var eventLog = new RequisitionCreatedReplyDossierEventLog()
            {
                DossierNodeId = dossierNodeId,
            };
            if (userDocId.HasValue)
                PopulateRequisitionEventLog(eventLog, requisitionId, userDocId.Value, userMembershipId, userDisplayTitle, eventTime.Value);
            else
                PopulateRequisitionEventLog(eventLog, requisitionId);
            new RequisitionEventLogInstanceHandler<RequisitionCreatedReplyDossierEventLog>().CreateEventLog(eventLog);
        }
        void LogReplyDossierChangedEvent(long replyDossierNodeId, long requisitionId)
        {
            var eventLog = new RequisitionChangedReplyDossierEventLog()
            {
                DossierNodeId = replyDossierNodeId,
            };
            PopulateRequisitionEventLog(eventLog, requisitionId);
            new RequisitionEventLogInstanceHandler<RequisitionChangedReplyDossierEventLog>().CreateEventLog(eventLog);
        }
        void LogReplyDossierRemovedEvent(long replyDossierNodeId, long requisitionId)
        {
            var eventLog = new RequisitionRemovedReplyDossierEventLog()
            {
                DossierNodeId = replyDossierNodeId,
            };
            PopulateRequisitionEventLog(eventLog, requisitionId);
            new RequisitionEventLogInstanceHandler<RequisitionRemovedReplyDossierEventLog>().CreateEventLog(eventLog);
        }
        /// <summary>
        /// Unlike most events, this one always records the given sender and mail send date and
        /// never falls back to the current user.
        /// </summary>
        void LogReplyDossierSentEvent(long dossierNodeId, long requisitionId, int senderDocId, int? senderMembershipId, string senderDisplayTitle, DateTime mailSendDate)
        { 
            var eventLog = new RequisitionReplyDossierSentEventLog()
            {
                DossierNodeId = dossierNodeId,
            };
            PopulateRequisitionEventLog(eventLog, requisitionId, senderDocId, senderMembershipId, senderDisplayTitle, mailSendDate);
            new RequisitionEventLogInstanceHandler<RequisitionReplyDossierSentEventLog>().CreateEventLog(eventLog);
        }
        private void LogReplyDossierApprovedEvent(long dossierNodeId, Requisition requisition, int approverUserId, int? approverMembershipId, string approverUserName, DateTime approvedTime)
        {
            var eventLog = new RequisitionReplyDossierApprovedEventLog()
            {
                DossierNodeId = dossierNodeId
            };
            // The display title written is requisition.ApprovalLastApproverUserName, while the id,
            // membership and time come from the parameters.
            PopulateRequisitionEventLog(eventLog, requisition.Id, approverUserId, approverMembershipId, requisition.ApprovalLastApproverUserName, approvedTime);
            new RequisitionEventLogInstanceHandler<RequisitionReplyDossierApprovedEventLog>().CreateEventLog(eventLog);
        }
        void LogFinishedEvent(string comment, long requisitionId, int? userDocId = null, int? userMembershipId = null, string userDisplayTitle = null, DateTime? eventTime = null)
        {
            var eventLog = new RequisitionFinishedEventLog()
            {
                Comment = comment,
            };
            if (userDocId.HasValue)
                PopulateRequisitionEventLog(eventLog, requisitionId, userDocId.Value, userMembershipId, userDisplayTitle, eventTime.Value);
            else
                PopulateRequisitionEventLog(eventLog, requisitionId);
            new RequisitionEventLogInstanceHandler<RequisitionFinishedEventLog>().CreateEventLog(eventLog);
        }
        /// <summary>
        /// Node party fields and the shared requisition fields are separate properties, so the two
        /// populate calls can run in either order.
        /// </summary>
        void LogExecutorChangedEvent(long requisitionId, string comment, long nodePartyId, string partyDisplayTitle)
        {
            var eventLog = new RequisitionExecutorChangedEventLog()
            {
                Comment = comment,
            };
            PopulateRequisitionNodePartyEventLog(eventLog, nodePartyId, partyDisplayTitle);
            PopulateRequisitionEventLog(eventLog, requisitionId);
            new RequisitionEventLogInstanceHandler<RequisitionExecutorChangedEventLog>().CreateEventLog(eventLog);
        }
        void PopulateRequisitionNodePartyEventLog(RequisitionNodePartyEventLog eventLog, long nodePartyId, string partyDisplayTitle)
        {
            eventLog.NodePartyId = nodePartyId;
            eventLog.PartyDisplayTitle = partyDisplayTitle;
        }
        /// <summary>
        /// Fills the actor from the current session, including ActingUserLogOnUserStaffId.
        /// EventTime is not set here, so it keeps whatever value the event object or its handler
        /// gives it.
        /// </summary>
        void PopulateRequisitionEventLog(RequisitionEventLog eventLog, long requisitionId)
        {
            eventLog.RequisitionId = requisitionId;
            eventLog.ActingUserDocId = CurrentUserId;
            eventLog.MembershipId = CurrentUserInfo.SelectedMembershipId;
            eventLog.ActingUserLogOnUserStaffId = CurrentUserInfo.LogOnUserStaffId;
            eventLog.ActingUserDisplayTitle = CurrentUserDisplayTitle;
        }
        /// <summary>
        /// Used for events recorded on behalf of another user or at a given time. It sets EventTime
        /// explicitly but leaves ActingUserLogOnUserStaffId unset, unlike the current-user
        /// overload.
        /// </summary>
        void PopulateRequisitionEventLog(RequisitionEventLog eventLog,
            long requisitionId, int userDocId, int? membershipId, string displayTitle, DateTime eventTime)
        {
            eventLog.RequisitionId = requisitionId;
            eventLog.EventTime = eventTime;
            eventLog.ActingUserDocId = userDocId;
            eventLog.MembershipId = membershipId;
            eventLog.ActingUserDisplayTitle = displayTitle;
        }
    }
}
