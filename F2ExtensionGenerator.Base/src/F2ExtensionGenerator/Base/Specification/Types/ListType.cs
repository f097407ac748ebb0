/*
 * Passes a list's name and item type unchanged to the base list type.
 */
using PrivaVia.F2.UIRules.Utility.Types;

namespace F2ExtensionGenerator.Base.Specification.Types
{
    public class ListType : PrivaVia.F2.UIRules.Utility.Types.ListType
    {
        public ListType(string name, ExpressionType itemType) : base(name, itemType)
        {
        }
    }
}
