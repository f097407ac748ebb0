namespace PrivaVia.Product.F2.Common.Links
{
    /// <summary>
    /// The external link, or the message that tells why none was made.
    /// </summary>
    public class GetExternalLinkResult
    {
        public string Link { get; set; }
        public string ErrorMessage { get; set; }
    }
}
