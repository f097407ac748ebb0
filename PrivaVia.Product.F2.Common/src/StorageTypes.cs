using System.ComponentModel;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// Storage types for dossiers placed in archives
    /// </summary>
    [TypeConverter(typeof(EnumLocalizer))]
    public enum StorageTypes
    {
        /// <summary>
        /// None is 0 and means no storage type has been set. NotRelevant is an explicit choice.
        /// </summary>
        None = 0,
        Electronic = 1,
        Paper = 2,
        NotRelevant = 3
    }
}
