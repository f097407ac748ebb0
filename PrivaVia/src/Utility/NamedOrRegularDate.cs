using System;

namespace PrivaVia.Utility
{
    /// <summary>
    /// A date in a search argument: either a regular date or a named one (see NamedDate).
    /// </summary>
    [Serializable]
    public class NamedOrRegularDate
    {
        public NamedDate NamedDate { get; set; }

        public DateTime? RegularDate { get; set; }

        public NamedOrRegularDate() { }

        public NamedOrRegularDate(DateTime regularDate)
        {
            RegularDate = regularDate;
        }

        /// <summary>
        /// The date to search with: the regular date, else the date the name stands for.
        /// </summary>
        public DateTime? DisplayValue
        {
            get { return RegularDate ?? NamedDate?.Value; }
        }
    }
}
