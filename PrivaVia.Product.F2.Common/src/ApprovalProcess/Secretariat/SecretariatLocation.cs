/*
 * Positions of a secretariat relative to a manager, numbered from None 0 to AfterManager 3.
 * SecretariatSearchEnum copies these numbers, so they must stay stable.
 */
using System.ComponentModel;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.ApprovalProcess.Secretariat
{
    /// <summary>
    /// Tagversion of PrivaVia.Database.F2Connection.SecretariatLocation
    /// </summary>
    [TypeConverter(typeof(EnumLocalizer))]
    public enum SecretariatLocation
    {
        None=0,
        BeforeManager,
        OnManager,
        AfterManager,
    }
}
