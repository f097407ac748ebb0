using System;

namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// Marks a member that is carried when the class is serialized with protobuf.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class ProtobufAttribute : Attribute
    {
        /// <summary>
        /// Serialize the value as a reference, so an object met twice is written once.
        /// </summary>
        public bool AsReference { get; set; }
    }
}
