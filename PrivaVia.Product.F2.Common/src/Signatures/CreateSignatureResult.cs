/*
 * Adds nothing beyond the base signature list and mail content.
 */
namespace PrivaVia.Product.F2.Common.Signatures
{
    public class CreateSignatureResult:BaseSignatureResult
    {
    }
}
