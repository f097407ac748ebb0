/*
 * Describes a read-only list field and writes its C# initializer through the shared field builder,
 * like DisplayField. Its DisplayFields become a nested List<DisplayField> literal whose entries
 * each child builds with its own BuildLayoutConstructor. Page mapping and layout information are
 * left untouched.
 */
using System.Collections.Generic;
using System.Linq;
using F2ExtensionGenerator.Base.Specification.Actions;

namespace F2ExtensionGenerator.Base.Specification.Layouts
{
    /// <summary>
    /// A read-only view of a list property, one DisplayField per record column.
    /// </summary>
    public class DisplayListField : FieldBase
    {
        public string Title { get; set; }
        public string RecordTitle { get; set; }
        public List<DisplayField> DisplayFields { get; set; }
        public SetRecordVisibleAction SetRecordVisibleAction { get; set; }

        public DisplayListField(string namePrefix) : base(namePrefix)
        {
        }

        public override string BuildLayoutConstructor(int indent, Layout layout, Extension ext)
        {
            return BuildFieldConstructor("DisplayListField", indent, layout, ext);
        }

        protected override Dictionary<string, string> BuildFieldConstructorDict(int indent, Layout layout, Extension ext)
        {
            // DisplayFields is rendered one indent level deeper for the braces and two levels
            // deeper for each child, and the child receives that deeper indent too. For example,
            // at indent 1 the list braces sit at level 2 and each child at level 3. A null
            // DisplayFields list gives an empty list literal, and children are joined with a comma
            // and line break.
            var d = new Dictionary<string, string>
            {
                {"Path", EscapeForCSharpString(Path)},
                {"Name", EscapeForCSharpString(Name)},
                {"Title", EscapeForCSharpString(Title)},
                {"RecordTitle", EscapeForCSharpString(RecordTitle)},
                {"Model", "context.EmptyModel"},
                {"PopulatedModel", "context.PopulatedModel"},
                {"DisplayFields", "new List<DisplayField>\r\n" + BuildIndent(indent + 1) + "{\r\n" +
                    string.Join(",\r\n", (DisplayFields ?? new List<DisplayField>()).Select(f => BuildIndent(indent + 2) + f.BuildLayoutConstructor(indent + 2, layout, ext))) +
                    "\r\n" + BuildIndent(indent + 1) + "}"}
            };
            // As in DisplayField, CssClass appears only when it is set.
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
