/*
 * Status details of a digital mail dispatch; each field stays null until set.
 */
namespace PrivaVia.Product.F2.Common.DigitalMail;
public class DigitalMailDispatchInfoDTO
{
    public DigitalMailDispatchExternalStatus? ExternalStatus { get; set; }
    public DateTime? StatusLatestAcquired { get; set; }
    public DateTime? DeliveredToRecipientDate { get; set; }
}
