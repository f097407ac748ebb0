namespace PrivaVia.Product.F2.Common.Signatures
{
    /// <summary>
    /// Delete signature result
    /// </summary>
    public class DeleteSignatureResult:BaseSignatureResult
    {
        
    }
}
