/*
 * Packs a support request: subject, free text and attached content bytes, set once through the
 * public constructor.
 */
namespace PrivaVia.Product.F2.Common.ClientFeedback;

public class SubmitSupportInfoArgs
{
    public string Subject { get; set; }
    public string SupportText { get; set; }
    public byte[] Content { get; set; }

    /// <summary>
    /// Lets serializers create an instance; normal callers use the public constructor.
    /// </summary>
    private SubmitSupportInfoArgs()
    {
    } // Serialization purpos

    public SubmitSupportInfoArgs(string subject, string supportText, byte[] content)
    {
        Subject = subject;
        SupportText = supportText;
        Content = content;
    }
}
