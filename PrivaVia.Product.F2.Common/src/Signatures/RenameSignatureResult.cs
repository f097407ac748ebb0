/*
 * Adds no members of its own beyond the base signature list and mail content.
 */
namespace PrivaVia.Product.F2.Common.Signatures
{
    public class RenameSignatureResult:BaseSignatureResult
    {

    }
}
