using System.ComponentModel;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// What kind of searches are required in F25
    /// </summary>
    [TypeConverter(typeof(EnumLocalizer))]
    public enum SearchTypes
    {
        /// <summary>
        /// Normal is 0, and the following members count up implicitly, so inserting a member shifts
        /// every later value.
        /// </summary>
        Normal=0,
        Binned,
        Library,
        Private,
        Any,
        AnyExceptBinned,
        InOwnReg,
        FinishedDossiers,
        ShowAllVersions
    }
}
