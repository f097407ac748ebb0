/*
 * Search options for secretariats. None through AfterManager take their values from
 * SecretariatLocation, so casting between the two types keeps 0 to 3 intact.
 * ApprovalProcessesOnTheWay (4) exists only here.
 */
using System.ComponentModel;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.ApprovalProcess.Secretariat
{
    /// <summary>
    /// Types of secretariat search options       
    /// </summary>
    [TypeConverter(typeof(EnumLocalizer))]
    public enum SecretariatSearchEnum
    {
        /// <summary>
        /// -2 lies outside SecretariatLocation's range, so it can never collide with a location
        /// value.
        /// </summary>
        DontCare=-2,
        None = SecretariatLocation.None,
        [Description("BeforeManager")]
        BeforeManager = SecretariatLocation.BeforeManager,
        [Description("OnManager")]
        OnManager = SecretariatLocation.OnManager,
        [Description("AfterManager")]
        AfterManager = SecretariatLocation.AfterManager,
        [Description("ApprovalProcessesOnTheWay")]
        ApprovalProcessesOnTheWay=4,    
    }
    
}
