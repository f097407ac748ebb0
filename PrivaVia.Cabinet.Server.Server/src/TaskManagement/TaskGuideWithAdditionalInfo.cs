using System.Collections.Generic;
using System.Linq;
using PrivaVia.Database.Generic;
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Utility;
using CuttingEdge.Conditions;
using PrivaVia.Cabinet.Server.Server.Variants;
using PrivaVia.Cabinet.Server.Server.TaskManagement.ApprovalProcess;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    /// <summary>
    /// Represents a tree of tasks. It may contain a full selfservice taskguide, but not the corresponding PrivaVia.Shared.F2.SelfServiceTaskGuide.
    /// </summary>
    [Relation(null)]
    public class TaskGuideWithAdditionalInfo : TaskGuide
    {
        /// <summary>
        /// Contains the complete taskguide
        /// </summary>
        public Process Process { get; protected set; }

        /// <summary>
        /// Enumerates all forms of the taskguide
        /// </summary>
        public IEnumerable<Form> Forms { get { return FormList; } }

        /// <summary>
        /// Enumerates all autocompletes of the taskguide
        /// </summary>
        public IEnumerable<AutoCompleteItem> AutoCompletes { get { return AutoCompleteList; } }

        /// <summary>
        /// Enumerates all variants of the taskguide
        /// </summary>
        public IEnumerable<Variant> Variants { get { return VariantList; } }

        /// <summary>
        /// Enumerates all variables of the taskguide
        /// </summary>
        public IEnumerable<Variable> Variables { get { return VariableList; } }

        /// <summary>
        /// Enumerates all statevalidators of the taskguide
        /// </summary>
        public IEnumerable<StateValidator> StateValidators { get { return StateValidatorList; } }

        /// <summary>
        /// Enumerates all actions of the taskguide
        /// </summary>
        public IEnumerable<BaseAction> Actions { get { return ActionList; } }

        /// <summary>
        /// The layout XML of the header of the process steps in the taskguide.
        /// </summary>
        public XmlDBDetails HeaderLayoutXml { get; protected set; }

        /// <summary>
        /// The layout XML of the body of the process steps in the taskguide.
        /// </summary>
        public XmlDBDetails BodyLayoutXml { get; protected set; }

        /// <summary>
        /// The layout XML of the side bar of the process steps in the taskguide.
        /// </summary>
        public XmlDBDetails SideBarXml { get; protected set; }

        /// <summary>
        /// The layout XML for the info fields definition in the taskguide.
        /// </summary>
        public XmlDBDetails InfoFieldsXml { get; protected set; }

        /// <summary>
        /// The layout XML for the scripts definition in the taskguide.
        /// </summary>
        public XmlDBDetails ScriptsXml { get; protected set; }

        /// <summary>
        /// The layout XML for the searchtemplates in the taskguide.
        /// </summary>
        public XmlDBDetails SearchTemplatesXml { get; protected set; }

        /// <summary>
        /// The list that contains all forms in the taskguide.
        /// </summary>
        protected List<Form> FormList { get; set; }

        /// <summary>
        /// The list that contains all autocomplete items in the taskguide.
        /// </summary>
        protected List<AutoCompleteItem> AutoCompleteList { get; set; }

        /// <summary>
        /// The list that contains all variants in the taskguide.
        /// </summary>
        protected List<Variant> VariantList { get; set; }

        /// <summary>
        /// The list that contains all variables in the taskguide.
        /// </summary>
        protected List<Variable> VariableList { get; set; }

        /// <summary>
        /// The list that contains all state validators in the taskguide.
        /// </summary>
        protected List<StateValidator> StateValidatorList { get; set; }

        /// <summary>
        /// The list that contains all actions in the taskguide.
        /// </summary>
        protected List<BaseAction> ActionList { get; set; }

        /// <summary>
        /// Initializes a new instance of the TaskGuideWithAdditionalInfo class.
        /// </summary>
        /// <param name="title">The title of the taskguide.</param>
        /// <param name="taskGuideKey">An identification for the <see cref="TaskGuide"/>.</param>
        /// <param name="process">The main process that defines the taskguide tree.</param>
        /// <param name="forms">A list of all forms used in the taskguide.</param>
        /// <param name="autoCompletes">A list of all autocompletes used in the taskguide.</param>
        /// <param name="variants">A list of all variants used in the taskguide.</param>
        /// <param name="variables">A list of all variables used in the taskguide.</param>
        /// <param name="stateValidators">A list of all state validators used in the taskguide.</param>
        /// <param name="engineVersion">The version of the engine listed in the definition of the taskguide.</param>
        /// <param name="headerLayoutXml">The layout XML for the process step headers</param>
        /// <param name="bodyLayoutXml">The layout XML for the process step bodies.</param>
        /// <param name="sideBarXml">The layout XML for the process step side bars.</param>
        /// <param name="infoFieldsXml">The layout XML for the info fields definition in the taskguide.</param>
        /// <param name="scriptsXml">The layout XML for the scripts definition in the taskguide.</param>
        /// <param name="searchTemplatesXml">The layout XML for the searchtemplates in the taskguide.</param>
        /// <param name="fieldReferences">The @ shortened references used in the taskguide.</param>
        /// <param name="processStepEnumTypeId">The name string for the process step enumtype.</param>
        /// <param name="transactionalTaskExecution">Decides if isvalid is called for a task when saving it.</param>
        /// <param name="versionNumber">The version number of the TaskGuide.</param>
        /// <param name="dataVersion">The data version number of the TaskGuide.</param>
        /// <param name="lastModified">The last modified date of the TaskGuide.</param>
        /// <param name="checksum">The TaskGuides checksum</param>
        public TaskGuideWithAdditionalInfo(string title, string taskGuideKey, Process process, IEnumerable<Form> forms, IEnumerable<AutoCompleteItem> autoCompletes, List<Variant> variants, List<Variable> variables, List<StateValidator> stateValidators, List<BaseAction> actions, HashSet<string> visibleReferences, string engineVersion, XmlDBDetails headerLayoutXml, XmlDBDetails bodyLayoutXml, XmlDBDetails sideBarXml, XmlDBDetails infoFieldsXml, XmlDBDetails scriptsXml, XmlDBDetails searchTemplatesXml, TaskGuideFields.DisplayFieldReferences fieldReferences, bool rubyScriptsExpectFieldValuesAsStrings, string processStepEnumTypeId, string versionNumber, string dataVersion, System.DateTime lastModified, string checksum, string initializationTaskGuideScriptName, string onTaskGuideOpenedTaskGuideScriptName, LayoutVersionEnum? layoutVersion, bool localize, bool hideTaskCompletion, bool hideProgressBar, string tabHeaderText, TaskGuideThemeEnum? theme, bool transactionalTaskExecution, bool addWritableToReadonly, TextRenderingEngine textRenderingEngine, AutoNavigateEnum autoNavigate)
               : base(title, taskGuideKey, visibleReferences, engineVersion, fieldReferences, rubyScriptsExpectFieldValuesAsStrings, processStepEnumTypeId, versionNumber, dataVersion, lastModified, checksum, initializationTaskGuideScriptName, onTaskGuideOpenedTaskGuideScriptName, layoutVersion, localize, hideTaskCompletion, hideProgressBar, tabHeaderText, theme, transactionalTaskExecution, addWritableToReadonly, textRenderingEngine, autoNavigate)
        {
            // Forms are required, but the other collections may be null and fall back to empty
            // lists below.
            Condition.Requires(process, "process").IsNotNull();
            Condition.Requires(forms, "forms").IsNotNull();
            // An empty checksum fails here as well as null.
            Condition.Requires(checksum, "checksum").IsNotNullOrEmpty();

            this.Process = process;
            // Forms and autocompletes are copied into new lists, so later changes to the caller's
            // sequence are not seen. The variant, variable, validator and action lists are kept by
            // reference, so the caller's changes to them do show through.
            this.FormList = forms.ToList();
            this.AutoCompleteList = (autoCompletes ?? Enumerable.Empty<AutoCompleteItem>()).ToList();
            this.VariantList = variants ?? new List<Variant>();
            this.VariableList = variables ?? new List<Variable>();
            this.StateValidatorList = stateValidators ?? new List<StateValidator>();
            this.ActionList = actions ?? new List<BaseAction>();
            this.HeaderLayoutXml = headerLayoutXml;
            this.BodyLayoutXml = bodyLayoutXml;
            this.SideBarXml = sideBarXml;
            this.InfoFieldsXml = infoFieldsXml;
            this.ScriptsXml = scriptsXml;
            this.SearchTemplatesXml = searchTemplatesXml;

            // This runs after every list and XML property is assigned, since it is given the whole
            // taskguide. If it ran earlier, it could see null collections.
            process.CalculateTreeValues(this);

            // Each form gets a back-reference to this taskguide, so the forms must not be shared
            // with another instance.
            foreach (var f in this.FormList)
                f.RegisterTaskGuide(this);

            // Actions are registered last, so any lookups they make against this taskguide find
            // the forms and the tree already set up.
            foreach (var a in this.ActionList)
                a.RegisterExternals(this);
        }

        /// <summary>
        /// Uses the standard depth-first-searchtraversal to lookup all processes in the tree matching the given specification.
        /// </summary>
        /// <param name="predicate">The function that defines the lookup specification.</param>
        /// <returns>An IEnumerable with all processes matching the given specification.</returns>
        public IEnumerable<Process> FindProcesses(System.Func<Process, bool> predicate)
        {
            //deferred execution is handled in AsDepthFirstEnumerable
            return
                this.Process.AsDepthFirstEnumerable(p => p.ProcessList.DefaultEmpty())
                    .Where(predicate);
        }
        /// <summary>
        /// Uses the standard depth-first-searchtraversal to lookup all tasks in the tree matching the given specification.
        /// </summary>
        /// <param name="predicate">The function that defines the lookup specification.</param>
        /// <returns>An IEnumerable with all tasks matching the given specification.</returns>
        public IEnumerable<Task> FindTasks(System.Func<Task, bool> predicate)
        {
            //deferred execution is handled in AsDepthFirstEnumerable
            return
                FindProcesses(_ => true).SelectMany(p => p.TaskList.DefaultEmpty())
                    .Where(predicate);
        }
    }
}
