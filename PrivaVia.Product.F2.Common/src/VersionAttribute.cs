using System;

namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// The protocol version (major, minor) in which a serialized member first appears.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Enum)]
    public class VersionAttribute : Attribute
    {
        public VersionAttribute(int major, int minor)
        {
        }
    }
}
