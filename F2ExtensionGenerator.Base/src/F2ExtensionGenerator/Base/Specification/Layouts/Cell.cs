/*
 * A layout cell whose only action is an optional visibility rule. It writes itself out as the C#
 * source of a Cell object that holds its inner content.
 */
using System.Collections.Generic;
using F2ExtensionGenerator.Base.Specification.Actions;

using Action = F2ExtensionGenerator.Base.Specification.Actions.Action;

namespace F2ExtensionGenerator.Base.Specification.Layouts
{
    /// <summary>
    /// One cell of a grid or table row, holding one inner element.
    /// </summary>
    public class Cell : Base, IActionItem
    {
        public InnerContent Content { get; set; }
        public string Name { get; set; }
        public SetVisibleAction SetVisibleAction { get; set; }

        /// <summary>
        /// Yields at most one action, the visibility rule, and nothing when none is set.
        /// </summary>
        IEnumerable<Action> IActionItem.Actions
        {
            get
            {
                if (this.SetVisibleAction != null)
                    yield return this.SetVisibleAction;
            }
        }

        public void AddAction(Action a)
        {
            // Replaces any earlier rule. An action of another kind is not a SetVisibleAction, so
            // it sets the rule to null.
            this.SetVisibleAction = a as SetVisibleAction;
        }

        public string BuildLayoutConstructor(int indent, Layout layout, Extension ext)
        {
            // CssClass is written only when set. The name gets a _box suffix, so Name a becomes
            // a_box. The content is built one indent level deeper, or written as null when absent.
            return "new Cell\r\n" + BuildIndent(indent) + "{" + (this.CssClass != null ? "\r\n" + BuildIndent(indent) + "  CssClass = " + EscapeForCSharpString(this.CssClass) + "," : "") +
                "\r\n" + BuildIndent(indent) + "  Name = " + EscapeForCSharpString(this.Name + "_box") + "," +
                "\r\n" + BuildIndent(indent) + "  IsVisible = " + InnerContent.BuildIsVisible(this.SetVisibleAction?.Expression, this.SetVisibleAction?.Expr, ext) + "," +
                "\r\n" + BuildIndent(indent) + "  Content = " + (this.Content != null ? this.Content.BuildLayoutConstructor(indent + 1, layout, ext) : "null") +
                "\r\n" + BuildIndent(indent) + "}";
        }
    }
}
