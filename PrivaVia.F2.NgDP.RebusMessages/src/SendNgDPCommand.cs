/*
 * Command asking for a message to be sent, carrying the message Guid, its dossier node, optional
 * reply memo XML, the sender and delivery options. Its gateway Id is a new Guid from
 * BaseGatewayMessage, separate from MessageUuid.
 */
using System;
using PrivaVia.Product.F2.Common.NgDP;

namespace PrivaVia.F2.NgDP.RebusMessages;

public class SendNgDPCommand : BaseGatewayMessage
{
    public Guid MessageUuid { get; set; }
    public long DossierNodeId { get; set; }
    /// <summary>
    /// Stays null when no reply memo XML is passed in.
    /// </summary>
    public string? ReplyToMemoXml { get; set; }
    public Guid SenderSystemId { get; set; }
    public PostType PostType { get; set; }
    public Replyability Replyability { get; set; }
    public bool SendAsMandatory { get; set; }
    public MainDocumentType MainDocument { get; set; }

    public SendNgDPCommand(
        Guid messageUuid,
        long dossierNodeId,
        string? replyToMemoXml,
        Guid senderSystemId,
        PostType postType,
        Replyability replyability,
        bool sendAsMandatory,
        MainDocumentType mainDocument)
    {
        MessageUuid = messageUuid;
        DossierNodeId = dossierNodeId;
        ReplyToMemoXml = replyToMemoXml;
        SenderSystemId = senderSystemId;
        PostType = postType;
        Replyability = replyability;
        SendAsMandatory = sendAsMandatory;
        MainDocument = mainDocument;
    }
}

/// <summary>
/// Values for SendNgDPCommand.MainDocument: the first attachment or a dossier document.
/// </summary>
public enum MainDocumentType
{
    FirstAttachment,
    DossierDocument
}
