/*
 * Describes one property of a self-service form and renders the C# pieces generated for it: the
 * model property with its attributes, a display property, and a default-value statement for
 * drafts. Subclasses set the CLR type name through the base constructor and can override
 * CreateInitializer, whose text CreateBasicProperty appends after the auto-property. Actions are
 * reachable directly and through IActionItem, and both routes use the same ActionList.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PrivaVia.F2.UIRules.Utility.Types;
using F2ExtensionGenerator.Base.Specification.Actions;
using F2ExtensionGenerator.Base.Specification.DisplayTypes;
using F2ExtensionGenerator.Base.Specification.Validations;
using Action = F2ExtensionGenerator.Base.Specification.Actions.Action;

namespace F2ExtensionGenerator.Base.Specification.Properties
{
    /// <summary>
    /// A property of a self-service form: its type, title, display, validations and actions, and
    /// the C# model property generated for it.
    /// </summary>
    public abstract class Property : PrivaVia.F2.UIRules.Utility.Property, IActionItem
    {
        public IExtensionIdentifierInfo IdentifierInfo { get; private set; }
        public string Title { get; set; }
        public string ClrTypeName { get; protected set; }
        public string DefaultValue { get; protected set; }
        public string RecordName { get; protected set; }
        public DisplayType DisplayType { get; set; }
        public bool HasValueWhenHidden { get; set; }
        public bool AllowExternalDefaultValue { get; set; }
        public ValidationList Validations { get; set; } = new ValidationList();
        public ActionList Actions { get; set; } = new ActionList();
        public string Description { get; set; }
        public string ToolTip { get; set; }
        public bool IsPredefinedProperty { get; set; }
        public bool ExcludeFromSubmissionService { get; set; }

        protected Property(IExtensionIdentifierInfo identifierInfo, string name, string title, ExpressionType type,
            string clrTypeName, string defaultValue, string recordName, bool isConstant)
            : base(name, type, isConstant)
        {
            IdentifierInfo = identifierInfo;
            // A null or empty title falls back to the property name.
            Title = !string.IsNullOrEmpty(title) ? title : name;
            ClrTypeName = clrTypeName;
            DefaultValue = defaultValue;
            RecordName = recordName;
        }

        /// <summary>
        /// These explicit interface members forward to the base Name and to Actions, so actions
        /// added through IActionItem land in the same list.
        /// </summary>
        string IActionItem.Name => Name;

        IEnumerable<Action> IActionItem.Actions => Actions;

        void IActionItem.AddAction(Action a) => Actions.Add(a);

        /// <summary>
        /// The C# model property: display name, UI hint, validation attributes and an
        /// auto-property of the CLR type.
        /// </summary>
        public virtual string CreateBasicProperty(List<PageInfo> pages, IEnumerable<string> relatedVisiblePages)
        {
            var sb = new StringBuilder();
            // Each attribute starts on a new line indented four spaces, matching the member lines
            // that the model template receives.
            sb.Append("\r\n    [DisplayName(" + EscapeForCSharpString(Title) + ")]");
            if (DisplayType != null)
                sb.Append("\r\n    [UIHint(\"" + DisplayType.UIHint + "\")]");
            // A null Validations list adds no attributes.
            foreach (var validation in Validations ?? Enumerable.Empty<Validation>())
            {
                var attributes = validation.CreateMvcAttributes(this, pages);
                // Validations that produce no attribute text are skipped, and the others are
                // trimmed so that each one takes a single line.
                if (!string.IsNullOrEmpty(attributes))
                    sb.Append("\r\n    " + attributes.Trim());
            }
            // For example, ClrTypeName "int" and Name "Age" give "public int Age { get; set; }".
            // ListProperty and SetProperty append " = new …();".
            sb.Append("\r\n    public " + ClrTypeName + " " + Name + " { get; set; }" + CreateInitializer());
            return sb.ToString();
        }

        protected virtual string CreateInitializer() => "";

        public string CreateDisplayProperty(string extensionName) => new CSharpDisplayProperty(Name, Type).CreateDisplayProperty(extensionName);

        /// <summary>
        /// The statement adding this property's default to "defaultDraftValues", or null when it
        /// has no default.
        /// </summary>
        public virtual string CreateDefaultDraftValuesInitializer(IExtensionIdentifierInfo identifierInfo, string prefix)
        {
            // Null or empty defaults return null, so the caller gets no statement for this
            // property.
            if (string.IsNullOrEmpty(DefaultValue)) return null;
            // The key is the prefix followed by the name, so prefix "Rec." with Name "Age" gives
            // defaultDraftValues["Rec.Age"]. The value is emitted as an escaped string literal.
            return "defaultDraftValues[\"" + prefix + Name + "\"] = " + EscapeForCSharpString(DefaultValue) + ";";
        }

        /// <summary>
        /// The C# literal of the default value of a type, as the generated getters return it.
        /// </summary>
        public static string GetDefaultStringFromType(ExpressionType type)
        {
            // Only Bool and TimeSpan have non-null literals; every other base type, numbers
            // included, gives "null".
            switch (type.BaseType)
            {
                case ExpressionType.TypeId.Bool: return "false";
                case ExpressionType.TypeId.TimeSpan: return "TimeSpan.Zero";
                default: return "null";
            }
        }

        /// <summary>
        /// Delegates to the layout helper, so properties and layouts escape strings the same way.
        /// </summary>
        protected static string EscapeForCSharpString(string s) => Layouts.Base.EscapeForCSharpString(s);
    }
}
