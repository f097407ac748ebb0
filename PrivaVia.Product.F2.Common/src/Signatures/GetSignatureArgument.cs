/*
 * Selects signatures either by Id or by SignatureType. Each constructor with an argument sets only
 * one of the two nullable fields, and the parameterless one leaves both null.
 */
namespace PrivaVia.Product.F2.Common.Signatures
{
    /// <summary>
    /// Get signature argument
    /// </summary>
    public class GetSignatureArgument
    {
        public long? Id { get; set; }
        public SignatureTypes? SignatureType { get; set; }

        public GetSignatureArgument()
        {

        }

        public GetSignatureArgument(long id)
        {
            Id = id;
        }

        public GetSignatureArgument(SignatureTypes signatureType)
        {
            SignatureType = signatureType;
        }
    }

}
