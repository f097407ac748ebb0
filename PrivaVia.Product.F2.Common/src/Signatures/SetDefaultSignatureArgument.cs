namespace PrivaVia.Product.F2.Common.Signatures
{
    /// <summary>
    /// Set default signature argument
    /// </summary>
    public class SetDefaultSignatureArgument
    {
        public long Id { get; set; }
        /// <summary>
        /// The type the signature has now, with NewValue the type it should get.
        /// </summary>
        public SignatureTypes OldValue { get; set; }
        public SignatureTypes NewValue { get; set; }
    }
}
