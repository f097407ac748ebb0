/*
 * Describes a repeatable list field: it supplies the named values for its generated constructor,
 * records its name and its content's names in the property-to-page mapping, and registers
 * visibility conditions and an on-load handler per page. Content is treated as a child throughout.
 * Mapping passes this list as the parent of everything inside it. Layout information reuses the
 * caller's context, so the content inherits the same container conditions. Traversal yields the
 * list before descending into its content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.F2.UIRules.Utility;
using F2ExtensionGenerator.Base.Specification.Layouts;

namespace F2ExtensionGenerator.Base.Specification
{
    /// <summary>
    /// A repeatable list field whose records use Content as their layout.
    /// </summary>
    class ListField : FieldBase
    {
        public string RecordTitle { get; set; }
        /// <summary>
        /// The nullable flags are emitted as lowercase "true" or "false" when set, and as "null"
        /// otherwise; for example, true gives "True", which is lowered to "true".
        /// </summary>
        public bool? ShowDefaultRecords { get; set; }
        public bool? CollapseRecordsOnReturn { get; set; }
        public bool? DisableAddButton { get; set; }
        public bool? DisableDeleteButton { get; set; }
        public Button AddButton { get; set; }
        public Button DeleteButton { get; set; }
        public Button ShowButton { get; set; }
        public Button HideButton { get; set; }
        public Button ShowAllButton { get; set; }
        public Button HideAllButton { get; set; }
        /// <summary>
        /// When set, this becomes an on-load handler for the page the list is on.
        /// </summary>
        public string OnLoad { get; set; }
        /// <summary>
        /// Emitted as a single comma-joined string, and only when the array is non-empty.
        /// </summary>
        public string[] RecordVariables { get; set; }

        /// <summary>
        /// The prefix starts the generated paths; for example, prefix "data" and name "items" give
        /// Path "data.items" and RecordTypePath "data.items__TypeTemplate__".
        /// </summary>
        public ListField(string namePrefix) : base(namePrefix)
        {
        }

        /// <summary>
        /// May be null; generation then emits null, and the mapping, layout and traversal methods
        /// skip it.
        /// </summary>
        public InnerContent Content { get; set; }

        public override string BuildLayoutConstructor(int indent, Layout layout, Extension ext)
        {
            return BuildFieldConstructor("ListField", indent, layout, ext);
        }

        /// <summary>
        /// Values are finished C# source fragments keyed by the constructor's member names, so
        /// string values carry their own quotes.
        /// </summary>
        protected override Dictionary<string, string> BuildFieldConstructorDict(int indent, Layout layout, Extension ext)
        {
            // All six buttons are dereferenced, so each must be set before this runs or a
            // NullReferenceException follows.
            var d = new Dictionary<string, string>
            {
                {"Path", $"\"{NamePrefix}.{Name}\""},
                {"RecordTypePath", $"\"{NamePrefix}.{Name}__TypeTemplate__\""},
                {"Name", $"\"{Name}\""},
                {"Model", "context.EmptyModel"},
                {"PopulatedModel", "context.PopulatedModel"},
                {"MergeValues", "context.MergeValues"},
                {"RecordTitle", EscapeForCSharpString(RecordTitle)},

                {"AddButton", $"new Button({EscapeForCSharpString(this.AddButton.Text)}, {EscapeForCSharpString(this.AddButton.HelpText)})"},
                {"DeleteButton", $"new Button({EscapeForCSharpString(this.DeleteButton.Text)}, {EscapeForCSharpString(this.DeleteButton.HelpText)})"},
                {"ShowButton", $"new Button({EscapeForCSharpString(this.ShowButton.Text)}, {EscapeForCSharpString(this.ShowButton.HelpText)})"},
                {"HideButton", $"new Button({EscapeForCSharpString(this.HideButton.Text)}, {EscapeForCSharpString(this.HideButton.HelpText)})"},
                {"ShowAllButton", $"new Button({EscapeForCSharpString(this.ShowAllButton.Text)}, {EscapeForCSharpString(this.ShowAllButton.HelpText)})"},
                {"HideAllButton", $"new Button({EscapeForCSharpString(this.HideAllButton.Text)}, {EscapeForCSharpString(this.HideAllButton.HelpText)})"},

                { "ShowDefaultRecords", ShowDefaultRecords.HasValue ? ShowDefaultRecords.ToString().ToLower() : "null" },
                { "CollapseRecordsOnReturn", CollapseRecordsOnReturn.HasValue ? CollapseRecordsOnReturn.ToString().ToLower() : "null" },
                { "DisableAddButton", this.DisableAddButton.HasValue ? DisableAddButton.ToString().ToLower() : "null" },
                { "DisableDeleteButton", this.DisableDeleteButton.HasValue ? DisableDeleteButton.ToString().ToLower() : "null" }
            };

            // CssClass is added only when it is set, so the generated constructor otherwise leaves
            // it out.
            if (this.CssClass != null)
                d.Add("CssClass", EscapeForCSharpString(this.CssClass));

            // Names are joined with commas inside one string literal without escaping, e.g.
            // {"a","b"} becomes "a,b".
            if (RecordVariables != null && RecordVariables.Length > 0)
                d.Add("RecordVariables", $"\"{String.Join(",", RecordVariables)}\"");

            // Content is indented one level deeper than the list.
            d.Add("Content", this.Content != null ? this.Content.BuildLayoutConstructor(indent + 1, layout, ext) : "null");

            // The dictionary's entry order follows insertion, with Content always added last.
            return d;
        }

        public override void CalculatePropertyName2PageMapping(Dictionary<Layout.PropertyToPageMappingKey, List<PageInfo>> mapping, int pageNo, FieldBase parentProperty = null)
        {
            // Fields inside the list pass this list as parent, so a field name can map separately
            // inside and outside lists.
            var key = new Layout.PropertyToPageMappingKey(this.Name, (parentProperty == null) ? null : parentProperty.Name);

            // A list appearing on several pages appends another PageInfo to the same entry instead
            // of replacing it.
            if (mapping.ContainsKey(key))
                mapping[key].Add(new PageInfo(pageNo));
            else
                mapping.Add(key, new List<PageInfo>() { new PageInfo(pageNo) });

            // The parent passed to the content is always this list, whatever parent this list
            // received, so items in nested lists record only their innermost list.
            Content?.CalculatePropertyName2PageMapping(mapping, pageNo, this);
        }

        public override void CalculateLayoutInformation(LayoutInformation info, LayoutInformationContext context)
        {
            // The list itself is registered before its content, under the enclosing list's name if
            // it is nested.
            foreach (string expr in context.ContainingVisibilityExpressions)
                info.RegisterVisibilityForProperty(expr, this.Name, context.PageNo, ((IdentifierDefinition) this.ParentProperty)?.Name);

            // The same context is passed down without pushing anything, so the list adds no
            // visibility condition of its own for its content.
            Content?.CalculateLayoutInformation(info, context);

            // The handler is stored per page and carries the list name.
            if (this.OnLoad != null)
                info.RegisterListOnLoadHandler(context.PageNo, new PrivaVia.F2.SelfService.Common.DataTypes.ExtEventHandler(this.OnLoad, Name));
        }

        /// <summary>
        /// When the list itself does not match, the only result can come from Content; null means
        /// there is no match anywhere inside.
        /// </summary>
        public override object GetFirstElement<TType>()
        {
            if (typeof(TType) == this.GetType())
                return this;
            else if (Content != null)
                return Content.GetFirstElement<TType>();
            else
                return null;
        }

        /// <summary>
        /// Yields in pre-order: the list itself first, then the matches from its content in their
        /// own order.
        /// </summary>
        public override IEnumerable<TType> GetNextElement<TType>()
        {
            if (typeof(TType) == this.GetType())
                yield return this as TType;

            if (Content != null)
            {
                foreach (var next in Content.GetNextElement<TType>())
                    yield return next;
            }
        }
        /// <summary>
        /// Asking for a base type such as FieldBase yields this list and then every matching
        /// element inside its content.
        /// </summary>
        public override IEnumerable<TType> GetNextElementWithInheritance<TType>()
        {
            if (this is TType)
                yield return this as TType;

            if (Content != null)
            {
                foreach (var next in Content.GetNextElementWithInheritance<TType>())
                    yield return next;
            }
        }
    }
}
