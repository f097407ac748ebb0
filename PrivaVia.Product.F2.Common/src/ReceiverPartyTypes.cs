namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// Specialized sorting to be used on all *receiver lists
    /// </summary>
    public enum ReceiverPartyTypes
    {
        /// <summary>
        /// Member order sets the sort order of receiver lists.
        /// </summary>
        OnlyInternal,
        InternalForMyUnit,
        ExternalForMyUnit,
        External
    }
}
