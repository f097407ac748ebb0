/*
 * XML-bound receipt for a transmission, with its ids, timestamp, status and optional error
 * details; the status enum maps to upper-case XML names.
 */
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;

namespace PrivaVia.NgDP;

public class Receipt
{
    [Required]
    [XmlElement(ElementName = "transmissionId")]
    public Guid TransmissionId { get; set; }
    [XmlElement(ElementName = "messageUUID")]
    public Guid MessageUUID { get; set; }
    [XmlElement(ElementName = "errorCode")]
    public string? ErrorCode { get; set; } = null;
    [XmlElement(ElementName = "errorMessage")] 
    public string? ErrorMessage { get; set; } = null;
    [Required]
    [XmlElement(ElementName = "timeStamp")]
    public DateTime TimeStamp { get; set; }
    [Required]
    [XmlElement(ElementName = "receiptStatus")]
    public ReceiptStatus ReceiptStatus { get; set; }
}

public enum ReceiptStatus
{
    /// <summary>
    /// Each member is written under the name given, e.g. Not_Allowed as NOT_ALLOWED.
    /// </summary>
    [XmlEnum(Name = "COMPLETED")]
    Completed,
    [XmlEnum(Name = "NOT_ALLOWED")]
    Not_Allowed,
    [XmlEnum(Name = "INVALID")]
    Invalid,
    [XmlEnum(Name = "RECEIVED")]
    Received
}
