/*
 * Checks a submission extension specification and reports every problem through ext.ErrorHandler
 * rather than by throwing. Variable and inline-validator expressions are type-checked, including
 * those declared inside record types of list properties. For those, a temporary identifier scope
 * exposes the owning list under the name "Parent". Other passes check duplicate names, action
 * expressions, dependency cycles between items, page-visibility ordering, repeated list-field
 * layouts, contact fields, replies, web-action outputs and minimap mappings. Every PushScope is
 * paired with a PopScope in a finally block, so the shared identifier scope stays balanced even
 * when parsing or type-checking throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia;
using PrivaVia.Comparison;
using PrivaVia.Functional;
using PrivaVia.Linq;
using PrivaVia.GraphAlgorithms;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.SelfService.Common;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules.Utility.Methods;
using PrivaVia.F2.UIRules.Utility.Types;
using F2ExtensionGenerator.Base.Specification;
using F2ExtensionGenerator.Base.Specification.Variables;
using F2ExtensionGenerator.Base.Specification.Properties;
using F2ExtensionGenerator.Base.Specification.Layouts;
using F2ExtensionGenerator.Base.Specification.Resources;
using F2ExtensionGenerator.Base.Specification.Actions;
using F2ExtensionGenerator.Base.Specification.Types;
using F2ExtensionGenerator.Base.Specification.InternalValidators;
using Parser = PrivaVia.F2.UIRules.Utility.ExpressionParser;
using Dependency = F2ExtensionGenerator.Base.JavaScriptGenerator.Dependency;

using Property = F2ExtensionGenerator.Base.Specification.Properties.Property;
using Variable = F2ExtensionGenerator.Base.Specification.Variables.Variable;
using RecordType = F2ExtensionGenerator.Base.Specification.Types.RecordType;
using ListType = F2ExtensionGenerator.Base.Specification.Types.ListType;
namespace F2ExtensionGenerator.Base
{
    public static class ExtensionValidator
    {
        /// <summary>
        /// Type-checks source text against the expected type. When parentList is given, it pushes a
        /// new scope and promotes a list property named "Parent" into it, so record-level
        /// expressions can refer to their owning list. An EvaluationException is passed to the
        /// error handler and null is returned. Other exception types propagate, but the finally
        /// block still pops the scope.
        /// </summary>
        public static Expr VerifyExpressionType(ExpressionType expectedType, string src, IExtensionIdentifierInfo ext, string errorContext,
            ListProperty parentList)
        {
            try
            {
                if (parentList != null)
                {
                    // The promoted property copies only the parent's Type and IsConstant flag; it
                    // is a new object named "Parent", not the parent list itself.
                    ListProperty ParentProperty = new ListProperty(ext, "Parent", "Parent", null, parentList.Type, parentList.IsConstant);
                    ext.PushScope();
                    ext.IdentifierScope.PromoteList(ParentProperty);
                }
                // The return happens inside try, so the finally block runs after the
                // type-checker's result has been computed and before it reaches the caller.
                return TypeCheckerUtility.VerifyExpressionType(expectedType, src, ext.IdentifierScope, SelfServiceExpressionConversion.SelfServiceExpressionConverterSettings, errorContext);
            }
            catch (EvaluationException e)
            {
                ext.ErrorHandler.handleError(e.Message);
                return null;
            }
            finally
            {
                // The pop is guarded by the same condition as the push, so no scope is popped
                // unless one was pushed.
                if (parentList != null)
                {
                    ext.PopScope();
                }
            }
        }

        /// <summary>
        /// Overload for an already parsed expression. On an EvaluationException it reports the
        /// message and returns the original expr unchanged, not null, so the caller still holds an
        /// expression.
        /// </summary>
        public static Expr VerifyExpressionType(ExpressionType expectedType, Expr expr, string errorContext,
            ExtensionIdentifierDeclarations identifierResolver)
        {
            try
            {
                return TypeCheckerUtility.VerifyExpressionType(expectedType, expr, errorContext, identifierResolver);
            }
            catch (EvaluationException e)
            {
                identifierResolver.ErrorHandler.handleError(e.Message);
                return expr;
            }
        }

        /// <summary>
        /// Top-level variables are checked with no parent scope. Variables of record types are
        /// checked afterwards, once per list property whose item type is that record, with that
        /// list passed as the parent.
        /// </summary>
        public static void ValidateVariables(SubmissionExtension ext)
        {
            // Each variable's action expression must match the variable's declared Type.
            foreach (Variable variable in ext.IdentifierScope.Variables.Cast<Variable>())
            {
                VerifyExpressionType(variable.Type, variable.Action.Expr, ext, "The expression for the variable '" + variable.Name + "'",
                    null);
            }

            foreach (ListProperty listProp in ext.IdentifierScope.Properties.Where(p => p.Type is ListType))
            {
                ListType listType = (ListType) listProp.Type;
                // The as-cast makes lists of non-record item types skip silently; only record
                // items carry their own variables.
                RecordType recordType = listType.ItemType as RecordType;
                if (recordType != null)
                {
                    foreach (Variable recordVariable in recordType.Variables.Cast<Variable>())
                    {
                        // The error context names both the variable and its record type, so the
                        // same name in different records can be told apart in the report.
                        VerifyExpressionType(recordVariable.Type, recordVariable.Action.Expr, ext,
                            "The expression for the variable '" + recordVariable.Name + "', in the record " + recordType.Name, listProp);
                    }
                }
            }
        }
        /// <summary>
        /// Same two-level walk as ValidateVariables, but every inline validator expression must
        /// type-check as boolean, both top-level ones and those declared in record types of list
        /// properties.
        /// </summary>
        public static void ValidateInlineValidators(SubmissionExtension ext)
        {
            foreach (InlineValidator validator in ext.InlineValidators)
            {
                VerifyExpressionType(ExpressionType.BoolType, validator.Expr, ext, "The expression for the InternalValidator '" + validator.ValidatorName + "'", null);
            }
            foreach (ListProperty listProp in ext.IdentifierScope.Properties.Where(p => p.Type is ListType))
            {
                ListType listType = (ListType)listProp.Type;
                RecordType recordType = listType.ItemType as RecordType;
                if (recordType != null)
                {
                    foreach (InlineValidator validator in recordType.InlineValidators)
                    {
                        VerifyExpressionType(ExpressionType.BoolType, validator.Expr, ext, "The expression for the InternalValidator '" + validator.ValidatorName + ", in the record " + recordType.Name + "'", listProp);
                    }
                }
            }
        }
        /// <summary>
        /// Runs four passes in this order. Action expressions are parsed by ParseExpression in the
        /// second pass, before the cycle pass reads the same actions.
        /// </summary>
        public static void ValidateExpressions(SubmissionExtension ext)
        {
            ValidateResources(ext);
            ValidateIdentifiersAndExpressions(ext);
            ValidateCyclicDependencies(ext);
            ValidatePageVisibility(ext);
            
        }

        /// <summary>
        /// Each resource's Type is cast directly to ListType. A resource whose item record type
        /// declares any variables is rejected; record properties alone are accepted.
        /// </summary>
        private static void ValidateResources(SubmissionExtension ext)
        {
            foreach (IResource resource in ext.Resources)
            {
                ListType type = (ListType) resource.Type;
                RecordType recordType = type.ItemType as RecordType;
                if (recordType != null)
                {
                    if (recordType.Variables.Length != 0)
                    {
                        ext.ErrorHandler.handleError("Resource '" + resource.Name + "' depends on record type '" + recordType.Name +
                                                     "' which contains record variables. This is not supported.");
                    }
                }
            }
        }

        /// <summary>
        /// Collects errors into a list and reports them together at the end. Names are tracked per
        /// scope: items inside a list share the set keyed by the list's name, and top-level items
        /// use a set keyed by their own name. Example: two top-level items named "Age" both map to
        /// key "Age"; the second finds "Age" already in the set and adds a duplicate-name error.
        /// </summary>
        private static void ValidateIdentifiersAndExpressions(SubmissionExtension ext)
        {
            List<string> errorTexts = new List<string>();
            Dictionary<string, HashSet<string>> parentList2Identifier = new Dictionary<string, HashSet<string>>();
            foreach (ActionItemResult ai in ext.AllActionItems)
            {
                if (ai.HasParent && !parentList2Identifier.ContainsKey(ai.ParentProperty.Name))
                    parentList2Identifier.Add(ai.ParentProperty.Name, new HashSet<string>());
                else if (!ai.HasParent && !parentList2Identifier.ContainsKey(ai.ActionItem.Name))
                    parentList2Identifier.Add(ai.ActionItem.Name, new HashSet<string>());
                var identifiers = ai.HasParent ? parentList2Identifier[ai.ParentProperty.Name] : parentList2Identifier[ai.ActionItem.Name];
                // Suffix added to duplicate-name messages only for items inside a list, naming the
                // list and its record type.
                var parentTemplateInfo = ai.HasParent ? " for the List property '" + ai.ParentProperty.Name + "' with Record Type '" + ai.ParentProperty.MyRecordType.Name + "'" : String.Empty;
                

                if (!identifiers.Contains(ai.ActionItem.Name))
                    identifiers.Add(ai.ActionItem.Name);
                else
                    errorTexts.Add("There exists more then one item (property, product or variable) with name '" + ai.ActionItem.Name + "'" + parentTemplateInfo + ".");
                foreach (Specification.Actions.Action action in ai.ActionItem.Actions)
                {
                    try
                    {
                        // A SetRecordVisibleAction on a list property is resolved against that
                        // list itself; every other action uses the item's parent list, which is
                        // null for top-level items.
                        ListProperty listProperty = (action is SetRecordVisibleAction && ai.ActionItem as ListProperty != null)
                                ? ai.ActionItem as ListProperty
                                : ai.ParentProperty;
                        // Parsing happens before any scope push, and it receives the chosen list
                        // property directly.
                        action.ParseExpression(listProperty);
                        try
                        {
                            if (listProperty != null)
                            {
                                // The list is promoted only for the duration of Validate; the
                                // finally block pops it even if Validate throws.
                                action.IdentifierInfo.PushScope();
                                action.IdentifierInfo.IdentifierScope.PromoteList(listProperty);
                            }
                            action.Validate(errorTexts);
                        }
                        finally
                        {
                            if (listProperty != null)
                                action.IdentifierInfo.PopScope();
                        }
                    }
                    catch (Exception e) when (e is ParserException || e is EvaluationException)
                    {
                        // Only parser and evaluation exceptions become collected messages; any
                        // other exception escapes the loop and stops this pass.
                        errorTexts.Add(e.Message);
                    }
                }
            }
            if (errorTexts.Count > 0)
            {
                ext.ErrorHandler.handleErrors(errorTexts);
            }
        }

        /// <summary>
        /// Builds a graph with one vertex per (item name, parent list name) pair. It adds an edge
        /// from each item to every identifier its modifying actions depend on. Strongly connected
        /// components with more than one vertex, or a single vertex with an edge to itself, are
        /// reported as cycles.
        /// </summary>
        private static void ValidateCyclicDependencies(SubmissionExtension ext)
        {
            // build dependency graph
            Graph<Dependency, UnitType> dependencyGraph = new Graph<Dependency, UnitType>();
            // Later lookups use newly constructed Dependency keys, so they find these vertices
            // only through Dependency's equality.
            Dictionary<Dependency, ExprVertex> dictionary = new Dictionary<Dependency, ExprVertex>();

            // All items get a vertex first, so edges added in the second loop can target items
            // that appear later in AllActionItems.
            foreach (ActionItemResult ai in ext.AllActionItems)
            {
                Dependency dep = new Dependency(ai.ActionItem.Name, ai.ParentProperty?.Name);
                ExprVertex node = new ExprVertex(dep);
                dictionary[dep] = node;
                dependencyGraph.Vertices.Add(node);
            }

            List<string> errorTexts = new List<string>();
            foreach (ActionItemResult ai in ext.AllActionItems)
            {
                Dependency currentDependency = new Dependency(ai.ActionItem.Name, ai.ParentProperty?.Name);
                foreach (Specification.Actions.Action action in ai.ActionItem.Actions)
                {
                    // Only modifying actions add edges; other actions leave the item's vertex
                    // without outgoing edges from that action.
                    if (action.IsModifyingAction)
                    {
                        ExprVertex currentExprVertex = dictionary[currentDependency];
                        IList<Identifier> dependentIdentifiers = ext.ExpandActionVariableDependencies(action);
                        foreach (Identifier row in dependentIdentifiers)
                        {
                            // For identifiers that are not SetIdentifier, the Id of Next is used
                            // when Next exists, otherwise the identifier's own Id; a SetIdentifier
                            // always uses its own Id. The target is the parent Id of a
                            // MemberIdentifier, else the item's parent list name, else null.
                            string dependency = (row as SetIdentifier) == null ? row.Next?.Id ?? row.Id : row.Id;
                            string target = (row as MemberIdentifier)?.Parent.Id ?? (ai.HasParent ? ai.ParentProperty.Name : null);

                            // Ignore enumeration handles and context variables
                            if (ext.IdentifierScope.IsEnumerationType(dependency) || dependency == "__ParentName") continue;

                            //When working inside of a list we are depending on the __Parent.XXX pointer, expand it to the name of the parent
                            if (ai.HasParent && dependency == "Parent") dependency = ai.ParentProperty.Name;
                            // Vertices of record items are keyed by the real list name, so
                            // "Parent" is replaced with it; otherwise edges would point at a
                            // separate vertex named "Parent" and miss the cycle.
                            if (ai.HasParent && target == "Parent") target = ai.ParentProperty.Name;

                            // Determine whether the dependent identifier is a record property                            
                            RecordType recordType = ai.HasParent ? ai.ParentProperty.MyRecordType : (ext.IdentifierScope.GetIdentifier(target)?.Type as ListType)?.ItemType as RecordType;
                            // Inside a list, the record type comes from the item's own parent
                            // list. At top level, it is taken from the target identifier, if that
                            // identifier is a list of records. Only names that are properties or
                            // variables of that record get a list-qualified dependency.
                            bool isRecordVariable = recordType != null && (recordType.IsProperty(dependency) || recordType.IsVariable(dependency));
                            Dependency dependencyDependency;
                            if (isRecordVariable)
                            {
                                // For record variables we assign a dependency: dependent depends on target.dependency
                                dependencyDependency = new Dependency(dependency, target);
                            }
                            else
                            {
                                // Otherwise we treat it as a regular variable
                                dependencyDependency = new Dependency(dependency);
                            }

                            // Identifiers that are not action items, such as plain properties, get
                            // a vertex on first use so the edge has a target.
                            if (!dictionary.ContainsKey(dependencyDependency))
                            {
                                ExprVertex node = new ExprVertex(dependencyDependency);
                                dictionary[dependencyDependency] = node;
                                dependencyGraph.Vertices.Add(node);
                            }
                            ExprVertex dependencyExprVertex = dictionary[dependencyDependency];
                            // The edge runs from the item to what it depends on; UnitType.Value
                            // carries no data, only the connection.
                            currentExprVertex.Edges.Add(new Edge<UnitType, Dependency>(UnitType.Value, dependencyExprVertex));

                        }
                    }
                }
            }

            // analyze the graph
            IList<IList<Vertex<Dependency, UnitType>>> scc = StronglyConnectedComponents.FindAll(dependencyGraph);


            // Multi-vertex components are grouped by parent list name, with top-level entries
            // under the empty key. Each group becomes one phrase, and all phrases form a single
            // message per component.
            foreach (IList<Vertex<Dependency, UnitType>> comp in scc)
            {
                if (comp.Count > 1)
                {
                    List<string> names = new List<string>();
                    foreach (IGrouping<string, Vertex<Dependency, UnitType>> compByParent in comp.GroupBy(c => c.Content.ParentName == null ? String.Empty : c.Content.ParentName))
                    {
                        string s = String.Join(", ", compByParent.Select(c => "'" + c.Content.DotString + "'"));
                        if (!String.IsNullOrEmpty(compByParent.Key)) s = "used in the list '" + compByParent.Key + "': " + s;
                        names.Add(s);
                    }
                    errorTexts.Add("Found cyclic references in components " + String.Join(", ", names) + ".");
                }
                else
                {
                    // A one-vertex component is a cycle only if it has an edge to itself; break
                    // keeps the message to one per vertex even with several self-edges.
                    foreach (Edge<UnitType, Dependency> e in comp[0].Edges)
                    {
                        if (e.Target == comp[0])
                        {
                            errorTexts.Add("Found a cyclic reference to self in component " + (comp[0].Content.ParentName != null ? "used in the list '" + comp[0].Content.ParentName + "': " : String.Empty) + "'" + comp[0].Content.Name + "'.");
                            break;
                        }
                    }
                }
            }

            if (errorTexts.Count > 0)
            {
                ext.ErrorHandler.handleErrors(errorTexts);
            }
        }

        /// <summary>
        /// Concrete vertex type used for every node of the dependency graph; it adds nothing to the
        /// base class.
        /// </summary>
        private class ExprVertex : Vertex<Dependency, UnitType>
        {
            public ExprVertex(Dependency item) : base(item)
            {
            }
        }

        // We need to check the visible expression on the pages
        private static void ValidatePageVisibility(SubmissionExtension ext)
        {
            // pageNumber is the zero-based position in Layout.Pages. It is compared with the
            // PageNumber of the first page that uses the property, and it is shown one-based in
            // messages.
            int pageNumber = 0;
            foreach (var page in ext.Layout.Pages)
            {
                if (!String.IsNullOrEmpty(page.VisibleExpr))
                {
                    // The visible expression is parsed against the extension's identifiers. Only
                    // dependencies that are extension properties are checked further.
                    Expr result = ExpressionParser.ParseAndConvert(page.VisibleExpr, SelfServiceExpressionConversion.SelfServiceExpressionConverterSettings, ext.IdentifierScope, StandardMethods.BuildRepository(), StandardClassTypes.BuildRepository());
                    var listOfUsedFields = result.CalculateDependencies(true).Select(d => d.CompleteId).ToList();
                    foreach (string propName in listOfUsedFields.Where(r => ext.IdentifierScope.IsProperty(r)))
                    {
                        // Finds the first page, in Pages order, whose data or list fields include
                        // the property. The result is null when no page uses it.
                        var pageProperty =
                            ext.Layout.Pages.Where(
                                p =>
                                    p.GetAllDataFieldOrListField().Any(f => f.Name == propName)).FirstOrDefault()?.PageNumber;
                        // Example with the Visible expression on page index 2: a property first
                        // used on index 0 or 1 passes; on index 2 it gets the same-page error; on
                        // index 3 or later it gets the later-page error.
                        if (!pageProperty.HasValue)
                            ext.ErrorHandler.handleError(
                                string.Format("The property '{0}' is used in a Visible expression for page {1}, but is never used in a Datafield",
                                    propName, pageNumber + 1));
                        else if (pageProperty == pageNumber)
                            ext.ErrorHandler.handleError(
                                string.Format(
                                    "The property '{0}' is used in a Visible expression for page {1}, but is first used in a Datafield on the same page. The Visible expression can only reference properties that are used in Datafields on previous pages.",
                                    propName,
                                    pageNumber + 1));
                        else if (pageProperty > pageNumber)
                        {
                            // The key pairs the property name with a null second part. The page
                            // quoted in the message is the first entry in PropertyName2PageMapping
                            // for that key.
                            Layout.PropertyToPageMappingKey key = new Layout.PropertyToPageMappingKey(propName, null);
                            ext.ErrorHandler.handleError(
                                string.Format(
                                    "The property '{0}' is used in a Visible expression for page {1}, but is not used in a Datafield before page {2}. The Visible expression can only reference properties that are used in Datafields on previous pages.",
                                    propName,
                                    pageNumber + 1,
                                    ext.PropertyName2PageMapping[key].First().PageNumber + 1));
                        }
                    }
                }
                // Incremented on every page, including those without a Visible expression, so it
                // stays in step with the page position.
                pageNumber++;
            }
        }

        /// <summary>
        /// For each list name that has more than one ListField in the layout, every ListField must
        /// show the same record properties. allUsedFields is the union of data-field names across
        /// those ListFields. The missing set is the union of what each ListField lacks from it.
        /// Example: ListFields with {A, B} and {A} give missing {B}, an error if B is a property of
        /// the list's record.
        /// </summary>
        public static void ValidatePageListfieldsLayout(Layout l, SubmissionExtension ext)
        {
            var ListWithMoreThanOneListfield = l.GetNextElement<ListField>().GroupBy(lf => lf.Name).ToList().Where(g => g.Count() > 1).ToList();
            ListWithMoreThanOneListfield.ForEach(listOccuringMoreThanOnce =>
            {
                var allUsedFields = listOccuringMoreThanOnce.Aggregate(new List<string>() as IEnumerable<string>, (res, listfield) => res.Union(listfield.GetNextElement<DataField>().Select(df => df.Name))).ToList();
                var rt = (ext.IdentifierScope.GetProperty(listOccuringMoreThanOnce.Key) as ListProperty).MyRecordType;
                var notAllDatafieldsUsedForAllListfields = listOccuringMoreThanOnce.Aggregate(
                    new List<string>() as IEnumerable<string>,
                    (res, listfield) =>
                        res.Union(
                            allUsedFields.Except(listfield.GetNextElement<DataField>().Select(df => df.Name)).ToList())).ToList();

                // Missing names that are not record properties are dropped, so only record
                // properties can cause the error.
                notAllDatafieldsUsedForAllListfields = notAllDatafieldsUsedForAllListfields.Where(fieldName => rt.IsProperty(fieldName)).ToList();

                if (notAllDatafieldsUsedForAllListfields.Count > 0)
                    ext.ErrorHandler.handleError('\n' +"The following Record Properties occure in some, but not all ListField Layouts for the List '" + listOccuringMoreThanOnce.Key
                                                    + "': '" + string.Join("', '", notAllDatafieldsUsedForAllListfields) + "'. All ListField Layouts for a List must contain the same Record Properties.");
            });
        }
        /// <summary>
        /// A null ContactProperties skips the check. Name, e-mail, follow-case and additional
        /// fields that are null or empty are ignored; each remaining field that is not an extension
        /// property gets its own error.
        /// </summary>
        public static void ValidateSenderContactProperties(SubmissionExtension ext)
        {
            var contact = ext.ContactProperties;
            if (contact == null)
                return;

            var fields = new[] { contact.NameField, contact.EMailField, contact.FollowCaseOnlineField }.Concat(contact.AdditionalFields);
            foreach (string field in fields.Where(f => !string.IsNullOrEmpty(f) && !ext.IdentifierScope.IsProperty(f)))
                ext.ErrorHandler.handleError("The ContactProperties field '" + field + "' is not a property of the extension.");
        }
        /// <summary>
        /// Without a layout there is nothing to check. A DocumentPanel anywhere in the layout is an
        /// error unless ReplyInfo marks the extension as a reply.
        /// </summary>
        public static void ValidateReplies(SubmissionExtension ext)
        {
            if(ext.Layout == null)
                return;

            var hasDocumentPanel = ext.Layout.GetFirstElement<DocumentPanel>() != null;

            if(!ext.ReplyInfo.IsReply && hasDocumentPanel)
            {
                ext.ErrorHandler.handleError("The use of <DocumentPanel> is only allowed for replies.");
            }
        }
        /// <summary>
        /// For each web action output that names a list property, that list must appear on the same
        /// page as the web action. The rule is waived for web actions with a ParentProperty and for
        /// page web actions that execute on Submit. Outputs that are not properties, or not lists,
        /// are skipped.
        /// </summary>
        public static void ValidateWebActions(SubmissionExtension ext)
        {
            if (ext.LayoutDetails == null)
                return;

            List<WebAction> wal = ext.LayoutDetails.WebActions;
            foreach (WebAction webaction in wal)
            {
                // Computed once per web action, since it does not depend on the output.
                var PageWebActionOnSubmit = webaction.IsPageWebAction && webaction.PageWebActionExecuteOn == PageWebActionExecuteOnEnum.Submit;
                foreach (Output output in webaction.Outputs.DefaultEmpty())
                {
                    if (!ext.IdentifierScope.IsProperty(output.FieldName))
                    {
                        continue;
                    }

                    Property prop = (Property)ext.IdentifierScope.GetProperty(output.FieldName);
                    if (prop.Type.BaseType != ExpressionType.TypeId.List)
                    {
                        continue;
                    }

                    List<PageInfo> lpi;
                    // When the property has no page mapping, TryGetValue leaves lpi null before it
                    // is passed through DefaultEmpty.
                    ext.PropertyName2PageMapping.TryGetValue(new Layout.PropertyToPageMappingKey(output.FieldName, null), out lpi);
                    if (!lpi.DefaultEmpty().Any(page => page.PageNumber == webaction.PageNumber))
                        if (webaction.ParentProperty == null && !PageWebActionOnSubmit)
                            ext.ErrorHandler.handleError(
                                "The list field '" + output.FieldName + "' defined as Output for the WebAction '" + webaction.Title
                                + "', " +
                                string.Format("must either appear in a ListField on the same page as the WebAction (page '{0}') ",
                                    webaction.PageNumber + 1) + "or the webaction must execute on 'Submit' as a PageWebAction.");
                }
            }
        }


        /// <summary>
        /// Checks both mapping directions of a minimap; each direction reports duplicates and
        /// invalid references separately.
        /// </summary>
        public static void ValidateMinimap(Minimap minimap, SubmissionExtension ext)
        {
            ValidateMinimapMapToSelfServiceMappings(minimap, ext);
            ValidateMinimapSelfServiceToMapMappings(minimap, ext);
        }

        /// <summary>
        /// Reports self-service properties that several MapToSelfServiceMappings target. It then
        /// reports mappings whose self-service property is not an extension property. Both checks
        /// run independently, so one mapping can appear in both messages.
        /// </summary>
        private static void ValidateMinimapMapToSelfServiceMappings(Minimap minimap, SubmissionExtension ext)
        {
            // Check if one self service property is mapped twice
            var doublettes = minimap.MapToSelfServiceMappings.Select(m => m.SelfServiceProperty).NonDistinctElements().Select(p => "'" + p + "'").ToList();
            if (doublettes.Count > 0)
                ext.ErrorHandler.handleError("The Minimap '" + minimap.MinimapId +
                                                "' has several MapToSelfServiceMappings referring to the same self service properties: " +
                                                String.Join(", ", doublettes));

            // Validate MapToSelfServiceMappings
            var invalidMappings = minimap.MapToSelfServiceMappings.Choose(m => ValidateMapToSelfServiceMapping(m, ext)).Select(m => "'" + m.SelfServiceProperty + "'").ToList();

            // The validator returns a mapping only when it is invalid; Choose is fed these results
            // to collect the offending mappings for the message.
            if (invalidMappings.Count > 0)
                ext.ErrorHandler.handleError("The Minimap '" + minimap.MinimapId +
                                                "' has several MapToSelfServiceMappings referring to invalid self service properties: " +
                                                String.Join(", ", invalidMappings));
        }

        private static void ValidateMinimapSelfServiceToMapMappings(Minimap minimap, SubmissionExtension ext)
        {
            // Check if one map property is mapped twice
            var doublettes = minimap.SelfServiceToMapMappings.Select(m => m.MapProperty).NonDistinctElements().Select(p => "'" + p + "'").ToList();
            if (doublettes.Count > 0)
                ext.ErrorHandler.handleError("The Minimap '" + minimap.MinimapId +
                                                "' has several SelfServiceToMapMappings referring to the same minimap properties: " +
                                                String.Join(", ", doublettes));

            // Validate SelfServiceToMapMappings
            var invalidMappings = minimap.SelfServiceToMapMappings.Choose(m => ValidateSelfServiceToMapMapping(m, ext)).Select(m => "'" + m.SelfServiceExpr + "'").ToList();

            if (invalidMappings.Count > 0)
                ext.ErrorHandler.handleError("The Minimap '" + minimap.MinimapId +
                                                "' has several SelfServiceToMapMappings referring to invalid self service properties: " +
                                                String.Join(", ", invalidMappings));

        }
        /// <summary>
        /// Returns the mapping itself when its SelfServiceProperty is not the name of any extension
        /// property, and null when it matches one.
        /// </summary>
        private static MapToSelfServiceMapping ValidateMapToSelfServiceMapping(MapToSelfServiceMapping mapping,
            SubmissionExtension ext)
        {
            if (!ext.IdentifierScope.Properties.Select(p => p.Name).Contains(mapping.SelfServiceProperty))
                return mapping;
            else
                return null;
        }

        /// <summary>
        /// Parses SelfServiceExpr against the extension's identifiers and reduces it with a
        /// JavaScript expression generator. It stores the result in the mapping's
        /// SelfServiceExprJS, so this validation also fills that field. It returns null in every
        /// case, so no mapping is collected by the caller; exceptions from parsing or generation
        /// are not caught here.
        /// </summary>
        private static SelfServiceToMapMapping ValidateSelfServiceToMapMapping(SelfServiceToMapMapping mapping,
            SubmissionExtension ext)
        {
            mapping.SelfServiceExprJS = PrivaVia.F2.UIRules.Utility.ExpressionIteratorTDBU.Reduce(
                PrivaVia.F2.UIRules.Utility.ExpressionParser.ParseAndConvert(
                    mapping.SelfServiceExpr,
                    SelfServiceExpressionConversion.SelfServiceExpressionConverterSettings,
                    ext.IdentifierScope,
                    PrivaVia.F2.UIRules.Utility.Methods.StandardMethods.BuildRepository(),
                    PrivaVia.F2.UIRules.Utility.Types.StandardClassTypes.BuildRepository()),
                new JavaScriptExpressionGenerator(ext, false),
                new JavaScriptExpressionGenerator.State());

            return null;
        }

        /// <summary>
        /// Minimaps on the page are compared by Name. Each duplicated name yields one message, and
        /// the messages are joined with " ," into one error. The page number is printed as stored,
        /// without adding one.
        /// </summary>
        public static void ValidatePageMinimaps(Page page, SubmissionExtension ext)
        {
            String errorMessageIfMoreThanOneMinimap = page.GetNextElement<Minimap>().DefaultEmpty()
                .NonDistinctElements(EqualityComparers.FromValueSelector<Minimap>(sm => sm.Name))
                .Select(sm => $"'Page number '{page.PageNumber}' contains more than one minimap with the id '{sm.Name}'.'").StringJoin(" ,");
            if (!string.IsNullOrEmpty(errorMessageIfMoreThanOneMinimap)) ext.ErrorHandler.handleError(errorMessageIfMoreThanOneMinimap);
        }
    }
}
