/*
 * Describes a document upload panel and writes its C# object initializer directly rather than
 * through the field builder, with one PanelDocument per named document. Its type queries yield
 * only the panel itself, as it has no nested layout elements.
 */
using System.Collections.Generic;
using System.Linq;

namespace F2ExtensionGenerator.Base.Specification.Layouts
{
    /// <summary>
    /// A panel where the user uploads the named documents.
    /// </summary>
    public class DocumentPanel : InnerContent
    {
        public List<PanelDocument> Documents { get; set; }

        public override void CalculatePropertyName2PageMapping(Dictionary<Layout.PropertyToPageMappingKey, List<PageInfo>> mapping, int pageNo, FieldBase parentProperty = null)
        {
        }

        public override string BuildLayoutConstructor(int indent, Layout layout, Extension ext)
        {
            // The CssClass line is written only when set and always ends in a comma, because the
            // Documents member always follows. Each document contributes only its escaped Name,
            // and a null Documents list gives an empty list literal.
            return "new DocumentPanel\r\n" + BuildIndent(indent) + "{" + (this.CssClass != null ? "\r\n" + BuildIndent(indent) + "  CssClass = " + EscapeForCSharpString(this.CssClass) + "," : "") +
                "\r\n" + BuildIndent(indent) + "  Documents = new List<PanelDocument> { " +
                string.Join(", ", (Documents ?? new List<PanelDocument>()).Select(d => "new PanelDocument { Name = " + EscapeForCSharpString(d.Name) + " }")) + " }" +
                "\r\n" + BuildIndent(indent) + "}";
        }

        public override void CalculateLayoutInformation(LayoutInformation info, LayoutInformationContext context)
        {
        }

        /// <summary>
        /// This is an exact type match, so asking for a base class or interface returns null.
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

        /// <summary>
        /// Unlike GetNextElement, this uses "is", so a request for InnerContent or another base
        /// type still yields the panel.
        /// </summary>
        public override IEnumerable<TType> GetNextElementWithInheritance<TType>()
        {
            if (this is TType)
                yield return this as TType;
        }
    }
}
