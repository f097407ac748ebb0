using System;

namespace PrivaVia.Cabinet.Server.Server
{
    /// <summary>
    /// Marks a method that carries <see cref="OSGiAttribute"/> as one that is not exposed after all.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class OSGiIgnoreAttribute : Attribute
    {
    }
}
