/*
 * Input for creating a signature: title, content, signature type and a list of image arguments.
 */
namespace PrivaVia.Product.F2.Common.Signatures
{
    using System.Collections.Generic;

    public class CreateSignatureArgument
    {
        public string Title { get; set; }
        public string Content { get; set; }
        public SignatureTypes SignatureType { get; set; }
        public List<SignatureImageArgument> Images { get; set; }
    }
}
