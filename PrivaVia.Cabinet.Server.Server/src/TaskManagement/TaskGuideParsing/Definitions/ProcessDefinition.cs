using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.Product.F2.Common.TaskManagement.Layout;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    /// <summary>
    /// Defines a process
    /// </summary>
    public class ProcessDefinition : TaskGuideItemDefinition
    {
        /// <summary>
        /// Title of the process, read from the ProcessTitle attribute.
        /// </summary>
        [XmlAttribute("ProcessTitle")]
        public string ProcessTitle { get; set; }

        /// <summary>
        /// Tells whether a ProcessTitle is specified.
        /// </summary>
        [XmlIgnore]
        public bool HasProcessTitle => !string.IsNullOrWhiteSpace(ProcessTitle);

        /// <summary>
        /// How the process navigates automatically.
        /// </summary>
        [XmlAttribute("AutoNavigate")]
        public AutoNavigateEnum AutoNavigate { get; set; }
        /// <summary>
        /// XmlSerializer sets this when the AutoNavigate attribute is present, which tells an
        /// absent attribute apart from the enum's default value.
        /// </summary>
        [XmlIgnore]
        public bool AutoNavigateSpecified { get; set; }

        /// <summary>
        /// List of sub processes
        /// </summary>
        [XmlArray("Processes")]
        [XmlArrayItem("Process")]
        public List<ProcessDefinition> Processes { get; set; }

        /// <summary>
        /// Test if there are any processes
        /// </summary>
        [XmlIgnore]
        public bool ContainsProcesses => Processes != null && Processes.Count > 0;

        /// <summary>
        /// List of tasks
        /// </summary>
        [XmlArray("Tasks")]
        public List<TaskDefinition> Tasks { get; set; }

        /// <summary>
        /// Test if there are any tasks.
        /// </summary>
        [XmlIgnore]
        public bool ContainsTasks => Tasks != null && Tasks.Count > 0;

        /// <summary>
        /// Deprecated due to lack of functionality.
        /// </summary>
        [XmlElement("Description")]
        public ExplanationDefinition ObsoleteDescription { get; set; }

        /// <summary>
        /// Deprecated due to lack of functionality.
        /// </summary>
        [XmlElement("Introduction")]
        public ExplanationDefinition ObsoleteIntroduction { get; set; }
        
        /// <summary>
        /// Make an defalt instance of the object.
        /// </summary>
        public ProcessDefinition()
        {
            // The lists start empty so the methods below can iterate them without null checks when
            // the XML has no Processes or Tasks.
            Processes = new List<ProcessDefinition>();
            Tasks = new List<TaskDefinition>();
        }

        /// <summary>
        /// Calls ParseLayouts for all tasks and sub-processes
        /// </summary>
        public override void ParseLayouts(ParseLayoutArgs args)
        {
            base.ParseLayouts(args);
            Tasks.ForEach(t => t.ParseLayouts(args));
            Processes.ForEach(p => p.ParseLayouts(args));
        }

        /// <summary>
        /// Calls GenerateLayoutXml on sub parts
        /// </summary>
        public override void GenerateLayoutXml()
        {
            base.GenerateLayoutXml();
            Tasks.ForEach(t => t.GenerateLayoutXml());
            Processes.ForEach(p => p.GenerateLayoutXml());
        }

        /// <summary>
        /// Returns enumerable of all FormKeys referenced by the tasks and sub-processes
        /// </summary>
        public IEnumerable<string> GetReferencedFormKeys()
        {
            // Form keys are collected from the whole subtree by recursing into sub-processes.
            var processFormKeys = Processes.Select(p => p.GetReferencedFormKeys()).SelectMany(keys => keys);
            var taskFormKeys = Tasks.Select(t => t.GetReferencedFormKeys()).SelectMany(keys => keys);
            // Union removes duplicates, so a form key used by several tasks appears once.
            return taskFormKeys.Union(processFormKeys);
        }

        /// <summary>
        /// Gets fields referenced by the ProcessDefinition
        /// </summary>
        /// <param name="env">TaskGuide environment to find records and fields at read-time.</param>
        /// <param name="fields">HashSet to put field references into</param>
        public override void GetReferencedFields(ITaskGuideEnvironment env, HashSet<FieldReference> fields)
        {
            base.GetReferencedFields(env, fields);

            Processes.ForEach(p => p.GetReferencedFields(env, fields));
            Tasks.ForEach(t => t.GetReferencedFields(env, fields));
        }

        /// <summary>
        /// Exposes all field names visible in expression such that they can be checked for security type warnings.
        /// </summary>
        public override void GetUsedFieldsInExpressions(HashSet<IdentifierReference> fields, ITaskGuideEnvironment env)
        {
            base.GetUsedFieldsInExpressions(fields, env);

            Processes?.ForEach(p => p.GetUsedFieldsInExpressions(fields, env));
            Tasks?.ForEach(t => t.GetUsedFieldsInExpressions(fields, env));
        }

        /// <summary>
        /// Gets variable references defined in definitions containing GenericExpression fields,
        /// along with the current DataSource's RecordType and additional Surrounding RecordTypes.
        /// </summary>
        public override IEnumerable<Tuple<IEnumerable<RecordTypeDefinition>, string>> GetDisplayVarReferences(GetDisplayVarReferencesArgs args)
        {
            IEnumerable<Tuple<IEnumerable<RecordTypeDefinition>, string>> result = base.GetDisplayVarReferences(args);

            if (Processes != null)
                result = result.Concat(Processes.SelectMany(p => p.GetDisplayVarReferences(args)));

            if (Tasks != null)
                result = result.Concat(Tasks.SelectMany(t => t.GetDisplayVarReferences(args)));
            return result;
        }
        
        /// <summary>
        /// Ensures that any DataSources contained in tasks are valid.
        /// </summary>
        public override void CheckDataSources(CheckArgs args)
        {
            Tasks.ForEach(t => t.CheckDataSources(args));
            Processes.ForEach(t => t.CheckDataSources(args));
        }

        /// <summary>
        /// Does per-xml-element validation.
        /// </summary>
        /// <param name="args">CheckArgs object with info from parent parser objects and place to report problems.</param>
        public override void Check(CheckArgs args)
        {
            // The process title is set on args before any checks so that errors from child tasks
            // carry it; a sub-process replaces it for the checks that follow.
            args.ProcessTitle = Title;

            base.Check(args);

            // A blank title is an error even though checking then continues.
            if (string.IsNullOrWhiteSpace(Title))
                args.Errors.Add(new CheckError($"The guide XML file: '{args.GuideKey}' contains a process where 'Title' is empty"));

            // Tasks are checked before sub-processes, and a sub-process leaves its own title in
            // args.ProcessTitle afterwards.
            Tasks.ForEach(t => t.Check(args));
            Processes.ForEach(p => p.Check(args));

            if (ObsoleteDescription != null)
            {
                // Deprecated elements only cause a warning and are not treated as errors.
                Logger.Warn($"In guide XML file for '{args.GuideKey}', process '{Title}'. Description on processes is deprecated. The element is ignored.");
            }
            if (ObsoleteIntroduction != null)
            {
                Logger.Warn($"In guide XML file for '{args.GuideKey}', process '{Title}'. Introduction on processes is deprecated. The element is ignored.");
            }
        }

        /// <summary>
        /// Processes have no ExecuteOn attributes to check.
        /// </summary>
        /// <param name="args">CheckArgs object with info from parent parser objects and place to report problems.</param>
        protected override void CheckExecuteOnAttributes(CheckArgs args)
        {
            // nothing here, it is ok
        }

        /// <summary>
        /// One static logger is shared by all process definitions.
        /// </summary>
        static log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(ProcessDefinition));
    }
}
