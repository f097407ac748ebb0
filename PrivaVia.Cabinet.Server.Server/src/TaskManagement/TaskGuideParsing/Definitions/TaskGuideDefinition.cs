/*
 * Maps the TaskGuide XML root onto an object that XmlSerializer fills from the schema's attributes
 * and child elements. After parsing, callers add the data that does not come from the XML: used
 * field variables, layout XML, scripts and validators. Several variable and validator lists are
 * built lazily and cached, and RegisterGlobalFieldsVariables and the ReferableValidatorItems
 * setter clear the caches that depend on them. Query methods then walk variables, validators,
 * actions, record types, guide info and the main process. From that walk they collect
 * display-variable references, expanded through variable dependencies and flattened to scoped
 * strings, along with used identifiers, display fields and referenced record types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using PrivaVia;
using PrivaVia.Cabinet.Server.Server.TaskManagement.AppSettings;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideFields;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions.Features;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Helpers;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.Comparison;
using PrivaVia.ErrorHandling;
using PrivaVia.Linq;
using PrivaVia.Utility;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.Product.F2.Common.TaskManagement.Layout;
using FieldReference = PrivaVia.Product.F2.Common.TaskManagement.FieldReference;


namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
	/// <summary>
	/// XmlSerializer reads only members without XmlIgnore; every XmlIgnore member is computed from
	/// other members or set by callers after deserialization.
	/// </summary>
	[XmlRoot("TaskGuide", Namespace = "http://schemas.example/taskguide/guide/schema/2011/07/01")]
	public class TaskGuideDefinition
	{
		/// <summary>
		/// Separates record-type names from the variable name in CollapseDisplayVarReference; for
		/// example, scope [Order] and variable "Total" become "Order&amp;&amp;&amp;Total".
		/// </summary>
		[XmlIgnore]
		public const string DisplayVarsScopeDelimiter = "&&&";

		/// <summary>
		/// Backing field for Types; the getter replaces a null value with an empty TypesDefinition
		/// whose Records list is empty, so record registration can add to it.
		/// </summary>
		[XmlIgnore]
		private TypesDefinition types;

		#region Attributes

		[XmlAttribute("Title")]
		public string Title { get; set; }

		[XmlAttribute("AttachedKeyword")]
		public string AttachedKeyword { get; set; }

		[XmlAttribute("KeywordMatch")]
		public KeywordMatchEnum KeywordMatch { get; set; }

		[XmlAttribute("ProcessStepEnumTypeId")]
		public string ProcessStepEnumTypeId { get; set; }

		[XmlAttribute("RubyScriptsExpectFieldValuesAsStrings")]
		public bool RubyScriptsExpectFieldValuesAsStrings { get; set; }

		[XmlAttribute("VersionNumber")]
		public string VersionNumber { get; set; }

		[XmlAttribute("DataVersion")]
		public string DataVersion { get; set; }

		#endregion

		#region Child nodes

		[XmlArray("Usings")]
		[XmlArrayItem("Shared", typeof(string))]
		public List<string> Usings { get; set; }

		[XmlElement("Features")]
		public FeaturesDefinition Features { get; set; }

		/// <summary>
		/// These feature shortcuts read Features and return null, false or a default when the
		/// Features element or the specific child element is missing.
		/// </summary>
		[XmlIgnore]
		public LayoutVersionEnum? LayoutVersion => Features?.LayoutVersion?.Name;

		/// <summary>
		/// True only when the Localize element is present and its flag is true; a missing element
		/// counts as false.
		/// </summary>
		[XmlIgnore]
		public bool Localize => Features?.Localize?.Localize == true;

		[XmlIgnore]
		public bool HideTaskCompletion => Features?.HideTaskCompletion?.Value == true;

		[XmlIgnore]
		public bool HideProgressBar => Features?.HideProgressBar?.Value == true;

		[XmlIgnore]
		public string TabHeaderText => Features?.TabHeaderText?.Value;

		[XmlIgnore]
		public TaskGuideThemeEnum? Theme => Features?.Theme;

		/// <summary>
		/// When the element is missing, the value falls back to the parsing app setting rather than
		/// to false.
		/// </summary>
		[XmlIgnore]
		public bool TransactionalTaskExecution => Features?.TransactionalTaskExecution?.Value ?? TaskGuideParsingAppSettings.DefaultTransactionalTaskExecution;

		/// <summary>
		/// Does not read the guide; the value comes only from TaskManagementAppSettings.
		/// </summary>
		[XmlIgnore]
		public bool AddWritableToReadOnly => TaskManagementAppSettings.AddWritableToReadOnly;

		[XmlIgnore]
		public TextRenderingEngine TextRenderingEngine => Features?.TextRenderingEngine ?? TaskGuideParsingAppSettings.DefaultTextRenderingEngine;

		/// <summary>
		/// A missing Features element or a missing AutoNavigate setting both give None.
		/// </summary>
		[XmlIgnore]
		public AutoNavigateEnum AutoNavigate => Features?.AutoNavigate ?? AutoNavigateEnum.None;

		[XmlElement("Initialization")]
		public InitializationDefinition Initialization { get; set; }

		[XmlElement("OnTaskGuideOpened")]
		public OnTaskGuideOpenedDefinition OnTaskGuideOpened { get; set; }

		[XmlElement("GuideVisibility")]
		public GuideVisibilityDefinition GuideVisibility { get; set; }

		[XmlElement("Variants")]
		public VariantsDefinition Variants { get; set; }

		[XmlElement("Variables")]
		public VariablesDefinition Variables { get; set; }

		/// <summary>
		/// Filled only by RegisterGlobalFieldsVariables and created empty in the constructor; it
		/// feeds NamedVariables and NamedVars but is left out of the WithoutFieldsVariables lists.
		/// </summary>
		[XmlIgnore]
		protected List<VariableDefinition> GlobalFieldsVariables { get; set; }

		[XmlElement("SearchTemplates")]
		public TaskGuideSearchTemplatesDefinition SearchTemplates { get; set; }

		[XmlElement("Types")]
		public TypesDefinition Types
		{
			// Lazy creation means Types.Records is not null when the getter had to build the
			// object, which GetOrCreateRecordDefinition and FindRecord rely on.
			get
			{
				if (types == null)
				{
					types = new TypesDefinition();
					types.Records = new List<RecordDefinition>();
				}

				return types;
			}
			set { types = value; }
		}

		/// <summary>
		/// The element name picks the subclass: "Action" deserializes as ActionTaskActionDefinition
		/// and "WebPush" as ActionTaskWebPushDefinition; callers read the list through DefaultEmpty
		/// so a null list acts as empty.
		/// </summary>
		[XmlArray("Actions")]
		[XmlArrayItem("Action", typeof(ActionTaskActionDefinition))]
		[XmlArrayItem("WebPush", typeof(ActionTaskWebPushDefinition))]
		public List<ActionTaskBaseActionDefinition> Actions { get; set; }

		[XmlElement("Description")]
		public string Description { get; set; }

		[XmlElement("GuideData")]
		public GuideInfoDataDefinition GuideInfoData { get; set; }

		[XmlElement("MainProcess")]
		public ProcessDefinition Process { get; set; }

		/// <summary>
		/// Not read from XML; the constructor starts it as an empty FormsDefinition.
		/// </summary>
		[XmlIgnore]
		public FormsDefinition UsedForms { get; set; }

		#endregion

		#region Not schema data

		[XmlIgnore]
		public string Key { get; set; }

		[XmlIgnore]
		public string FileName { get; set; }

		/// <summary>
		/// The usings defined in this definition plus those transitively referenced.
		/// </summary>
		[XmlIgnore]
		public List<string> TransitiveUsings { get; set; } = new List<string>();

		/// <summary>
		/// Scripts attached to the TaskGuide root.
		/// </summary>
		[XmlIgnore]
		public TaskScriptsDefinition Scripts { get; set; }

		/// <summary>
		/// The header, body and sidebar entries are assigned by GenerateLayoutXml; the other
		/// XmlDBDetails properties are set by callers.
		/// </summary>
		[XmlIgnore]
		public XmlDBDetails HeaderLayoutXml { get; set; }

		[XmlIgnore]
		public XmlDBDetails BodyLayoutXml { get; set; }

		[XmlIgnore]
		public XmlDBDetails SideBarXml { get; set; }

		[XmlIgnore]
		public XmlDBDetails InfoFieldsXml { get; set; }

		[XmlIgnore]
		public XmlDBDetails ScriptsXml { get; set; }

		[XmlIgnore]
		public XmlDBDetails SearchTemplatesXml { get; set; }

		[XmlIgnore]
		public List<VariableBaseDefinition> NamedVars
		{
			get
			{
				// The list is built once and kept. Registering field variables resets it, so the
				// next read includes them.
				if (_namedVars == null)
				{
					// Variants come before NamedVariables, and that order decides which entry the
					// Distinct in DistinctNamedVars keeps when the same name appears in both.
					_namedVars = Enumerable.Empty<VariableBaseDefinition>()
						.ConcatDefaultEmpty(Variants?.VariantItems?.Cast<VariableBaseDefinition>())
						.ConcatDefaultEmpty(NamedVariables.Cast<VariableBaseDefinition>())
						.ToList();
				}
				return _namedVars;
			}
		}

		[XmlIgnore]
		public List<VariableBaseDefinition> NamedVarsWithoutFieldsVariables
		{
			// Holds variants and declared variables only. It is cached on first read, so later
			// edits to Variants or Variables are not reflected.
			get
			{
				if (_namedVarsWithoutFieldsVariables == null)
				{
					_namedVarsWithoutFieldsVariables = Enumerable.Empty<VariableBaseDefinition>()
						.ConcatDefaultEmpty(Variants?.VariantItems?.Cast<VariableBaseDefinition>())
						.ConcatDefaultEmpty(Variables?.VariableItems?.Cast<VariableBaseDefinition>())
						.ToList();
				}
				return _namedVarsWithoutFieldsVariables;
			}
		}

		[XmlIgnore]
		public Dictionary<string, VariableBaseDefinition> DistinctNamedVars
		{
			get
			{
				if (_distinctNamedVars == null)
				{
					// Distinct by Name runs before ToDictionary, so repeated names do not make
					// ToDictionary throw on a duplicate key; the cache is cleared by
					// RegisterGlobalFieldsVariables.
					_distinctNamedVars = NamedVars
						.Distinct(EqualityComparers.FromValueSelector<VariableBaseDefinition>(v => v.Name))
						.ToDictionary(v => v.Name);
				}
				return _distinctNamedVars;
			}
		}

		[XmlIgnore]
		public Dictionary<string, VariableBaseDefinition> DistinctNamedVarsWithoutFieldsVariables
		{
			get
			{
				if (_distinctNamedVarsWithoutFieldsVariables == null)
				{
					// Same de-duplication as DistinctNamedVars, but over the list that excludes
					// the registered field variables.
					_distinctNamedVarsWithoutFieldsVariables = NamedVarsWithoutFieldsVariables
						.Distinct(EqualityComparers.FromValueSelector<VariableBaseDefinition>(v => v.Name))
						.ToDictionary(v => v.Name);
				}
				return _distinctNamedVarsWithoutFieldsVariables;
			}
		}

		/// <summary>
		/// Not cached: each read builds a new list of declared variables followed by the registered
		/// global field variables.
		/// </summary>
		[XmlIgnore]
		public List<VariableDefinition> NamedVariables =>
			Enumerable.Empty<VariableDefinition>().ConcatDefaultEmpty(Variables?.VariableItems).ConcatDefaultEmpty(GlobalFieldsVariables).ToList();

		[XmlIgnore]
		public IEnumerable<VariableDefinition> AnonymousVariables
		{
			get { return PrivateAnonymousVariables; }
		}

		/// <summary>
		/// The set uses AnonymousVarComparer, so adding a variable that compares equal to one
		/// already present has no effect.
		/// </summary>
		public HashSet<VariableDefinition> PrivateAnonymousVariables { get; set; } = new HashSet<VariableDefinition>(VariableBaseDefinition.AnonymousVarComparer);

		public void AddAnonymousVariable(VariableDefinition var)
		{
			PrivateAnonymousVariables.Add(var);
		}

		/// <summary>
		/// Registers the variables for the used fields. <code>usedFields</code> must have its <code>UsedFieldReferences</code> and <code>UsedRecordDefinitions</code> populated.
		/// </summary>
		public void RegisterUsedFieldVariables(InfoFieldsDefinition usedFields)
		{
			// Global field variables go in first, and then record-level field variables are
			// attached to the record definitions in Types.
			RegisterGlobalFieldsVariables(usedFields.Variables);
			RegisterUsedRecordFieldsVariablesForUsedFieldsRecords(usedFields.GetRecordTypes());
		}

		public void RegisterGlobalFieldsVariables(IEnumerable<FieldsVariableDefinition> variables)
		{
			// Clearing before AddRange replaces the earlier registration, so calling this twice
			// does not duplicate variables.
			GlobalFieldsVariables.Clear();
			GlobalFieldsVariables.AddRange(variables.Select(v => new VariableDefinition(v)));
			// Resets every cache built from GlobalFieldsVariables;
			// _namedVarsWithoutFieldsVariables is kept because it never includes them.
			_namedVars = null;
			_distinctNamedVars = null;
			_distinctNamedVarsWithoutFieldsVariables = null;
		}



		private void RegisterUsedRecordFieldsVariablesForUsedFieldsRecords(IEnumerable<RecordTypeDefinition> records)
		{
			foreach (RecordTypeDefinition record in records)
			{
				IEnumerable<VariableDefinition> variables = record.Variables.Select(v => new VariableDefinition(v));
				// Record types with no variables get no RecordDefinition, so Types.Records grows
				// only for records that actually contribute variables.
				if (variables.Any())
				{
					RecordDefinition recordDef = GetOrCreateRecordDefinition(record.Name);
					recordDef.SetExternalVariables(variables);
				}
			}
		}

		private RecordDefinition GetOrCreateRecordDefinition(string recordTypeName)
		{
			// Records are matched by Extends against the record type name; when several match,
			// only the first one is used.
			RecordDefinition rec = Types.Records.FirstOrDefault(def => def.Extends == recordTypeName);

			if (rec == null)
			{
				// The new definition is added to Types.Records so later lookups, FindRecord and
				// GetDisplayVarReferences see it.
				rec = new RecordDefinition(){Extends = recordTypeName};
				Types.Records.Add(rec);
			}

			return rec;
		}

		public void GetReferencedIdentifiersInVars(HashSet<IdentifierReference> fields, ITaskGuideEnvironment env)
		{
			// Covers variants, declared variables and anonymous variables, but not the registered
			// field variables.
			NamedVarsWithoutFieldsVariables
				.DoForEach(v => v.GetReferencedIdentifiers(fields, null, env));

			AnonymousVariables
				.DoForEach(v => v.GetReferencedIdentifiers(fields, null, env));
		}

		#endregion

		#region Validator Items

		/// <summary>
		/// Validation classes which can be referred to in ruby scripts.
		/// </summary>
		[XmlArray("Validators")]
		[XmlArrayItem("InlineValidator", typeof(InlineValidatorDefinition))]
		public List<InlineValidatorDefinition> ValidatorItems { get; set; }

		[XmlIgnore]
		public List<InlineValidatorDefinition> ReferableValidatorItems
		{
			// Setting the list clears the NamedValidators cache so the next read merges the new
			// referable validators.
			get => _referableValidators;
			set
			{
				_referableValidators = value;
				_namedValidators = null;
			}
		}

		[XmlIgnore]
		public List<InlineValidatorDefinition> NamedValidators
		{
			get
			{
				if (_namedValidators == null)
				{
					// Inline validators come first, then referable ones; the result is cached
					// until ReferableValidatorItems or NamedValidators is assigned.
					_namedValidators = Enumerable.Empty<InlineValidatorDefinition>()
						.ConcatDefaultEmpty(ValidatorItems)
						.ConcatDefaultEmpty(ReferableValidatorItems)
						.ToList();
				}
				return _namedValidators;
			}
			set { _namedValidators = value; }
		}

		[XmlIgnore]
		public List<InlineValidatorDefinition> AnonymousValidators { get; set; } = new List<InlineValidatorDefinition>();

		#endregion

		#region Compilation data

		[XmlIgnore]
		public DateTime LastModified { get; set; }

		[XmlIgnore]
		public string Checksum { get; set; }

		[XmlIgnore]
		public List<F2ScriptDefinition> F2Scripts { get; } = new List<F2ScriptDefinition>();

		/// <summary>
		/// One caching instance per guide; GetDependencies uses it to pull identifiers out of
		/// variable expressions.
		/// </summary>
		[XmlIgnore]
		public VarUtil VarUtil { get; } = VarUtil.CachingVarUtil();

		#endregion
		#region Private fields

		private List<InlineValidatorDefinition> _referableValidators;
		private List<InlineValidatorDefinition> _namedValidators;

		private List<VariableBaseDefinition> _namedVars;
		private List<VariableBaseDefinition> _namedVarsWithoutFieldsVariables;
		private Dictionary<string, VariableBaseDefinition> _distinctNamedVars;
		private Dictionary<string, VariableBaseDefinition> _distinctNamedVarsWithoutFieldsVariables;

		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="TaskGuideDefinition"/> class.
		/// </summary>
		public TaskGuideDefinition()
		{
			// These defaults keep the members non-null; XmlSerializer runs this constructor and
			// then overwrites any members whose elements appear in the XML.
			Title = "";
			AttachedKeyword = "";
			GuideInfoData = new GuideInfoDataDefinition();
			Variables = new VariablesDefinition();
			GlobalFieldsVariables = new List<VariableDefinition>();
			UsedForms = new FormsDefinition();
		}

		/// <summary>
		/// GuideInfoData is null-checked here, but Process is called directly, so a MainProcess
		/// element is required.
		/// </summary>
		public void GenerateLayoutXml()
		{
			HeaderLayoutXml = LayoutHelper.GetLayoutDetails(GuideInfoData?.HeaderLayout);
			BodyLayoutXml = LayoutHelper.GetLayoutDetails(GuideInfoData?.Layout);
			SideBarXml = LayoutHelper.GetLayoutDetails(GuideInfoData?.SideBar);
			Process.GenerateLayoutXml();
		}

		public string[] GetReferencedFormKeys()
		{
			return Process.GetReferencedFormKeys().ToArray();
		}

		/// <summary>
		/// Builds a lookup of variables keyed by (record scope, name) and gathers raw display
		/// references from guide validators and actions, record-level actions and validators, guide
		/// info, the process and the forms. It then expands each reference through GetDependencies
		/// and flattens it to a string.
		/// </summary>
		public HashSet<string> GetDisplayVarReferences(ITaskGuideEnvironment env)
		{
			GetDisplayVarReferencesArgs args = new GetDisplayVarReferencesArgs(env.AllInfoFields, Enumerable.Empty<RecordTypeDefinition>());

			// The key comparer compares scopes as sequences of record type names, so two separate
			// singleton sequences holding the same record type produce the same key.
			Dictionary<Tuple<IEnumerable<RecordTypeDefinition>, string>, VariableBaseDefinition> varLookup =
				new Dictionary<Tuple<IEnumerable<RecordTypeDefinition>, string>, VariableBaseDefinition>(
					EqualityComparers.AsTupleComparer(
						EqualityComparers.FromSeqValueSelector<IEnumerable<RecordTypeDefinition>>(l =>
							l.Select(rt => rt.Name)),
						EqualityComparer<string>.Default));

			if (NamedVars != null)
			{
				// An empty scope marks guide-level variables; record-level ones are added below
				// with a singleton scope.
				IEnumerable<RecordTypeDefinition> vs = Enumerable.Empty<RecordTypeDefinition>();
				// Only the distinct named variables are added, so a repeated name in the guide
				// scope keeps the variable that DistinctNamedVars keeps.
				foreach (VariableBaseDefinition v in DistinctNamedVars.Values)
					varLookup.Add(Tuple.Create(vs, v.Name), v);
			}

			IEnumerable<Tuple<IEnumerable<RecordTypeDefinition>, string>> varRefs =
				Enumerable.Empty<Tuple<IEnumerable<RecordTypeDefinition>, string>>();

			IEnumerable<InlineValidatorDefinition> validators = NamedValidators
				.ConcatDefaultEmpty(AnonymousValidators);

			if (validators != null)
			{
				IEnumerable<RecordTypeDefinition> vs = Enumerable.Empty<RecordTypeDefinition>();
				foreach (InlineValidatorDefinition v in validators)
					varRefs = varRefs.ConcatDefaultEmpty(v.GetDisplayVarReferences(args));
			}

			IEnumerable<Tuple<IEnumerable<RecordTypeDefinition>, string>> guideRefs =
				Enumerable.Empty<Tuple<IEnumerable<RecordTypeDefinition>, string>>();
			foreach (ActionTaskBaseActionDefinition action in Actions.DefaultEmpty())
			{
				guideRefs = guideRefs.ConcatDefaultEmpty(action.GetDisplayVarReferences(args));
			}

			// Each record definition's variables, actions and validators are scoped to the record
			// type named by its Extends, so a record variable does not clash with a guide variable
			// of the same name.
			foreach (RecordDefinition recDef in Types.Records)
			{
				RecordTypeDefinition recDefRecType = env.AllInfoFields.GetRecordType(recDef.Extends);
				IEnumerable<RecordTypeDefinition> recDefRecTypes = recDefRecType.AsSingleton();

				if (recDef.NamedVars != null)
				{
					foreach (VariableBaseDefinition v in recDef.DistinctNamedVars.Values)
						varLookup.Add(Tuple.Create(recDefRecTypes, v.Name), v);
				}
				if (recDef.Actions != null)
				{
					foreach (ActionTaskBaseActionDefinition action in recDef.Actions)
					{
						// PushRecordScope gives nested references the record type, so they resolve
						// against the record-scoped lookup entries.
						guideRefs = guideRefs.ConcatDefaultEmpty(action.GetDisplayVarReferences(args.PushRecordScope(recDefRecType)));
					}
				}
				validators = recDef.NamedValidators.ConcatDefaultEmpty(recDef.AnonymousValidators);
				if (validators != null)
				{
					foreach (InlineValidatorDefinition v in validators)
						varRefs = varRefs.ConcatDefaultEmpty(v.GetDisplayVarReferences(args.PushRecordScope(recDefRecType)));
				}
			}

			IEnumerable<Tuple<IEnumerable<RecordTypeDefinition>, string>> guideInfoRefs =
				GuideInfoData?.GetDisplayVarReferences(args);
			IEnumerable<Tuple<IEnumerable<RecordTypeDefinition>, string>> processRefs =
				Process?.GetDisplayVarReferences(args);
			IEnumerable<Tuple<IEnumerable<RecordTypeDefinition>, string>> formRefs =
				env.Forms.GetDisplayVarReferences(args);

			// Only names that resolve to variables reach the result. For example, if guide
			// variable Total is "Price * Qty" and Price and Qty are plain fields, a reference to
			// Total gives {"Total"}.
			return guideRefs
				.ConcatDefaultEmpty(varRefs)
				.ConcatDefaultEmpty(guideInfoRefs)
				.ConcatDefaultEmpty(processRefs)
				.ConcatDefaultEmpty(formRefs)
				.SelectMany(d => GetDependencies(d, varLookup, env))
				.Select(CollapseDisplayVarReference)
				.ToHashSet();
		}

		public TaskDefinition GetTaskByItemKey(string itemKey)
		{
			// Searches the main process and its sub-processes depth first and returns the first
			// task with a matching ItemKey, or null.
			return Process.AsDepthFirstEnumerable(p => p.Processes.DefaultEmpty())
				.SelectMany(p => p.Tasks.DefaultEmpty())
				.FirstOrDefault(t => t.ItemKey == itemKey);
		}

		public Type GetTypeOfTaskItem(string itemKey)
		{
			return GetTaskByItemKey(itemKey)?.GetType();
		}

		/// <summary>
		/// A null itemKey targets the dossier. Any other key must name a task whose exact type is
		/// MatterTaskDefinition, so a subclass also throws ArgumentException.
		/// </summary>
		public ActionTargetType GetActionTargetType(string itemKey)
		{
			if (itemKey != null)
			{
				Type taskItemType = GetTypeOfTaskItem(itemKey);
				if (taskItemType == null)
					throw new ValidationException($"Could not locate task with ItemKey = '{itemKey}'.");
				if (taskItemType != typeof(MatterTaskDefinition))
					throw new ArgumentException("ItemKey target should be Matter.");
				return ActionTargetType.MatterTask;
			}

			return ActionTargetType.Dossier;
		}

		private string CollapseDisplayVarReference(Tuple<IEnumerable<RecordTypeDefinition>, string> display)
		{
			// Guide-level references stay bare names; scoped ones join every scope name and then
			// the variable name with the delimiter.
			if (display.Item1.Any())
				return string.Join(DisplayVarsScopeDelimiter, display.Item1.Select(r => r.Name)) + DisplayVarsScopeDelimiter + display.Item2;
			return display.Item2;
		}

		/// <summary>
		/// Starts from the referenced non-Document fields and adds identifiers from variables,
		/// record types, process expressions, actions, F2 scripts and root scripts; the set merges
		/// duplicates.
		/// </summary>
		public HashSet<IdentifierReference> GetUsedIdentifiers(ITaskGuideEnvironment env)
		{
			HashSet<FieldReference> fields = new HashSet<FieldReference>();
			GetReferencedFields(env, fields);
			HashSet<IdentifierReference> fieldNames = fields
				.Where(fr => fr.Type != FieldReference.ReferenceType.Document)
				.Select(f => new IdentifierReference(f))
				.ToHashSet();

			GetReferencedIdentifiersInVars(fieldNames, env);
			Types.GetReferencedGlobalIdentifiers(fieldNames, env);
			Process?.GetUsedFieldsInExpressions(fieldNames, env);
			Actions.DefaultEmpty().DoForEach(a => a.GetUsedFieldsInExpressions(fieldNames, env));

			fieldNames.AddRange(UsedFieldsForF2Scripts(env));

			if(Scripts != null)
				fieldNames.AddRange(Scripts.GetReferencedFields());

			return fieldNames;
		}

		private IEnumerable<IdentifierReference> UsedFieldsForF2Scripts(ITaskGuideEnvironment env)
		{
			return F2Scripts.SelectMany(s => UsedFieldsForF2Script(s, env));
		}

		private IEnumerable<IdentifierReference> UsedFieldsForF2Script(F2ScriptDefinition script, ITaskGuideEnvironment env)
		{
			// A new execution service is created for each script.
			var serviceSingle = new Scripting.F2Script.F2ScriptExecutionService();

			// The converted script must exist before GetReferencedIdentifiers reads it, so this
			// call comes first.
			script.AddConvertedInfoIfMissing(env.AllIdentifierDeclarations);

			var result = serviceSingle.GetReferencedIdentifiers(script.ConvertedScript);

			return result;
		}

		public HashSet<DisplayFieldProperty> GetDisplayFields(ITaskGuideEnvironment env)
		{
			HashSet<FieldReference> fields = new HashSet<FieldReference>();
			// Each of these query methods collects the referenced fields again from scratch
			// instead of sharing one set.
			GetReferencedFields(env, fields);
			return fields.Where(fr => fr.Type == FieldReference.ReferenceType.DisplayField).Select(fr => new DisplayFieldProperty(fr.Name, fr.Format)).ToHashSet();
		}

		public List<AutoCompleteDefinition> GetAutoCompleterDefinitions(ITaskGuideEnvironment env)
		{
			HashSet<FieldReference> fields = new HashSet<FieldReference>();
			GetReferencedFields(env, fields);
			return fields.Where(r => r.AutoComplete != null).Select(r => r.AutoComplete).ToList();
		}

		public DisplayFieldReferences GetDisplayFieldReferences(ITaskGuideEnvironment env)
		{
			return DisplayFieldReferences.CreateDisplayFieldReferences(GetDisplayFields(env), env);
		}

		/// <summary>
		/// Combines record types reached through list fields with those named by record
		/// definitions, and drops record definitions whose type cannot be resolved.
		/// </summary>
		public IReadOnlyCollection<RecordTypeDefinition> GetReferencedRecords(ITaskGuideEnvironment env)
		{
			HashSet<FieldReference> fields = new HashSet<FieldReference>();
			GetReferencedFields(env, fields);

			// The references to records and the names of record types in the task guide itself
			return fields
				.Where(f => f.Type == FieldReference.ReferenceType.ListField)
				.Select(f => env.AllInfoFields.GetRecordTypeFromListName(f.Name, true))
				.Union(
					env.Guide.Types
						.Records
						.Select(r => env.AllInfoFields.GetRecordTypeFromRecordName(r.Extends, false))
						.Where(rt => rt != null)
				)
				.ToReadOnlyCollection();
		}

		public void GetReferencedFields(ITaskGuideEnvironment env, HashSet<FieldReference> fields)
		{
			// Adds into the caller's set. GuideInfoData is not null-checked, because the
			// constructor creates it.
			GuideInfoData.GetReferencedFields(fields);
			Process?.GetReferencedFields(env, fields);
		}


		#region Private methods

		/// <summary>
		/// Three cases. A reference found in its own scope is yielded and its expression's
		/// identifiers are followed in that scope. A reference found only at guide scope is yielded
		/// and followed at guide scope. Otherwise the name itself is parsed and its parts are
		/// followed.
		/// </summary>
		private IEnumerable<Tuple<IEnumerable<RecordTypeDefinition>, string>> GetDependencies(Tuple<IEnumerable<RecordTypeDefinition>, string> display, Dictionary<Tuple<IEnumerable<RecordTypeDefinition>, string>, VariableBaseDefinition> varLookup, ITaskGuideEnvironment env)
		{
			if (varLookup.TryGetValue(display, out VariableBaseDefinition d))
			{
				yield return display;

				HashSet<IdentifierReference> references = new HashSet<IdentifierReference>();
				// The case references come from the first record in the scope, or from the guide
				// when the scope is empty.
				VarUtil.GetIdentifiersFromExpression(d.GetExpressionString(), references, env.GetCaseReferences(display.Item1.FirstOrDefault()?.Name));
				foreach (var re in references)
				{
					// A lambda over a list moves the scope to the list's record type. That type is
					// resolved from identifier declarations, then from the guide's named
					// variables, then from a variable in the lookup with the same scope.
					if (re is LambdaIdentifierReference lambdaRef)
					{
						RecordTypeDefinition recordType = null;
						IIdentifierDeclarationLookup declarations = env.AllIdentifierDeclarations;
						if (declarations.IsIdentifier(lambdaRef.Parent.Name))
						{
							IdentifierDefinition identifier = declarations.GetIdentifier(lambdaRef.Parent.Name);
							recordType = env.AllInfoFields.GetRecordTypeFromListTypeName(identifier.Type.TypeName(), false);
						}

						if (recordType == null)
						{
							string listTypeName = env.Guide.NamedVariables.FirstOrDefault(variable => variable.Name == lambdaRef.Parent.Name)?.Type;
							if (listTypeName != null)
								recordType = env.AllInfoFields.GetRecordTypeFromListTypeName(listTypeName, true);
						}

						if (recordType == null)
						{
							if (varLookup.TryGetValue(Tuple.Create(display.Item1, lambdaRef.Parent.Name), out VariableBaseDefinition parentVar)
								&& parentVar is VariableDefinition parentVariable)
								recordType = env.AllInfoFields.GetRecordTypeFromListTypeName(parentVariable.Type, true);
						}

						if (recordType != null)
							display = Tuple.Create(recordType.AsSingleton(), display.Item2);
						else
							throw new ValidationException("Cannot find record scope for '" + lambdaRef.Parent.Name + "'.");
					}

					foreach (Tuple<IEnumerable<RecordTypeDefinition>, string> dependency in GetDependencies(Tuple.Create(display.Item1, re.Name), varLookup, env))
						yield return dependency;
				}
			}
			else
			{
				// A name not found in a record scope falls back to the guide-level variable with
				// the same name.
				Tuple<IEnumerable<RecordTypeDefinition>, string> globalVar = Tuple.Create(Enumerable.Empty<RecordTypeDefinition>(), display.Item2);
				if (varLookup.TryGetValue(globalVar, out d))
				{
					yield return globalVar;

					HashSet<IdentifierReference> references = new HashSet<IdentifierReference>();
					VarUtil.GetIdentifiersFromExpression(d.GetExpressionString(), references, env.GetCaseReferences(null));
					foreach (var dependency in references.SelectMany(re => GetDependencies(Tuple.Create(Enumerable.Empty<RecordTypeDefinition>(), re.Name), varLookup, env)))
						yield return dependency;
				}
				else
				{
					// Future group var
					HashSet<IdentifierReference> lambdaReferences = new HashSet<IdentifierReference>();
					// Parsing the name only matters when it splits into other identifiers: {A} for
					// name "A" stops here, while {A, B} follows both.
					VarUtil.GetIdentifiersFromExpression(display.Item2, lambdaReferences, env.GetCaseReferences(display.Item1.FirstOrDefault()?.Name));
					if (lambdaReferences.Count > 1 || (lambdaReferences.Count == 1 && display.Item2 != lambdaReferences.First().Name))
					{
						foreach (Tuple<IEnumerable<RecordTypeDefinition>, string> dependency in lambdaReferences.SelectMany(re => GetDependencies(Tuple.Create(display.Item1, re.Name), varLookup, env)))
							yield return dependency;
					}
				}
			}
		}

		public RecordDefinition FindRecord(string recordName)
		{
			// Compares by record type name against Extends and returns null when no record
			// definition matches.
			return Types.Records.FirstOrDefault(r => r.Extends == recordName);
		}

		public RecordDefinition FindRecord(RecordTypeDefinition record) => FindRecord(record?.Name);

		#endregion
	}
}
