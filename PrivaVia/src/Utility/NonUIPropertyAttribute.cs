using System;

namespace PrivaVia.Utility
{
    /// <summary>
    /// Marks a property that is not shown in the user interface.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class NonUIPropertyAttribute : Attribute
    {
    }
}
