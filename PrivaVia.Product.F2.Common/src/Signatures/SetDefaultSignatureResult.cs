namespace PrivaVia.Product.F2.Common.Signatures
{
    /// <summary>
    /// Set default signature result
    /// </summary>
    public class SetDefaultSignatureResult:BaseSignatureResult
    {
        
    }
}
