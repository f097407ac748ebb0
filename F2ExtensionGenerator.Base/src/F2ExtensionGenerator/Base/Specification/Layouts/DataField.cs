/*
 * Describes a data-entry field and renders it as the C# source of a DataField object, built from a
 * dictionary of property assignments. The same object also records which pages show the field and
 * which enclosing visibility expressions govern it. It passes the layout walk on to any attached
 * web action, auto-complete or drop-down list, so those reach the shared LayoutInformation lists.
 */
using System.Collections.Generic;
using F2ExtensionGenerator.Base.Specification.Actions;

namespace F2ExtensionGenerator.Base.Specification.Layouts
{
    /// <summary>
    /// An input field for a property or variable, with the web action, auto-complete or
    /// drop-down list attached to it.
    /// </summary>
    public class DataField : FieldBase
    {
        public string Id { get; set; }
        public WebAction WebAction { get; set; }
        public AutoComplete AutoComplete { get; set; }
        public DropDownList DropDownList { get; set; }
        public string Placeholder { get; set; }
        public bool IsGlobalProperty { get; set; }
        public bool IsPredefinedProperty { get; set; }
        public bool EvaluateReadOnly { get; set; }
        public string OnLoad { get; set; }
        public string Orientation { get; set; }
        public SetReadOnlyAction ReadOnlyAction { get; set; }

        public DataField(string namePrefix) : base(namePrefix)
        {
        }

        public override string BuildLayoutConstructor(int indent, Layout layout, Extension ext)
        {
            return BuildFieldConstructor("DataField", indent, layout, ext);
        }

        protected override Dictionary<string, string> BuildFieldConstructorDict(int indent, Layout layout, Extension ext)
        {
            // Every value is C# source text: strings go through EscapeForCSharpString, booleans
            // become lower-case true or false literals, and the model entries name members of a
            // context variable in the generated code.
            var d = new Dictionary<string, string>
            {
                {"Path", EscapeForCSharpString(Path)},
                {"Name", EscapeForCSharpString(Name)},
                {"Id", EscapeForCSharpString(Id)},
                {"Model", "context.EmptyModel"},
                {"PopulatedModel", "context.PopulatedModel"},
                {"MergeValues", "context.MergeValues"},
                {"IsInRecord", IsInRecord.ToString().ToLower()},
                {"IsGlobalProperty", IsGlobalProperty.ToString().ToLower()},
                {"EvaluateReadOnly", EvaluateReadOnly.ToString().ToLower()}
            };
            // Optional entries are added only when set, so an unset value gets no assignment at
            // all in the generated code.
            if (this.RecordTypePath != null)
                d.Add("RecordTypePath", EscapeForCSharpString(RecordTypePath));
            if (this.CssClass != null)
                d.Add("CssClass", EscapeForCSharpString(this.CssClass));
            if (this.Placeholder != null)
                d.Add("Placeholder", EscapeForCSharpString(this.Placeholder));
            if (this.Orientation != null)
                d.Add("Orientation", EscapeForCSharpString(this.Orientation));
            if (this.OnLoad != null)
                d.Add("OnLoad", EscapeForCSharpString(this.OnLoad));
            // The web action is written inline, one indent level deeper. The auto-complete and
            // drop-down list are referenced only by their ids, because their full objects are
            // registered separately through CalculateLayoutInformation.
            if (this.WebAction != null)
                d.Add("WebAction", this.WebAction.BuildLayoutConstructor(indent + 1, layout, ext));
            if (this.AutoComplete != null)
                d.Add("AutoCompleteId", EscapeForCSharpString(this.AutoComplete.Id));
            if (this.DropDownList != null)
                d.Add("DropDownListId", EscapeForCSharpString(this.DropDownList.InternalId));
            return d;
        }

        public override void CalculatePropertyName2PageMapping(Dictionary<Layout.PropertyToPageMappingKey, List<PageInfo>> mapping, int pageNo, FieldBase parentProperty = null)
        {
            // A field is keyed by its own name together with the enclosing field's name, so the
            // same name inside different lists stays separate.
            var key = new Layout.PropertyToPageMappingKey(this.Name, parentProperty?.Name);
            if (!mapping.ContainsKey(key))
                mapping.Add(key, new List<PageInfo>());
            // Each call appends one entry, so a field placed on pages 1 and 3 gets two PageInfo
            // items under one key.
            mapping[key].Add(new PageInfo(pageNo) { ParentPropertyName = parentProperty?.Name, IsGlobalProperty = IsGlobalProperty });
        }

        public override void CalculateLayoutInformation(LayoutInformation info, LayoutInformationContext context)
        {
            // A global property shown inside a record is registered under its own name only.
            string parentName = IsGlobalProperty ? null : this.ParentProperty?.Name;
            // Registers the field under every visibility expression of the elements around it on
            // this page.
            foreach (string expr in context.ContainingVisibilityExpressions)
                info.RegisterVisibilityForProperty(expr, this.Name, context.PageNo, parentName);

            // The null-conditional calls skip attachments that are not set.
            this.WebAction?.CalculateLayoutInformation(info, context);
            this.AutoComplete?.CalculateLayoutInformation(info, context);
            this.DropDownList?.CalculateLayoutInformation(info, context);
        }
    }
}
