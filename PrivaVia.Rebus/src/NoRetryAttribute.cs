/*
 * Marker attribute with no members, allowed once per class or method and not inherited.
 */
using System;

namespace PrivaVia.Rebus
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public class NoRetryAttribute : Attribute
    {
    }
}
