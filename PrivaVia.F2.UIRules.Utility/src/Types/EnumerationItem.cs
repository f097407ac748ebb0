/*
 * Holds one title and value pair of an enumeration. The title is mandatory and the value is stored
 * as given.
 */
using CuttingEdge.Conditions;
using System.Diagnostics.CodeAnalysis;

namespace PrivaVia.F2.UIRules.Utility.Types
{
    public class EnumerationItem
    {
        public string Title { get; private set; }
        public string Value { get; private set; }

        [SuppressMessage("ReSharper", "ValueParameterNotUsed")]
        [SuppressMessage("ReSharper", "ImplicitlyCapturedClosure")]
        public EnumerationItem(string title, string value)
        {
            // Only the title is checked. The value may be null, and EnumerationType drops items
            // whose Value is null.
            Condition.Requires(title, "title").IsNotNullOrEmpty();
            Title = title;
            Value = value;
        }
    }
}
