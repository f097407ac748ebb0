using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.IdentityReferences;

namespace PrivaVia.Cabinet.Server.Server.IdentityReferences
{
    /// <summary>
    /// Extends from IdentityReferencesItem to provide access to values of enum type. This type is only used internally in the server or in the custom transformers
    /// </summary>
    public class IdentityReferencesExternalIdItem : IdentityReferencesItem
    {
        /// <summary>
        /// The external id in the identity reference
        /// </summary>
        public string ExternalId { get; set; }

        /// <summary>
        /// Default constructor
        /// </summary>
        public IdentityReferencesExternalIdItem() : base() { }
    }
}
