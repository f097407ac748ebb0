using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.IdentityReferences;

namespace PrivaVia.Cabinet.Server.Server.IdentityReferences
{
    /// <summary>
    /// Extends from IdentityReferencesItem to provide access to values of type DateTime. This type is only used internally in the server or in the custom transformers
    /// </summary>
    public class IdentityReferencesDateTimeItem : IdentityReferencesItem
    {
        /// <summary>
        /// The substring in the identity reference that describes the date offset
        /// </summary>
        public string DateOffset { get; set; }

        /// <summary>
        /// Constructor that sets the type to IdentityReferenceDeadline
        /// </summary>
        public IdentityReferencesDateTimeItem() : base()
        {
            // Set in the constructor, so every instance reports the deadline item type without the
            // caller having to set it.
            Type = IdentityReferenceItemType.Deadline;
        }
    }
}
