/*
 * Share link kinds with fixed values, DownloadLink 0 and UploadLink 1, localized through
 * EnumLocalizer.
 */
using System.ComponentModel;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.CShare
{
    /// <summary>
    /// Tagversion of PrivaVia.Database.F2Connection.DossierShareLinkType
    /// </summary>
    [TypeConverter(typeof(EnumLocalizer))]
    public enum LinkTypeEnum
    {
        DownloadLink = 0,
        UploadLink = 1,
    }
}
