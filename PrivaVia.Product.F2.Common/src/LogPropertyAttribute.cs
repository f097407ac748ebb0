using System;

namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// Marks a property whose changes are written to the event log.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class LogPropertyAttribute : Attribute
    {
    }
}
