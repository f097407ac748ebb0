/*
 * Input form of a signature image, with a file name, content bytes and a content id, mirroring
 * SignaturImageDTO.
 */
namespace PrivaVia.Product.F2.Common.Signatures
{
    /// <summary>
    /// Signature image argument
    /// </summary>
    public class SignatureImageArgument
    {
        public string FileName { get; set; }
        public byte[] Content { get; set; }
        public string ContentId { get; set; }
    }
}
