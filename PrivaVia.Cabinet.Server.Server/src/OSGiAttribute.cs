using System;

namespace PrivaVia.Cabinet.Server.Server
{
    /// <summary>
    /// Marks a service method as one that the server exposes to its clients.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class OSGiAttribute : Attribute
    {
    }
}
