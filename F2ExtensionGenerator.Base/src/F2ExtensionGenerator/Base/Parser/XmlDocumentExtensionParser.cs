/*
 * Turns an extension's XML definition into a SubmissionExtension model, pulling in shared type
 * files, declaring identifiers, parsing each section and deriving layout and visibility data.
 * Shared type files are loaded once per parser and cached in AllUsings, then resolved recursively
 * so that a file's dependencies come before the file itself. The protected Parse overloads run in
 * a fixed order: load with schema validation, bind the "x" namespace prefix, build the model
 * section by section, then run cross-checks. The last stage attaches SetVisibleAction expressions
 * from pages, layouts and parent lists to properties. NSMgr is shared state that later XPath
 * queries depend on, so it must be set before any section is parsed.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml;
using System.Xml.Schema;

using PrivaVia.Linq;
using PrivaVia.StringUtility;

using PrivaVia.Utility;
using PrivaVia.Utility.XmlExtensions;
using PrivaVia.Functional;
using PrivaVia.Utility.StringExtensions;
using Resources = PrivaVia.F2.SelfService.Common.Resources;

using PrivaVia.F2.SelfService.Common;
using PrivaVia.F2.UIRules.Utility;
using CuttingEdge.Conditions;
using F2ExtensionGenerator.Base.Specification;

using F2ExtensionGenerator.Base.Specification.DisplayTypes;
using F2ExtensionGenerator.Base.Specification.InternalValidators;
using F2ExtensionGenerator.Base.Specification.Layouts;

using F2ExtensionGenerator.Base.Specification.Properties;
using F2ExtensionGenerator.Base.Specification.Resources;
using F2ExtensionGenerator.Base.Specification.Types;
using F2ExtensionGenerator.Base.Specification.Variables;

using Property = F2ExtensionGenerator.Base.Specification.Properties.Property;
using ExpressionType = PrivaVia.F2.UIRules.Utility.Types.ExpressionType;
using F2ExtensionGenerator.Base.Specification.Actions;
using F2ExtensionGenerator.Base.Specification.Validations;

using Validators = F2ExtensionGenerator.Base.Specification.Validations;

using log4net;

using System.Xml.XPath;

namespace F2ExtensionGenerator.Base.Parser
{
    public partial class XmlDocumentExtensionParser : ExtensionParser, IExtensionParser
    {
        /// <summary>
        /// Counters start at zero for each parser instance; they are not used in this part of the
        /// class.
        /// </summary>
        private int DropDownListIdCounter = 0;
        private int DropDownOutputIdCounter = 0;
        private int DropDownTitleIdCounter = 0;

        /// <summary>
        /// Cache of parsed shared type files keyed by the name given in a Usings/Types element,
        /// filled by ParseTypesFile and read by CollectSharedDefs.
        /// </summary>
        private Dictionary<string, Using> AllUsings = new Dictionary<string, Using>();
        private Dictionary<string, string> UsingFileNames = new Dictionary<string, string>();

        public XmlDocumentExtensionParser(GeneratorConfiguration cfg)
            : base(cfg)
        {
        }

        /// <summary>
        /// Depth-first walk over shared type files, returning names in dependency order with the
        /// requested name last. For example, if A uses B and B uses C, CollectSharedDefs("A")
        /// yields [C, B, A]. toExclude is shared across the whole recursion, so a name already
        /// visited returns nothing, which stops cycles and repeats.
        /// </summary>
        public List<string> CollectSharedDefs(string toCollect, XmlReaderSettings xmlReaderSettings, HashSet<string> toExclude = null)
        {
            // A fresh set is created only at the top-level call; recursive calls pass the same set
            // down.
            toExclude = toExclude ?? new HashSet<string>();

            if(toExclude.Contains(toCollect)) return new List<string>();

            // Each file is read from disk at most once per parser instance; later calls reuse the
            // cached Using.
            if(!AllUsings.ContainsKey(toCollect))
            {
                ParseTypesFile(toCollect, xmlReaderSettings);
            }

            // The name is marked as visited before its children are walked, so a child that refers
            // back to it returns an empty list instead of recursing forever.
            toExclude.Add(toCollect);

            var using_ = AllUsings[toCollect];
            // Children's results are concatenated in the order they are listed, and the current
            // name is appended after them. The null-conditional chain can yield null when there
            // are no nested usings, and that value goes through DefaultEmpty before Append.
            return
                (using_?.UsingsInUsings?.SelectMany(v => CollectSharedDefs(v, xmlReaderSettings, toExclude))
                ).DefaultEmpty()
                .Append(toCollect)
                .ToList();
        }

        private void ParseTypesFile(string toCollect, XmlReaderSettings xmlReaderSettings)
        {
            // A using name maps to "<name>.Types.xml" in the configured base directory.
            var typesFileName = Path.Combine(Configuration.BaseDirectory, toCollect + ".Types.xml");

            var typesXml = new XmlDocument();
            try
            {
                using(var reader = XmlReader.Create(typesFileName, xmlReaderSettings))
                {
                    typesXml.Load(reader);
                }
            }
            catch(XmlSchemaValidationException validationException)
            {
                // Schema errors are rethrown with the file path and line number; argument {1} is
                // the path and {0} is the line. Other load failures, such as a missing file, are
                // not caught here.
                throw new Specification.ParserException(validationException.Message, string.Format("File {1}, Line {0}",
                    validationException.LineNumber,
                    typesFileName));
            }

            var usingsInUsings = new List<string>();

            // Collects the names of further type files that this file itself depends on, in
            // document order.
            ForeachElementInXPath(typesXml, "//TypesDefinition/Usings/Types", valueElement =>
            {
                            var name = valueElement.InnerText;

                            usingsInUsings.Add(name);
            });

            AllUsings[toCollect] = new Using(toCollect, typesXml, usingsInUsings);
            UsingFileNames[toCollect] = typesFileName;
        }

        /// <summary>
        /// Reads the extension's own Usings/Types names and expands each one into its full
        /// dependency chain.
        /// </summary>
        private List<string> GetUsings(XmlDocument extensionXml, XmlReaderSettings xmlReaderSettings)
        {
            var usingNames = new List<string>();
            ForeachElementInXPath(extensionXml, "//x:F2Extension/x:Usings/x:Types", valueElement =>
            {
                var name = valueElement.InnerText;
                usingNames.Add(name);
            });


            // Each name gets its own exclusion set, so shared dependencies can appear more than
            // once; Distinct keeps the first occurrence. For example, if X and Y both use C, the
            // result goes from [C, X, C, Y] to [C, X, Y], and dependencies still come before their
            // users.
            return 
                    usingNames.SelectMany(k => CollectSharedDefs(k, xmlReaderSettings))
                              .Distinct()
                              .ToList();
        }

        public Extension Parse(string filename, XmlReaderSettings xmlReaderSettings)
        {
            // The extension name comes from the file name on disk rather than from the argument's
            // spelling, and it is later checked as a C# identifier.
            var filepath = Path.Combine(Configuration.BaseDirectory, filename);
            var extName = GetFilenameAsItIsOnDisc(filepath);
            return Parse(settings => XmlReader.Create(filepath, settings), extName, xmlReaderSettings);
        }

        public SubmissionExtension ParseFromString(string xml, string extName, XmlReaderSettings xmlReaderSettings)
        {
            // The reader factory is invoked inside this using block, so the StringReader is still
            // open while the document loads.
            using(var reader = new StringReader(xml))
            {
                return Parse(settings => XmlReader.Create(reader, settings), extName, xmlReaderSettings);
            }
        }

        /// <summary>
        /// Loads the document through the supplied factory, then builds the model and runs the
        /// checks that need the whole model.
        /// </summary>
        protected SubmissionExtension Parse(Func<XmlReaderSettings, XmlReader> readerSource, string extensionName, XmlReaderSettings xmlReaderSettings)
        {
            var xmlDoc = new XmlDocument();
            try
            {
                using(var reader = readerSource(xmlReaderSettings))
                {
                    xmlDoc.Load(reader);
                }
            }
            catch(XmlSchemaValidationException validationException)
            {
                // Only the line number is reported here, because the source may be a string rather
                // than a file.
                throw new Specification.ParserException(validationException.Message, string.Format("Line {0}", validationException.LineNumber));
            }

            // NSMgr has to be bound to the extension schema namespace before the model is built,
            // because every XPath query with the "x" prefix resolves through it.
            NSMgr = new XmlNamespaceManager(xmlDoc.NameTable);
            NSMgr.AddNamespace("x", "http://privavia.com/f2extension-generator/schema/");
            var ext = Parse(xmlDoc, extensionName, xmlReaderSettings);

            // These checks run after the full model exists because they can refer to properties,
            // replies and actions from any section.
            ExtensionValidator.ValidateExpressions(ext);
            ExtensionValidator.ValidateSenderContactProperties(ext);
            ExtensionValidator.ValidateReplies(ext);
            ExtensionValidator.ValidateWebActions(ext);

            // Built from the names of the data and list fields on the last layout page, together
            // with the parsed products, so it relies on Layout and Products being set.
            ext.LastPageCanModifyProductExpression = GenerateLastPageCanModifyProductExpression(ext, ext.Layout.Pages.Last().GetAllDataFieldOrListField().Select(f => f.Name) ?? new string[] { }, ext.Products);

            return ext;
        }

        /// <summary>
        /// Builds the model in dependency order: types, then resources, properties and variables
        /// are declared into IdentifierScope before validators, layout and later steps that resolve
        /// names against it.
        /// </summary>
        protected SubmissionExtension Parse(XmlDocument extensionXml, string extensionName, XmlReaderSettings xmlReaderSettings)
        {
            // The extension name becomes a class name, so it must be a valid identifier; for
            // example, a name containing a dash is reported here.
            if(!CodeGenerator.IsValidLanguageIndependentIdentifier(extensionName))
                ErrorHandler.handleError("Invalid filename '" + extensionName + ".config'. The filename must follow the same rules as the names of C# classes.");

            var ext = new SubmissionExtension(Configuration, extensionName, ErrorHandler);
            ext.Web = ParseWebInformation(extensionXml);
            ext.F2 = ParseF2Information(extensionXml);
            // Policies are parsed early but assigned to ext further down.
            var policies = ParseContentSecurityPolicy(extensionXml, "//x:F2Extension/x:ContentSecurityPolicy/*", ext);            

            var usings = GetUsings(extensionXml, xmlReaderSettings);

            if(usings.Count() > 0)
            {
                // Shared type files use a different namespace, so the "x" prefix is rebound to it
                // while they are parsed, on a new manager built from this document's name table.
                NSMgr = new XmlNamespaceManager(extensionXml.NameTable);
                NSMgr.AddNamespace("x", Constants.SharedTypesNamespace);


                // Usings are parsed in dependency order, so a type is defined before any type that
                // refers to it.
                foreach(var u in usings)
                {
                    ParseUsingTypes(u, ext);
                }

                // Binds "x" back to the extension namespace so the queries that follow match the
                // extension's own elements.
                NSMgr.AddNamespace("x", "http://privavia.com/f2extension-generator/schema/");
            }

            // Local types are parsed after the shared ones, so they can refer to shared types.
            ParseTypes(extensionXml, ext);
            var resources = ParseResources(extensionXml, "//x:F2Extension/x:Resources/*", ext);

            // Resources are exposed as variables, so expressions can refer to them by name.
            foreach(var r in resources)
                ext.IdentifierScope.DeclareVariable(r.AsVariable());

            var properties = ParseProperties(extensionXml, "//x:F2Extension/x:Properties/x:Property", ext);
            foreach(var p in properties)
                ext.IdentifierScope.DeclareProperty(p);

            var variables = ParseVariables(extensionXml, "//x:F2Extension/x:Variables/x:Variable", ext);
            foreach(var v in variables)
                ext.IdentifierScope.DeclareVariable(v);

            // Which extra identifiers are predefined depends only on whether a Login element is
            // present.
            AddExtraPredefinedIdentifiers(ext, extensionXml.SelectSingleElement("//x:F2Extension/x:Login", NSMgr) != null);

            ext.ExtensionTitle = GetOptionalSingleNodeInnerText(extensionXml, "/x:F2Extension/x:Title", "");

            ext.InlineValidators = ParseInlineValidators(extensionXml, ext);

            ext.ExternalValidators = ParseExternalValidators(extensionXml, "//x:F2Extension/x:Validators/x:Validator");

            // Duplicate names are reported before the inline validators are validated and given
            // actions.
            CheckValidatorOverlap(ext);

            ExtensionValidator.ValidateVariables(ext);
            ExtensionValidator.ValidateInlineValidators(ext);

            // This comes after validation, so actions are only attached to validators that passed
            // the checks.
            AddActionsToInlineValidators(ext);

            ext.Policies = policies;
            ext.Scripts = ParseScriptsOrStyles(extensionXml, "//x:F2Extension/x:Scripts/x:Script", ext);
            ext.Styles = ParseScriptsOrStyles(extensionXml, "//x:F2Extension/x:Styles/x:Style", ext);

            ext.Resources = resources;

            ext.GeoPositions = ParseGeoPositions(extensionXml);

            ext.Contact = ParseContact(extensionXml);
            ext.ContactProperties = ParseContactProperties(extensionXml);

            ext.Layout = ParseLayout(extensionXml, ext);
            ext.Login = ParseLoginInformation(extensionXml, ext);
            ext.Signature = ParseSignatureInformation(extensionXml);
            ext.Languages = ParseLanguages(extensionXml);
            ext.Payment = ParsePaymentInformation(extensionXml);
            ext.Products = ParseProducts(extensionXml, "//x:F2Extension/x:Products/x:Product", ext);
            ext.ReplyInfo = ParseReply(extensionXml);

            // Runs before layout calculation; Title, at least one property, Web and Web.PageTitle
            // must be present.
            CheckRequiredElements(ext);

            bool hasGeoPanel = ext.GeoPositions != null;
            bool hasLayout = ext.Layout.Pages.Count > 0;

            // With no pages defined, a layout is built from all declared properties, and it
            // includes a geo panel when GeoPositions was given.
            if(!hasLayout) ext.Layout = BuildDefaultLayout(ext.IdentifierScope.Properties.Cast<Property>(), hasGeoPanel);

            // The steps below depend on each other: layout details supply the page numbers, the
            // name-to-page mapping is used by the visibility step, and the signature check reads
            // SignaturePageNo.
            CalculateLayoutDetails(ext);
            CalculatePropertyNameToPageMapping(ext);
            CheckSignatureConfiguration(ext);
            AddSummaryPageNumber(ext);

            // Runs last, because it needs LayoutDetails, PropertyName2PageMapping and the page
            // numbers set above.
            RegisterLayoutVisibilityToProperties(ext);
            return ext;
        }

        private void CheckValidatorOverlap(Extension ext)
        {
            // Reports every name that is used more than once, in a single message.
            var overlappingValidators = ext.ValidatorNameOverlap();
            if(overlappingValidators.Any())
                ErrorHandler.handleError("There are multiple validators with the same name: ('" + String.Join("', '", overlappingValidators) + "')");
        }

        private void CheckRequiredElements(SubmissionExtension ext)
        {
            // For example, an empty Title element fails here as well as a missing one.
            Condition.Requires(ext.ExtensionTitle, "x:F2Extension/x:Title").IsNotNull().IsNotEmpty();

            if(ext.IdentifierScope.Properties.Count() == 0) ErrorHandler.handleException(new ArgumentException("No properties found"));

            if(ext.Web == null) ErrorHandler.handleException(new ArgumentException("No web element found"));

            Condition.Requires(ext.Web.PageTitle, "x:Web/x:PageTitle").IsNotNull().IsNotEmpty();
        }

        private void CalculateLayoutDetails(SubmissionExtension ext)
        {
            // Copies the calculated page numbers as text into the geo and signature models,
            // writing the literal "null" when no such panel is on any page.
            ext.LayoutDetails = ext.Layout.CalculateLayoutInformation(ext);

            if(ext.GeoPositions != null)
                ext.GeoPositions.PageNo = ext.LayoutDetails.GeoPageNo.HasValue ? ext.LayoutDetails.GeoPageNo.ToString() : "null";

            if(ext.Signature != null)
                ext.Signature.PageNo = ext.LayoutDetails.SignaturePageNo.HasValue ? ext.LayoutDetails.SignaturePageNo.ToString() : "null";

        }

        /// <summary>
        /// Fills ext.PropertyName2PageMapping page by page, passing the zero-based page index.
        /// </summary>
        private void CalculatePropertyNameToPageMapping(SubmissionExtension ext)
        {
            for(int i = 0; i < ext.Layout.Pages.Count; i++)
            {
                // Errors are caught per page, so one bad page does not stop later pages from being
                // mapped unless the handler itself throws.
                try
                {
                    ext.Layout.Pages[i].CalculatePropertyName2PageMapping(ext.PropertyName2PageMapping, i);
                }
                catch(Specification.ParserException ex)
                {
                    ErrorHandler.handleException(ex);
                }
            }
        }

        private void CheckSignatureConfiguration(SubmissionExtension ext)
        {
            // A signature needs a login configuration, and a signature panel in the layout needs a
            // signature configuration.
            if(ext.Signature != null && ext.Login == null)
                ErrorHandler.handleError("Cannot use Signature without a Login configuration element.");

            if(ext.Signature == null && ext.LayoutDetails.SignaturePageNo.HasValue)
                ErrorHandler.handleError("Cannot use SignaturePanel without a signature configuration element.");
        }

        /// <summary>
        /// Top-level properties get both layout and page visibility. The geo panel gets the same
        /// with isModifyingAction false. Properties inside list records get layout visibility
        /// scoped to their list and inherit the list's own visibility condition. After all
        /// expressions are collected, each SetVisibleAction combines them with its parent property.
        /// </summary>
        private void RegisterLayoutVisibilityToProperties(SubmissionExtension ext)
        {
            foreach(Property p in ext.IdentifierScope.Properties.Cast<Property>())
            {
                AddLayoutVisibilityExpressions(ext, p);
                AddPageVisibilityExpressions(ext, p);
            }

            AddLayoutVisibilityExpressions(ext, ext.LayoutDetails.GeoPanel, false);
            AddPageVisibilityExpressions(ext, ext.LayoutDetails.GeoPanel, false);

            // Page visibility for list members is handled per list by
            // AddPageVisibilityExpressionsToListProperties, not per record property.
            foreach(ListProperty list in ext.IdentifierScope.Properties.OfType<ListProperty>())
            {
                foreach(Property p in list.MyRecordType.Properties)
                {
                    AddLayoutVisibilityExpressions(ext, p, list);
                    AddListVisibilityExpressions(ext, p, list);
                }

                AddPageVisibilityExpressionsToListProperties(ext, list);
            }

            // This must follow every Add call above so that each action sees all the expressions
            // added to it.
            foreach(var item in ext.AllActionItems)
            {
                foreach(var setVisibleAction in item.ActionItem.Actions.OfType<SetVisibleAction>())
                {
                    setVisibleAction.ApplyAdditionalExpressions(item.ParentProperty);
                }
            }
        }

        /// <summary>
        /// Top-level validators pass their ListName; validators defined on a record type pass that
        /// record type's name instead.
        /// </summary>
        private void AddActionsToInlineValidators(SubmissionExtension ext)
        {
            foreach(InlineValidator inlineValidator in ext.InlineValidators)
            {
                inlineValidator.AddAction(new RunInlineValidationAction(ext,
                                                                        inlineValidator.ValidatorName,
                                                                        inlineValidator.Expr,
                                                                        inlineValidator.ForProperty, inlineValidator.ListName));
            }

            foreach(RecordType rt in ext.IdentifierScope.Records.Values.Cast<RecordType>())
            {
                foreach(InlineValidator inlineValidator in rt.InlineValidators)
                {
                    inlineValidator.AddAction(new RunInlineValidationAction(ext,
                                                                            inlineValidator.ValidatorName,
                                                                            inlineValidator.Expr,
                                                                            inlineValidator.ForProperty,
                                                                            rt.Name));
                }
            }
        }

        /// <summary>
        /// Zero summary pages leaves SummaryPageNumber unset; more than one is an error that lists
        /// the page titles.
        /// </summary>
        private void AddSummaryPageNumber(SubmissionExtension ext)
        {
            var summaryPages = ext.Layout.Pages.Where(p => p.IsSummaryPage).ToList();

            if(summaryPages.Count > 1)
                ErrorHandler.handleError("Multiple summary pages was specified. Pages: "
                    + Utility.Join(", ", summaryPages.Select(p => p.Title)));

            if(summaryPages.Count == 1)
            {
                ext.SummaryPageNumber = summaryPages[0].PageNumber;

                // When there is a summary page, a predefined bool property IsAttachedSummary is
                // declared, with an empty display type, validations and actions so later stages
                // can treat it like any other property.
                var isAttachedSummary = (Property)
                    ext.IdentifierScope.DeclareProperty(new SimpleProperty(ext, "IsAttachedSummary", "IsAttachedSummary",
                        ExpressionType.BoolType, "bool", null, null, true));

                isAttachedSummary.DisplayType = new BasicDisplayType();
                isAttachedSummary.Validations = new ValidationList();
                isAttachedSummary.Actions = new ActionList();
                isAttachedSummary.Description = "";
                isAttachedSummary.ToolTip = "";
                isAttachedSummary.IsPredefinedProperty = true;
            }
        }

        /// <summary>
        /// An action that changes the value is only requested when the property does not keep its
        /// value while hidden.
        /// </summary>
        private void AddListVisibilityExpressions(SubmissionExtension ext, Property p, ListProperty parentProperty)
        {
            if(p != null)
            {
                AddListVisibilityExpressions(ext, p, !p.HasValueWhenHidden, parentProperty);
            }
        }

        /// <summary>
        /// A record property inherits the list's visibility condition only when the list has a
        /// SetVisibleAction with a non-empty expression.
        /// </summary>
        private void AddListVisibilityExpressions(SubmissionExtension ext, IActionItem p, bool isModifyingAction, ListProperty parentProperty)
        {
            var parentSetVisibleAction = parentProperty.Actions.OfType<SetVisibleAction>().Where(a => !a.Expr.IsNullOrEmpty()).FirstOrDefault();
            if(parentSetVisibleAction.IsNull()) return;

            // An existing SetVisibleAction on the item is reused; otherwise one is created for the
            // list's record type and added to the item.
            var setVisibleAction = p.Actions.OfType<SetVisibleAction>().FirstOrDefault();
            if(setVisibleAction == null)
            {
                setVisibleAction = new SetVisibleAction(ext, p.Name, null, parentProperty.MyRecordType.Name, isModifyingAction);
                p.AddAction(setVisibleAction);
            }

            // Page number -1 marks this expression as coming from the parent list rather than from
            // a particular page.
            setVisibleAction.ParentListExpressions.Add(
                new SetVisibleAction.AdditionalExprContext(parentSetVisibleAction.Expr, -1, parentProperty.Name));
        }

        /// <summary>
        /// visibilityForPages maps page numbers to the layout conditions that apply to the property
        /// on that page.
        /// </summary>
        private void AddLayoutVisibilityExpressions(SubmissionExtension ext, IActionItem p, bool isModifyingAction, ListProperty parentProperty = null)
        {
            if(p != null)
            {
                var visibilityForPages =
                    ext.LayoutDetails.GetVisibilityForProperty(p.Name, parentProperty?.Name);

                if(visibilityForPages.Count > 0)
                {
                    var key = new Layout.PropertyToPageMappingKey(p.Name, parentProperty?.Name);

                    // Layout expressions are only added if every page that holds the property has
                    // one. For example, a property on pages 1 and 3 with conditions only on page 1
                    // leaves page 3 over, so nothing is added.
                    bool notVisibleOnAllPages =
                        ext.PropertyName2PageMapping[key]
                            .Select(pi => pi.PageNumber)
                            .Except(visibilityForPages.Keys)
                            .Any();

                    if(!notVisibleOnAllPages)
                    {
                        foreach(var kvp in visibilityForPages)
                        {
                            var pageNr = kvp.Key;
                            var pageExprs = kvp.Value;
                            if(pageExprs.Count > 0)
                            {
                                // All conditions for one page are ANDed with each one in
                                // parentheses, for example "(a) AND (b)".
                                var pageExpr =
                                    Utility.Join(" AND ",
                                        pageExprs.Select(ex => "(" + ex + ")"));

                                var setVisibleAction = p.Actions.OfType<SetVisibleAction>().FirstOrDefault();
                                if(setVisibleAction == null)
                                {
                                    setVisibleAction = new SetVisibleAction(ext, p.Name, null, parentProperty?.MyRecordType.Name,
                                        isModifyingAction);
                                    p.AddAction(setVisibleAction);
                                }

                                setVisibleAction.LayoutExpressions.Add(
                                    new SetVisibleAction.AdditionalExprContext(pageExpr, pageNr, parentProperty?.Name));

                            }
                        }
                    }
                }
            }
        }

        private void AddLayoutVisibilityExpressions(SubmissionExtension ext, Property p, ListProperty parentProperty = null)
        {
            if(p != null)
            {
                AddLayoutVisibilityExpressions(ext, p, !p.HasValueWhenHidden, parentProperty);
            }
        }

        /// <summary>
        /// Collects the visibility expression of every page that has a field with this name;
        /// matching is by name only, and no parent list is recorded.
        /// </summary>
        private void AddPageVisibilityExpressions(SubmissionExtension ext, IActionItem p, bool isModifyingAction)
        {
            if(p != null)
            {
                var pageVisibilityExprs = ext.Layout.Pages
                    .Where(page => page.GetAllDataFieldOrListField().Any(f => f.Name == p.Name))
                    .Select(page => new SetVisibleAction.AdditionalExprContext(page.VisibleExpr, page.PageNumber, null)).ToList();

                // These expressions are added only when every such page has a visibility
                // expression. If any of those pages has none, no page expressions are added for
                // this item.
                if(pageVisibilityExprs.Count > 0 && pageVisibilityExprs.All(page => !string.IsNullOrEmpty(page.AdditionalExpr)))
                {
                    var setVisibleAction = p.Actions.OfType<SetVisibleAction>().FirstOrDefault();
                    if(setVisibleAction == null)
                    {
                        setVisibleAction = new SetVisibleAction(ext, p.Name, null, null, isModifyingAction);
                        p.AddAction(setVisibleAction);
                    }

                    setVisibleAction.PageExpressions.AddRange(pageVisibilityExprs);
                }
            }
        }

        private void AddPageVisibilityExpressions(SubmissionExtension ext, Property p)
        {
            if(p != null)
            {
                // isModifyingAction is true exactly when the property does not keep its value
                // while hidden.
                AddPageVisibilityExpressions(ext, p, !p.HasValueWhenHidden);
            }
        }
    }
}
