/*
 * Request asking whether a recipient is registered for a sender. The public constructor throws
 * ArgumentNullException on a null cxr. The Obsolete parameterless constructor is meant for
 * serializers and skips that check.
 */
namespace PrivaVia.Product.F2.Common.DigitalMail;
using System;
public class DigitalMailIsRegisteredArgs
{
    public int SenderDocId { get; set; }
    public int? SenderMembershipId { get; set; }
    public string? Cxr { get; set; }
    public string? CountryCode { get; set; }

    [Obsolete("For serialization only")]
    public DigitalMailIsRegisteredArgs() { /* serialization only */ }

    public DigitalMailIsRegisteredArgs(int senderDocId, int? senderMembershipId, string cxr, string countryCode)
    {
        SenderDocId = senderDocId;
        SenderMembershipId = senderMembershipId;
        Cxr = cxr ?? throw new ArgumentNullException(nameof(cxr));
        CountryCode = countryCode;
    }
}
