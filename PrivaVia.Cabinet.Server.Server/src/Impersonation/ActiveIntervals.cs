namespace PrivaVia.Cabinet.Server.Server.Impersonation
{
    public enum ActiveIntervals
    {
        /// <summary>
        /// Value 6 combines bits 2 and 4, while 1 and 2 are single bits; changing any value alters
        /// stored or combined filters.
        /// </summary>
        Expired = 1,
        ActiveAndFutrure = 2,
        Active = 6   // 6 as the value is bitwise 2 + 4
    }
}
