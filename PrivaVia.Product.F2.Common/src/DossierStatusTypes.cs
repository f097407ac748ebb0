using System.ComponentModel;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// Dossier status types.
    /// </summary>
    [TypeConverter(typeof(EnumLocalizer))]
    public enum DossierStatusTypes
    {
        /// <summary>
        /// InProgress is 0 and is the default.
        /// </summary>
        InProgress = 0,
        Closed = 1,
        /// <summary>
        /// A recalled dispatch, back with its sender before it is sent again.
        /// </summary>
        Outbox = 2,
    }
}
