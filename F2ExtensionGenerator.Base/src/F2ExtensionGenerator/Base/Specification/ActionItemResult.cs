using System.Runtime.CompilerServices;
using F2ExtensionGenerator.Base.Specification.Properties;

namespace F2ExtensionGenerator.Base.Specification
{
    /// <summary>
    /// An item with actions, with the list property whose records hold it (null at top level).
    /// Equal when both are the same objects, so a union lists each item once.
    /// </summary>
    public class ActionItemResult
    {
        public ListProperty ParentProperty { get; private set; }
        public IActionItem ActionItem { get; private set; }
        public bool HasParent => ParentProperty != null;

        public ActionItemResult(ListProperty parentProperty, IActionItem actionItem)
        {
            ParentProperty = parentProperty;
            ActionItem = actionItem;
        }

        public override bool Equals(object obj)
        {
            return obj is ActionItemResult other && ReferenceEquals(ParentProperty, other.ParentProperty) && ReferenceEquals(ActionItem, other.ActionItem);
        }

        public override int GetHashCode()
        {
            return RuntimeHelpers.GetHashCode(ParentProperty) * 397 ^ RuntimeHelpers.GetHashCode(ActionItem);
        }
    }
}
