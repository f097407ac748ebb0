/*
 * Flags for when a system message appears: at startup, by push, or both combined.
 */
using System;

namespace PrivaVia.Product.F2.Common.SystemMessage
{
    [Flags()]
    public enum SystemMessageType
    {
        SystemMessageTypeStartup = 0x1,
        SystemMessageTypePush = 0x2
    }
}
