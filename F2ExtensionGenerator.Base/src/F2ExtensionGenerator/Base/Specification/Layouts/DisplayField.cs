/*
 * Describes a read-only field and turns it into C# source: BuildLayoutConstructor passes the class
 * name "DisplayField" to the shared BuildFieldConstructor, which calls back into
 * BuildFieldConstructorDict for the members. The field has no effect on page mapping or layout
 * information, so those two overrides are empty.
 */
using System.Collections.Generic;

namespace F2ExtensionGenerator.Base.Specification.Layouts
{
    /// <summary>
    /// A read-only view of a property's value.
    /// </summary>
    public class DisplayField : FieldBase
    {
        public string Title { get; set; }

        public DisplayField(string namePrefix) : base(namePrefix)
        {
        }

        public override string BuildLayoutConstructor(int indent, Layout layout, Extension ext)
        {
            return BuildFieldConstructor("DisplayField", indent, layout, ext);
        }

        protected override Dictionary<string, string> BuildFieldConstructorDict(int indent, Layout layout, Extension ext)
        {
            // Path, Name and Title are escaped as string literals, while Model and PopulatedModel
            // are written as bare code, so the generated initializer reads them from a variable
            // named context.
            var d = new Dictionary<string, string>
            {
                {"Path", EscapeForCSharpString(Path)},
                {"Name", EscapeForCSharpString(Name)},
                {"Title", EscapeForCSharpString(Title)},
                {"Model", "context.EmptyModel"},
                {"PopulatedModel", "context.PopulatedModel"}
            };
            // CssClass is added only when set, so without it the generated initializer has no
            // CssClass member at all.
            if (this.CssClass != null)
                d.Add("CssClass", EscapeForCSharpString(this.CssClass));
            return d;
        }

        /// <summary>
        /// A shown value is not entered on the page, so the page mapping is left as it is.
        /// </summary>
        public override void CalculatePropertyName2PageMapping(Dictionary<Layout.PropertyToPageMappingKey, List<PageInfo>> mapping, int pageNo, FieldBase parentProperty = null)
        {
        }

        public override void CalculateLayoutInformation(LayoutInformation info, LayoutInformationContext context)
        {
        }
    }
}
