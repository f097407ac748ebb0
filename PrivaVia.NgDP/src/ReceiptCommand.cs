/*
 * A receipt with its ids, error fields and status held as strings, plus a flag telling whether the
 * status marks completion.
 */
namespace PrivaVia.NgDP;

public class ReceiptCommand
{
    public string TransmissionId { get; set; }
    public string MessageUUID { get; set; }

    public string MessageId { get; set; }
    public string ErrorCode { get; set; }
    public string ErrorMessage { get; set; }
    public DateTime TimeStamp { get; set; }
    public string ReceiptStatus { get; set; }
    public static string CompletedStatus => "COMPLETED";
    /// <summary>
    /// Exact, case-sensitive match, so null or "completed" gives false.
    /// </summary>
    public bool Completed => ReceiptStatus == CompletedStatus;

    [Obsolete("For deserialization only")]
    public ReceiptCommand()
    { }
}
