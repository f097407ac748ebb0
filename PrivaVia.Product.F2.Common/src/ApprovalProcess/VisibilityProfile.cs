namespace PrivaVia.Product.F2.Common.ApprovalProcess
{
    /// <summary>
    /// Specifies a approval process action's visibility profile
    /// </summary>
    /// <remarks>Both names and values are serialized in case/dossier json</remarks>
    public enum VisibilityProfile
    {
        /// <summary>
        /// Full visible metadata.
        /// For instance the name of approver (initals) and the type of action
        /// </summary>
        Full,

        /// <summary>
        /// Only the version number is visible (Should be used when information about the approver should be hidden)
        /// </summary>
        Version,

    }
}
