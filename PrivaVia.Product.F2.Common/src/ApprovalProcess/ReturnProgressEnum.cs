using System.ComponentModel;

namespace PrivaVia.Product.F2.Common.ApprovalProcess
{
    /// <summary>
    /// When resuming the usage of this enum is unsure.
    /// When starting a process one time one is set as the starting point, this enum tells where the starting po
    /// </summary>
    public enum ReturnProgressEnum : byte
    {
        /// <summary>
        /// Byte-backed. Member order fixes the stored values.
        /// </summary>
        [Description("Resume after")]
        All,
        [Description("Resume with me")]
        Me,
        [Description("Resumed after me")]
        Next,
        [Description("Approved conditionally")]
        Conditional
    }
}
