namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// How a dossier is attached.
    /// </summary>
    public enum AttachType
    {
        /// <summary>
        /// Dossier is 0, so it is the default when no value is set.
        /// </summary>
        Dossier = 0,
        PDF = 1,
        CopyAttachments = 2,
        ExcludeDocuments = 3,
    }
}
