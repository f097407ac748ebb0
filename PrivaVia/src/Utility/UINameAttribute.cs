using System;

namespace PrivaVia.Utility
{
    /// <summary>
    /// The name a property is shown under in the user interface.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class UINameAttribute : Attribute
    {
        public string Name { get; }

        public UINameAttribute(string name)
        {
            Name = name;
        }
    }
}
