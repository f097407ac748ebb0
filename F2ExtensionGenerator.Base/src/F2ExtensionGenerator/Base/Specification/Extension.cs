/*
 * Holds the parsed form of one extension and answers identifier questions from the parser and the
 * generators. Lookups go through a stack of declaration scopes: the constructor pushes a root
 * scope, PushScope and PopScope bracket nested ones, and IdentifierScope always reads the
 * innermost. Layout action items, validator lists and variable dependencies are computed on demand
 * from Layout, the validator lists and the current scope. Nothing is cached, so each call reflects
 * their state at that moment. Subclasses implement the abstract Create methods; the protected
 * overloads stamp the extension's name, title and web settings onto the merge data and write each
 * file to a path under Configuration's directories.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using PrivaVia.F2.UIRules.Utility;
using F2ExtensionGenerator.Base.Specification.ExternalValidators;
using F2ExtensionGenerator.Base.Specification.InternalValidators;
using F2ExtensionGenerator.Base.Specification.Layouts;
using F2ExtensionGenerator.Base.Specification.Properties;
using RecordType = F2ExtensionGenerator.Base.Specification.Types.RecordType;
using SpecificationVariable = F2ExtensionGenerator.Base.Specification.Variables.Variable;

namespace F2ExtensionGenerator.Base.Specification
{
    /// <summary>
    /// A parsed self-service extension: its identifiers, layout, validators and web settings,
    /// and the code files generated from them through the templates.
    /// </summary>
    public abstract class Extension : IExtensionIdentifierInfo
    {
        /// <summary>
        /// The innermost scope sits on top. The constructor pushes the root scope, so after
        /// balanced PushScope and PopScope pairs, lookups fall back to the root declarations.
        /// </summary>
        private readonly Stack<ExtensionIdentifierDeclarations> _scopes = new Stack<ExtensionIdentifierDeclarations>();

        public GeneratorConfiguration Configuration { get; private set; }
        public string ExtensionName { get; private set; }
        public string ExtensionTitle { get; set; }
        public ExtensionErrorHandler ErrorHandler { get; private set; }

        /// <summary>
        /// Stack.Peek throws InvalidOperationException when the stack is empty.
        /// </summary>
        public ExtensionIdentifierDeclarations IdentifierScope => _scopes.Peek();

        public Layout Layout { get; set; }
        public LayoutInformation LayoutDetails { get; set; }
        public WebInformation Web { get; set; }
        public LoginInformation Login { get; set; }
        public List<Language> Languages { get; set; }
        public List<InlineValidator> InlineValidators { get; set; } = new List<InlineValidator>();
        public ExternalValidatorList ExternalValidators { get; set; } = new ExternalValidatorList();

        protected Extension(GeneratorConfiguration configuration, string extensionName, ExtensionErrorHandler errorHandler)
        {
            Configuration = configuration;
            ExtensionName = extensionName;
            // When no handler is passed, one is created whose collect-all flag comes from the
            // configuration. The flag defaults to false when the configuration or the flag is
            // null.
            ErrorHandler = errorHandler ?? new ExtensionErrorHandler(configuration?.CollectAllErrors ?? false);
            _scopes.Push(new ExtensionIdentifierDeclarations(ErrorHandler));
        }

        /// <summary>
        /// Opens a scope whose declarations (e.g. a promoted list's record members) are dropped again
        /// by PopScope.
        /// </summary>
        public void PushScope()
        {
            // The new scope is derived from the current innermost one through CreateNewScope, and
            // then becomes the innermost scope itself.
            _scopes.Push(IdentifierScope.CreateNewScope());
        }

        public void PopScope()
        {
            _scopes.Pop();
        }

        /// <summary>
        /// When a record type is given, the name is looked up among that type's members instead of
        /// in the current scope. IsLocalVariable follows the same rule.
        /// </summary>
        public bool IsLocalProperty(string id, RecordType recordType = null)
        {
            return recordType != null ? recordType.IsProperty(id) : IdentifierScope.IsProperty(id);
        }

        public bool IsLocalVariable(string id, RecordType recordType = null)
        {
            return recordType != null ? recordType.IsVariable(id) : IdentifierScope.IsVariable(id);
        }

        public bool IsLayout(string id)
        {
            // The full list of layout action items is rebuilt on every call, so each check walks
            // all pages.
            return AllLayoutActionItems.Any(a => a.ActionItem.Name == id);
        }

        public bool IsExternalValidator(string id)
        {
            // A null validator list counts as having no validators. IsInlineValidator treats its
            // own list the same way.
            return ExternalValidators != null && ExternalValidators.Any(v => v.Name == id);
        }

        public bool IsInlineValidator(string id)
        {
            return InlineValidators != null && InlineValidators.Any(v => v.ValidatorName == id);
        }

        public bool IsValidator(string id)
        {
            return IsExternalValidator(id) || IsInlineValidator(id);
        }

        public IEnumerable<string> ValidatorNameOverlap()
        {
            // Reports each name that occurs more than once, whether within one list or across
            // both. For example, inline A, B with external B, C yields B, and inline A, A yields
            // A. The result is materialized, so later changes to the lists do not alter it.
            return (InlineValidators ?? new List<InlineValidator>()).Select(v => v.ValidatorName)
                .Concat((ExternalValidators ?? new ExternalValidatorList()).Select(v => v.Name))
                .GroupBy(n => n)
                .Where(g => g.Count() > 1)
                .Select(g => g.Key)
                .ToList();
        }

        /// <summary>
        /// Every layout element with actions (panels, rows, cells, texts, images ...), with the list
        /// property whose record layout holds it.
        /// </summary>
        public IEnumerable<ActionItemResult> AllLayoutActionItems
        {
            get
            {
                // With no layout yet, the result is empty rather than an exception.
                if (Layout == null)
                    return Enumerable.Empty<ActionItemResult>();
                // Pages without content are skipped. The parent is the element's ParentProperty
                // only when that property is a ListProperty; items outside a list, or not derived
                // from Layouts.Base, get null.
                return Layout.Pages
                    .Where(p => p.Content != null)
                    .SelectMany(p => p.Content.GetNextElementWithInheritance<IActionItem>())
                    .Select(i => new ActionItemResult((i as Layouts.Base)?.ParentProperty as ListProperty, i))
                    .ToList();
            }
        }

        /// <summary>
        /// The extension's inline validators, then those of each list property's record type with
        /// that list as parent.
        /// </summary>
        public IEnumerable<ActionItemResult> AllInlineValidationActionItems
        {
            get
            {
                // Record validators come from the list properties that the current IdentifierScope
                // reports. Each is paired with its list so the generator knows whose records run
                // it.
                return (InlineValidators ?? new List<InlineValidator>()).Select(v => new ActionItemResult(null, v))
                    .Concat(IdentifierScope.Properties.OfType<ListProperty>()
                        .SelectMany(l => l.MyRecordType.InlineValidators.Select(v => new ActionItemResult(l, v))))
                    .ToList();
            }
        }

        /// <summary>
        /// The identifiers an action depends on, where each variable it reads also brings the
        /// identifiers of the expression that computes it (a variable is read through once).
        /// </summary>
        public IList<Identifier> ExpandActionVariableDependencies(Actions.Action action)
        {
            var result = new List<Identifier>();
            var expanded = new HashSet<string>();
            // This is a breadth-first walk, seeded with the action's own dependencies.
            var pending = new Queue<Identifier>(action.GetExpressionDependencyIdentifiers());
            while (pending.Count > 0)
            {
                var identifier = pending.Dequeue();
                // Every dequeued identifier is kept, including repeats, so the result can name the
                // same identifier several times.
                result.Add(identifier);
                // A variable is expanded only the first time its name is met; the set stops
                // endless loops when variables refer to each other. Trace: an action reading v1
                // and p, with v1 computed from p and q, yields v1, p, p, q.
                if (IdentifierScope.IsVariable(identifier.Id) && expanded.Add(identifier.Id)
                    && IdentifierScope.GetVariable(identifier.Id) is SpecificationVariable variable)
                {
                    foreach (var variableAction in variable.Actions)
                        foreach (var dependency in variableAction.GetExpressionDependencyIdentifiers())
                            pending.Enqueue(dependency);
                }
            }
            return result;
        }

        /// <summary>
        /// The body of the page builder that lists, per page number, the external validations run
        /// when the page is left.
        /// </summary>
        protected string BuildExternalValidationsForPageBuilder(Layout layout)
        {
            // The C# statements are built as text, keyed by each page's zero-based position in
            // layout.Pages.
            var sb = new StringBuilder();
            sb.AppendLine("var result = new Dictionary<int, ExternalValidationsInformation>();");
            if (layout != null)
            {
                for (int i = 0; i < layout.Pages.Count; i++)
                {
                    var validations = layout.Pages[i].ExternalValidations;
                    // A page without external validations gets no dictionary entry.
                    if (validations == null || validations.Count == 0)
                        continue;
                    // For example, page 0 with validator V and no list name yields result[0] with
                    // new ExternalValidation("V", null). A null value is written as the literal
                    // null through EscapeForCSharpString.
                    sb.AppendLine("      result[" + i + "] = new ExternalValidationsInformation { ExternalValidations = new List<ExternalValidation> { " +
                        string.Join(", ", validations.Select(v => "new ExternalValidation(" + EscapeForCSharpString(v.Name) + ", " + EscapeForCSharpString(v.ListName) + ")")) + " } };");
                }
            }
            // No line break follows the final statement.
            sb.Append("      return result;");
            return sb.ToString();
        }

        protected static string EscapeForCSharpString(string s) => Layouts.Base.EscapeForCSharpString(s);

        /// <summary>
        /// Each path joins a configured directory with ExtensionName. For an extension named Foo,
        /// FooModel.cs and FooExtensionModel.cs go in the common directory, and Foo.cs plus
        /// FooProcessInformation.cs and .resources go in the web directory.
        /// </summary>
        public string BasicModelFilename => Path.Combine(Configuration.CommonSourceDirectory, ExtensionName + "Model.cs");
        public string BasicExtensionModelFilename => Path.Combine(Configuration.CommonSourceDirectory, ExtensionName + "ExtensionModel.cs");
        public string MvcModelFilename => Path.Combine(Configuration.WebSourceDirectory, ExtensionName + ".cs");
        public string MvcProcessInformationFilename => Path.Combine(Configuration.WebSourceDirectory, ExtensionName + "ProcessInformation.cs");
        public string MvcProcessInformationResourceFilename => Path.Combine(Configuration.WebSourceDirectory, ExtensionName + "ProcessInformation.resources");

        /// <summary>
        /// Each subclass implements these; the protected overloads with the same names take merge
        /// data and a template name.
        /// </summary>
        public abstract string CreateBasicModel();
        public abstract string CreateBasicExtensionModel();
        public abstract string CreateMvcModel();
        public abstract string CreateMvcProcessInformation();
        public abstract void CreateMvcProcessInformationResources();

        /// <summary>
        /// The template helpers fill in the extension's names and write the file the compiler
        /// expects; each returns the file name.
        /// </summary>
        protected string CreateBasicModel(ModelMergeData data, string templateName)
        {
            // This overwrites any ExtensionName already on the data. The other helpers do the
            // same, and the process-information helper also copies the title and Web.
            data.ExtensionName = ExtensionName;
            return TemplateHelper.MergeAndWriteToFile(BasicModelFilename, templateName, data);
        }

        protected string CreateBasicExtensionModel(ExtensionModelMergeData data, string templateName)
        {
            data.ExtensionName = ExtensionName;
            data.ExtensionTitle = ExtensionTitle;
            return TemplateHelper.MergeAndWriteToFile(BasicExtensionModelFilename, templateName, data);
        }

        protected string CreateMvcModel(MvcModelMergeData data, string templateName)
        {
            data.ExtensionName = ExtensionName;
            return TemplateHelper.MergeAndWriteToFile(MvcModelFilename, templateName, data);
        }

        protected string CreateMvcProcessInformation(MvcProcessInformationMergeData data, string templateName)
        {
            data.ExtensionName = ExtensionName;
            data.ExtensionTitle = ExtensionTitle;
            data.Web = Web;
            return TemplateHelper.MergeAndWriteToFile(MvcProcessInformationFilename, templateName, data);
        }
    }
}
