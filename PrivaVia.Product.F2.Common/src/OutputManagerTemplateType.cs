namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// Tagversion of PrivaVia.Database.F2Connection.OutputManagerTemplateType
    /// </summary>
    public enum OutputManagerTemplateType
    {
        /// <summary>
        /// None is the zero value, so an unset field means no template.
        /// </summary>
        None,
        MainDocument,
        Attachment
    }
}
