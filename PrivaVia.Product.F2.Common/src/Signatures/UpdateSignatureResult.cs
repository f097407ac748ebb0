namespace PrivaVia.Product.F2.Common.Signatures
{
    /// <summary>
    /// Update signature result
    /// </summary>
    public class UpdateSignatureResult:BaseSignatureResult
    {
      
    }
}
