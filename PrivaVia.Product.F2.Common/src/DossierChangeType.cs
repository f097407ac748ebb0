namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// Kind of change made to a dossier.
    /// </summary>
    public enum DossierChangeType
    {
        /// <summary>
        /// Added is 0, so it is the default value.
        /// </summary>
        Added = 0,
        Updated = 1,
        Deleted = 2,
    }
}
