using System.ComponentModel;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// Base document types used when searching.
    /// </summary>
    [TypeConverter(typeof(EnumLocalizer))]
    public enum BaseDocumentTypesSearch
    {
        /// <summary>
        /// The combined option is 0 and acts as the default.
        /// </summary>
        DossiersAndCases = 0,
        Dossiers = 1,
        Cases = 2,
    }
}
