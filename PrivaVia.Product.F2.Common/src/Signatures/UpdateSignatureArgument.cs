/*
 * Input for updating a signature. Id is a public field rather than a property, unlike Title,
 * Content and Images.
 */
namespace PrivaVia.Product.F2.Common.Signatures
{
    using System.Collections.Generic;

    /// <summary>
    /// Update signature argument
    /// </summary>
    public class UpdateSignatureArgument
    {
        public long Id;
        public string Title { get; set; }
        public string Content { get; set; }
        public List<SignatureImageArgument> Images { get; set; }
    }
}
