/*
 * Marker attribute with no data, allowed once per property.
 */
using System;

namespace PrivaVia.F2.SelfService.Common
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class LongTextAttribute : Attribute { }
}
