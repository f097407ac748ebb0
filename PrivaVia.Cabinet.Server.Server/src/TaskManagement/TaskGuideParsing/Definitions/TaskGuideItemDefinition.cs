/*
 * Abstract base for a guide item that is read from guide XML through the XmlSerializer attributes
 * on its members. It holds the item's title, key, visibility expression, header layout, links,
 * related item actions and case actions. ParseLayouts and GenerateLayoutXml prepare the header
 * layout, and Check validates the item by adding errors to CheckArgs. Check records each ItemKey
 * in args.FoundItemKeys, so passing one CheckArgs to every item of a guide catches keys used
 * twice. The remaining methods gather the field and display-variable references of the item's
 * layout and actions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Helpers;
using PrivaVia.Cabinet.Server.Server.TaskManagement.Helpers;
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Layout;
using System.Xml.Serialization;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.F2.UIRules.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    /// <summary>
    /// An action that can be executed in the F2 framework cabinet folder
    /// </summary>
    public abstract class TaskGuideItemDefinition : IHaveItemActions
    {
        /// <summary>
        /// Implemented by each item type to check its own data sources against the shared
        /// CheckArgs.
        /// </summary>
        public abstract void CheckDataSources(CheckArgs args);

        /// <summary>
        /// Called last among the nested checks in Check; implementations can pass their own context
        /// text and flags to the protected overload below.
        /// </summary>
        protected abstract void CheckExecuteOnAttributes(CheckArgs args);

        /// <summary>
        /// The title of the action
        /// </summary>
        [XmlAttribute("Title")]
        public string Title { get; set; }
        /// <summary>
        /// False for null, empty or whitespace-only titles, for example "  ".
        /// </summary>
        [XmlIgnore]
        public bool HasTitle { get { return !string.IsNullOrWhiteSpace(Title); } }

        /// <summary>
        /// The title of the search tab that the action is placed into
        /// </summary>
        [XmlAttribute("TaskTitle")]
        public string TaskTitle { get; set; }

        /// <summary>
        /// A unique key to identfy the item
        /// </summary>
        [XmlAttribute("ItemKey")]
        public string ItemKey { get; set; }

        /// <summary>
        /// Actions that are made avaliable in the resulr layout view in F2 Web (and NG Desktop)
        /// </summary>
        [XmlArray("RelatedItemActions"), XmlArrayItem("RelatedItemAction")]
        public List<RelatedItemActionDefinition> RelatedItemActions { get; set; }

        /// <summary>
        /// Actions that are executed when this process or task is transfered to
        /// </summary>
        [XmlArray("CaseActions"), XmlArrayItem("CaseAction")]
        public List<CaseActionDefinition> CaseActions { get; set; }


        /// <summary>
        /// Actions that are executed when this process or task is transfered to
        /// </summary>
        [XmlElement("CaseAction")]
        public CaseActionDefinition CaseAction { get; set; }

        /// <summary>
        /// Display condition
        /// </summary>
        [XmlAttribute("Visible")]
        public string Visible { get; set; }

        /// <summary>
        /// Header Layout
        /// </summary>
        public LayoutDefinition HeaderLayout { get; set; }

        /// <summary>
        /// Filled by GenerateLayoutXml from HeaderLayout and never read from the XML.
        /// </summary>
        [XmlIgnore]
        public XmlDBDetails HeaderLayoutXml { get; set; }

        /// <summary>
        /// The list of links that this item refers to
        /// </summary>
        [XmlArray("Links"), XmlArrayItem("Link")]
        public List<LinkDefinition> Links { get; set; }

        /// <summary>
        /// False when Links is null or empty.
        /// </summary>
        [XmlIgnore]
        public bool HasLinks { get { return Links != null && Links.Count > 0; } }
        /// <summary>
        /// Has no XmlAttribute, so XmlSerializer reads it as a child element with the same name.
        /// </summary>
        public string ExternalMessage { get; set; }

        /// <summary>
        /// Title starts as "" so HasTitle is false until a title is read, and Links starts as an
        /// empty list.
        /// </summary>
        public TaskGuideItemDefinition()
        {
            Title = "";
            Links = new List<LinkDefinition>();
        }

        public virtual void ParseLayouts(ParseLayoutArgs args)
        {
            if (HeaderLayout != null)
            {
                // The caller's context is saved so messages from nested layout parsing name this
                // header layout, and the values are put back afterwards for the next item.
                string oldContext = args.ContextDescription;
                bool oldIsReadOnly = args.IsReadOnlyContext;
                args.ContextDescription = "HeaderLayout in task guide item '" + Title + "'";
                // Fields in a header layout that is not editable are parsed as read-only.
                args.IsReadOnlyContext = !HeaderLayout.Editable;
                HeaderLayout.ParseLayouts(args);
                args.ContextDescription = oldContext;
                args.IsReadOnlyContext = oldIsReadOnly;
            }
        }


        public virtual void GenerateLayoutXml()
        {
            HeaderLayoutXml = LayoutHelper.GetLayoutDetails<LayoutDefinition>(HeaderLayout);
        }

        /// <summary>
        /// Checks run in a fixed order: ItemKey, Visible and header layout expressions, related
        /// actions, case actions, ExecuteOn attributes, localization, and header field references.
        /// </summary>
        public virtual void Check(CheckArgs args)
        {
            if (ItemKey != null)
            {
                // The first use of a key adds no error, and each later use of the same key adds
                // one.
                if (args.FoundItemKeys.Contains(ItemKey))
                    args.Errors.Add(new CheckError("The 'ItemKey' '{1}' is used more than once in the guide XML file: '{0}'.",
                        args.GuideKey, ItemKey));

                args.FoundItemKeys.Add(ItemKey);
            }
            else
            {
                // A missing ItemKey is an error only when guide switch transfer is enabled.
                if (args.EnableGuideSwitchTransfer)
                {
                    // ProcessDefinition items are called "process" in the message and every other
                    // subclass is called "task".
                    string itemType = (this is ProcessDefinition) ? "process" : "task";
                    args.Errors.Add(new CheckError($"Missing ItemKey for {itemType} with Title '{Title}' in the guide XML file: '{args.GuideKey}'. ItemKey is mandatory with configuration EnableGuideSwitchTransfer."));
                }
            }

            // Strings gathered here by the Visible check and the header layout check are turned
            // into errors by CheckError.AddErrors below.
            List<string> referencedVarsInVisible = new List<string>();

            VarUtil varUtil = args.VarUtil;

            // Visible is checked as a "bool" expression, and the quoted Title is used as the
            // context in messages.
            varUtil.CheckTaskManagementDisplayVar(Visible, CheckVarArgs.StandardVarNamer, false, true, "bool", "'" + Title + "'", args.DistinctNamedVars, args.RecordTypes, args.Variables, args.Variants?.DynamicIdentifiers, args.GuideKey, args.FieldDefinitions, new List<string>(), referencedVarsInVisible);
            HeaderLayout?.Check(CheckHelper.CreateCheckLayoutArgs(args, !HeaderLayout.Editable, true,  "HeaderLayout in task guide item '" + Title + "'", referencedVarsInVisible));

            CheckError.AddErrors(args.Errors, referencedVarsInVisible);

            // Each related action is checked with a context string that names this task.
            foreach (var action in RelatedItemActions)
            {
                string here = "RelatedItemActions in task '" + Title + "'";
                action.Check(args, Title, here, true);
            }

            CheckCaseActions(args);

            CheckExecuteOnAttributes(args);

            args.CheckLocalization(Title, " in 'Title' in TaskGuideItem with ItemKey '" + ItemKey + "'");
            args.CheckLocalization(TaskTitle, " in 'TaskTitle' in TaskGuideItem with ItemKey '" + ItemKey + "'");

            // Only GlobalDataField references are checked. If FieldDefinitions or its FieldLookup
            // is missing, every such field is reported.
            if (HeaderLayout != null && HeaderLayout.Content != null)
            {
                HashSet<FieldReference> fieldNames = new HashSet<FieldReference>();

                HeaderLayout.Content.GetReferencedFields(fieldNames);

                foreach (FieldReference fieldName in fieldNames)
                {
                    if (fieldName.Type == FieldReference.ReferenceType.GlobalDataField)
                    {
                        if (args.FieldDefinitions == null || args.FieldDefinitions.FieldLookup == null ||
                            !args.FieldDefinitions.FieldLookup.ContainsKey(fieldName.Name))
                        {
                            // The placeholders map to Title {0}, ProcessTitle {1}, the field {2}
                            // and GuideKey {3}, so the arguments are listed in a different order
                            // from the text.
                            args.Errors.Add(new CheckError(
                                "HeaderLayout element in task '{0}' on process '{1}' in guide '{3}' refers to field '{2}' which is not declared in any *.fields.xml file",
                                Title, args.ProcessTitle, fieldName, args.GuideKey));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Passes this item, with the caller's context and flags, to
        /// RelatedItemActionsHelper.CheckExecuteOnActions.
        /// </summary>
        protected void CheckExecuteOnAttributes(CheckArgs args, string hereItIs, bool hasEditableLayout, bool supportsExecute)
        {
            RelatedItemActionsHelper.CheckExecuteOnActions(this, args, hereItIs, hasEditableLayout, supportsExecute);
        }

        private void CheckCaseActions(CheckArgs args)
        {
            // Using both forms adds an error, but both are still checked below.
            if (CaseAction != null && CaseActions != null && CaseActions.Count > 0)
            {
                args.Errors.Add(new CheckError($"The task '{Title}' has both CaseAction and CaseActions elements. Only use one of them. Guide XML file: '{args.GuideKey}'."));
            }

            if (CaseActions != null)
            {
                // Each ExecuteOn value may appear only once among CaseActions. Three case actions
                // with the same value add two errors.
                var foundExecuteOnActions = new HashSet<ExecuteOnActions>();
                foreach (var caseAction in CaseActions)
                {
                    if (foundExecuteOnActions.Contains(caseAction.ExecuteOn))
                        args.Errors.Add(new CheckError($"The task '{Title}' has two CaseActions with ExecuteOn='{caseAction.ExecuteOn}'. Guide XML file: '{args.GuideKey}'."));
                    foundExecuteOnActions.Add(caseAction.ExecuteOn);
                }
            }

            CaseAction?.Check(args, Title, "CaseAction in task '" + Title + "'");
            CaseActions?.ForEach(ca => ca.Check(args, Title, "CaseAction in task '" + Title + "'"));
        }

        public virtual void GetReferencedFields(ITaskGuideEnvironment env, HashSet<FieldReference> fields)
        {
            HeaderLayout?.Content?.GetReferencedFields(fields);
        }

        public virtual void GetUsedFieldsInExpressions(HashSet<IdentifierReference> fields, ITaskGuideEnvironment env)
        {
            RelatedItemActions.ForEach(a => a.GetUsedFieldsInExpressions(fields, env));
            CaseAction?.GetUsedFieldsInExpressions(fields, env);

            // DefaultEmpty lets a null CaseActions list count as empty.
            foreach (var ca in CaseActions.DefaultEmpty())
            {
                ca.GetUsedFieldsInExpressions(fields, env);
            }
        }

        /// <summary>
        /// Header layout references come first, and the Visible expression is appended only when it
        /// is non-empty.
        /// </summary>
        public virtual IEnumerable<Tuple<IEnumerable<RecordTypeDefinition>, string>> GetDisplayVarReferences(GetDisplayVarReferencesArgs args)
        {
            IEnumerable<Tuple<IEnumerable<RecordTypeDefinition>, string>> result = Enumerable.Empty<Tuple<IEnumerable<RecordTypeDefinition>, string>>();

            if (HeaderLayout != null)
                result = result.Concat(HeaderLayout.GetDisplayVarReferences(args));

            if(!string.IsNullOrEmpty(Visible))
                result = result.Append(args.CreateDisplayPair(Visible));

            return result;
        }
    }
}
