namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// Tagversion of PrivaVia.Database.F2Connection.UseJournalPlan
    /// </summary>
    public enum UseJournalPlanEnum
    {
        /// <summary>
        /// Mandatory is 2, above True, so stored values go beyond a boolean.
        /// </summary>
        False = 0,
        True = 1,
        Mandatory = 2,
    }
}
