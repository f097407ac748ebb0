using System;

namespace PrivaVia.Modelling
{
    /// <summary>
    /// Marks a string property whose value is used as it is, not as a key to be localized.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class StringActualValueAttribute : Attribute
    {
    }
}
