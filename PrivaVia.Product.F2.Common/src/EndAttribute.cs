using System;

namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// Marks an operation that ends the editing session of its object.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class EndAttribute : Attribute
    {
    }
}
