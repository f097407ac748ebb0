using System;

namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// Marks a class that may be passed to the server as JSON.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class JsonAllowedAttribute : Attribute
    {
    }
}
