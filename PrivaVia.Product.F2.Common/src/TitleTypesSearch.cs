using System.ComponentModel;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// Types of queries in case/dossier list search
    /// </summary>
    [TypeConverter(typeof(EnumLocalizer))]
    public enum TitleTypesSearch
    {
        /// <summary>
        /// DossiersAndCases is 0, so the default search covers both.
        /// </summary>
        DossiersAndCases = 0,
        Dossiers = 1,
        Cases = 2,
        CurrentDossiers = 3
    }
}
