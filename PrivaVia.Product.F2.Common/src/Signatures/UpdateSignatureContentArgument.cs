namespace PrivaVia.Product.F2.Common.Signatures
{
    /// <summary>
    /// The argument for the UpdateSignatureContent call.
    /// </summary>
    public class UpdateSignatureContentArgument
    {
        /// <summary>
        /// The id of the signature to update the content for.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// The new content to use for the signature.
        /// </summary>
        public string Content { get; set; }
    }
}
