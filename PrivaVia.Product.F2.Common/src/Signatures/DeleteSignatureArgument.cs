/*
 * Names the signature to delete by its numeric Id only.
 */
namespace PrivaVia.Product.F2.Common.Signatures
{
    public class DeleteSignatureArgument
    {
        public long Id { get; set; }
    }
}
