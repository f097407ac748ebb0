namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// History events.
    /// </summary>
    public enum HistoryEvent
    {
        /// <summary>
        /// Open is 0 and is the default event.
        /// </summary>
        Open = 0,
        Create = 1,
        Update = 2,
    }
}
