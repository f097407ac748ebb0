using System;

namespace PrivaVia.Product.F2.Common.ActivityStream
{
    /// <summary>
    /// Represents a single item in ActivityStream model
    /// </summary>
    public class ActivityStreamItemDTO
    {
        /// <summary>
        /// Gets/sets the content (text) of the item
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Gets/sets the date/time of item creation
        /// </summary>
        public DateTime CreatedDate { get; set; }

        /// <summary>
        /// Gets/sets the name of the user, who created this item
        /// </summary>
        public string CreatedByName { get; set; }
    }
}
