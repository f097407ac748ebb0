/*
 * Carries a signature's id, title, content, base URI, type and images. ToString returns only
 * Title, so a signature with a null title gives a null string.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Signatures
{
    /// <summary>
    /// Signature dto
    /// </summary>
    public class SignatureDTO
    {
        public long? Id { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public string BaseUri { get; set; }
        public SignatureTypes SignatureType { get; set; }
        public bool HasImages { get; set; }
        public List<SignaturImageDTO> Images { get; set; }
     
        public override string ToString()
        {
            return Title;
        }
    }
}
