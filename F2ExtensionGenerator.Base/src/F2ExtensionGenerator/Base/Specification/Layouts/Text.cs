/*
 * Describes a text block in a layout and writes its C# initializer, which includes a visibility
 * expression built from an optional SetVisibleAction. Through IActionItem the text exposes that
 * one action and accepts new ones, but it keeps only a SetVisibleAction. Its type queries yield
 * only the text itself.
 */
using System.Collections.Generic;
using F2ExtensionGenerator.Base.Specification.Actions;

using Action = F2ExtensionGenerator.Base.Specification.Actions.Action;

namespace F2ExtensionGenerator.Base.Specification.Layouts
{
    /// <summary>
    /// A text shown in the layout; Id names it for scripts.
    /// </summary>
    public class Text : InnerContent, IActionItem
    {
        public string Content { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
        public SetVisibleAction SetVisibleAction { get; set; }

        IEnumerable<Action> IActionItem.Actions
        {
            get
            {
                // Yields zero or one action, depending on whether a SetVisibleAction is set.
                if (this.SetVisibleAction != null)
                    yield return this.SetVisibleAction;
            }
        }

        public void AddAction(Action a)
        {
            // Each call replaces the earlier action. An action of any other type is cast to null,
            // which clears the one set before.
            this.SetVisibleAction = a as SetVisibleAction;
        }

        public override void CalculatePropertyName2PageMapping(Dictionary<Layout.PropertyToPageMappingKey, List<PageInfo>> mapping, int pageNo, FieldBase parentProperty = null)
        {
        }

        public override string BuildLayoutConstructor(int indent, Layout layout, Extension ext)
        {
            // The generated Name gets the suffix "_box", so "intro" becomes "intro_box", and a
            // null Name gives "_box". Without an action, both arguments to BuildIsVisible are
            // null. IsInRecord is lowercased so the bool becomes the C# literal true or false.
            // Content comes last, so it has no trailing comma.
            return "new Text\r\n" + BuildIndent(indent) + "{" + (this.CssClass != null ? "\r\n" + BuildIndent(indent) + "  CssClass = " + EscapeForCSharpString(this.CssClass) + "," : "") +
                (this.Id != null ? "\r\n" + BuildIndent(indent) + "  Id = " + EscapeForCSharpString(this.Id) + "," : "") +
                "\r\n" + BuildIndent(indent) + "  Name = " + EscapeForCSharpString(this.Name + "_box") + "," +
                "\r\n" + BuildIndent(indent) + "  IsVisible = " + BuildIsVisible(this.SetVisibleAction?.Expression, this.SetVisibleAction?.Expr, ext) + "," +
                "\r\n" + BuildIndent(indent) + "  IsInRecord = " + this.IsInRecord.ToString().ToLower() + "," +
                "\r\n" + BuildIndent(indent) + "  Content = " + EscapeForCSharpString(this.Content) +
                "\r\n" + BuildIndent(indent) + "}";
        }

        public override void CalculateLayoutInformation(LayoutInformation info, LayoutInformationContext context)
        {
        }

        /// <summary>
        /// The three type queries work the same way as in DocumentPanel: the first two need an
        /// exact type match, and the last accepts base types.
        /// </summary>
        public override object GetFirstElement<TType>()
        {
            return typeof(TType) == this.GetType() ? this : null;
        }

        public override IEnumerable<TType> GetNextElement<TType>()
        {
            if (typeof(TType) == this.GetType())
                yield return this as TType;
        }

        public override IEnumerable<TType> GetNextElementWithInheritance<TType>()
        {
            if (this is TType)
                yield return this as TType;
        }
    }
}
