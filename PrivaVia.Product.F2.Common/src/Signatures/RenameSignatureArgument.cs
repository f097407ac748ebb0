namespace PrivaVia.Product.F2.Common.Signatures
{
    /// <summary>
    /// Rename signature argument
    /// </summary>
    public class RenameSignatureArgument
    {
        /// <summary>
        /// Id of the signature whose Title is replaced.
        /// </summary>
        public long Id { get; set; }
        public string Title { get; set; }
    }
}
