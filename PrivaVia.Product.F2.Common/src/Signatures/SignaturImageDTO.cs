/*
 * Holds one signature image as a file name, raw bytes and a content id.
 */
namespace PrivaVia.Product.F2.Common.Signatures
{
    /// <summary>
    /// Stream image dto
    /// </summary>
    public class SignaturImageDTO
    {
        public string FileName { get; set; }
        public byte[] Data { get; set; }
        public string ContentId { get; set; }
    }
}
