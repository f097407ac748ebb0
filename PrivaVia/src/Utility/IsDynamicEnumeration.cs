using System;

namespace PrivaVia.Utility
{
    /// <summary>
    /// Marks an int property that holds the id of an item of a dynamic enumeration, which
    /// HashtableUtil turns into text through the delegate it is given.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IsDynamicEnumeration : Attribute
    {
    }
}
