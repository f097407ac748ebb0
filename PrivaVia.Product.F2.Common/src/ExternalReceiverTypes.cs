/*
 * Flags enum, so both receiver types can combine into the value 3; None is 0.
 */
using System;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// External receiver types.
    /// </summary>
    [Flags]
    public enum ExternalReceiverTypes
    {
        None = 0,
        ExternalReceiver = 1,
        ExternalTrustedReceiver = 2,
    }
}
