using System;

namespace PrivaVia.Product.F2.Common.BetaMode
{
    /// <summary>
    /// The text that describes a beta flag.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class BetaFlagDescriptionAttribute : Attribute
    {
        public string Description { get; }

        public BetaFlagDescriptionAttribute(string description)
        {
            Description = description;
        }
    }
}
