namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
	using UIRVariable = PrivaVia.F2.UIRules.Utility.Variable;
	using PrivaVia.Collections;
	using PrivaVia.Comparison;
	using PrivaVia.F2.UIRules.Utility;
	using PrivaVia.F2.UIRules.Utility.Types;
	using PrivaVia.Linq;
	using PrivaVia.Log;
	using PrivaVia.Product.F2.Common.TaskManagement;
	using PrivaVia.Product.F2.Common.TaskManagement.Fields;
	using PrivaVia.Product.F2.Common.TaskManagement.Utility;
	using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions;
	using System;
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// Manages environment creation and variable and property declaration.
	/// </summary>
	public class TaskGuideEnvironment : ITaskGuideEnvironment
	{
		private readonly Lazy<IIdentifierDeclarations> _usedIdentifierDeclarations;
		private readonly Lazy<IIdentifierDeclarations> _allIdentifierDeclarations;
		private readonly Lazy<TaskManagementReferenceTypes> _referenceTypes;
		

		/// <summary>
		/// Variables are compared by name alone, so two variables with the same name count as
		/// duplicates whatever their types.
		/// </summary>
		private static Func<UIRVariable, string> UIRVariableNameSelector => r => r.Name;
		private static IEqualityComparer<UIRVariable> UIRVariableNameComparer => EqualityComparers.FromValueSelector(UIRVariableNameSelector);

		/// <summary>
		/// Main task guide file
		/// </summary>
		public TaskGuideDefinition Guide { get; }
		/// <summary>
		/// All info fields
		/// </summary>
		public InfoFieldsDefinition AllInfoFields { get; }
		/// <summary>
		/// All forms
		/// </summary>
		public FormsDefinition Forms { get; }
		/// <summary>
		/// All task guides used to populate records
		/// </summary>
		public ICollection<TaskGuideDefinition> AllGuides { get; }
		/// <summary>
		/// Gets all builtin case properties for recordscope.
		/// Gets all global case reference identifiers used in the environment.
		/// </summary>
		/// <param name="recordScope">Optional record scope to get all forms and records builtin case extensionproperties for.</param>
		/// <returns>List of all builtin case properties and fields used in the environment</returns>
		public BinaryStackHashSet<string> GetCaseReferences(string recordScope)
		{
			// Only the global case fields are included when recordScope is null. Otherwise a
			// second set is built from that scope's record case fields, with the global set passed
			// as its second argument.
			var refs = new BinaryStackHashSet<string>(AllInfoFields?.GlobalCaseFields);
			if (recordScope != null)
				refs = new BinaryStackHashSet<string>(AllInfoFields?.RecordCaseFields?[recordScope], refs);
			return refs;
		}
		/// <summary>
		/// Restricted predeclared identifiers.
		/// </summary>
		public IIdentifierDeclarations UsedIdentifierDeclarations => _usedIdentifierDeclarations.Value;
		/// <summary>
		/// Full predeclared identifiers.
		/// </summary>
		public IIdentifierDeclarations AllIdentifierDeclarations => _allIdentifierDeclarations.Value;
		/// <summary>
		/// Native types in environment
		/// </summary>
		public TaskManagementReferenceTypes ReferenceTypes => _referenceTypes.Value;

		/// <summary>
		/// Class instanced constructor.
		/// </summary>
		/// <param name="guide">Main task guide file.</param>
		/// <param name="allInfoFields">Definition of all info fields and info types in solution.</param>
		/// <param name="forms">Definintions containing definitions of all forms in solution.</param>
		/// <param name="allGuides">All task guides in solution.</param>
		public TaskGuideEnvironment(TaskGuideDefinition guide, InfoFieldsDefinition allInfoFields, FormsDefinition forms, IEnumerable<TaskGuideDefinition> allGuides)
		{
			Guide = guide;
			AllInfoFields = allInfoFields;
			Forms = forms;
			// The sequence is copied into a list so that it is enumerated only once here.
			AllGuides = new List<TaskGuideDefinition>(allGuides);
			_referenceTypes = new Lazy<TaskManagementReferenceTypes>(CreateReferenceTypeRepository);
			// Declarations are built on first access. Guide.GetUsedIdentifiers receives this
			// environment, so the declarations must not be read before the constructor finishes.
			_usedIdentifierDeclarations = Lazy.New<IIdentifierDeclarations>(() => CreateUsedIdentifierDeclarations());
			_allIdentifierDeclarations = Lazy.New<IIdentifierDeclarations>(() => CreateAllIdenfierDeclarations());
		}

		private TaskManagementReferenceTypes CreateReferenceTypeRepository()
		{
			return new TaskManagementReferenceTypes(Forms.GetKeys());
		}

		private IIdentifierDeclarations CreateUsedIdentifierDeclarations(string recordScope = null)
		{
			// Collects every identifier the guide's expressions use. The loop below adds the
			// identifiers found in guide variable expressions to the same set.
			var identifiers = Guide.GetUsedIdentifiers(this);

			// New variables might have been introduced in variables, these must also be decalred
			Enumerable.Empty<VariableBaseDefinition>()
				.ConcatDefaultEmpty(Guide.NamedVars)
				.ConcatDefaultEmpty(Guide.AnonymousVariables)
				.DoForEach(v => Guide.VarUtil.GetIdentifiersFromExpression(v.GetExpressionString(), identifiers, GetCaseReferences(recordScope)));

			IIdentifierDeclarations idDecls = new IdentifierDeclarations(_referenceTypes.Value);
			IIdentifierDeclarations predefinedIdentifiers = new IdentifierDeclarations(_referenceTypes.Value);
			PredefinedEnvironmentFactory.DeclareIdentifiers(predefinedIdentifiers);
			this.InitializeEnvironment(idDecls);
			// Forms and F2Case are declared before the guide identifiers, so a guide identifier
			// with either name would collide with them.
			idDecls.DeclareProperty(new Property("Forms", _referenceTypes.Value.FormContainerReferenceType));
			idDecls.DeclareProperty(new Property("F2Case", _referenceTypes.Value.F2CaseReferenceType));

			// Names that PredefinedEnvironmentFactory already declares as properties are skipped
			// here. The predefined identifiers are declared into idDecls at the end, so declaring
			// them here as well would collide.
			foreach (var identifierName in identifiers.Select(id => id.Name).Distinct().Where(n => !predefinedIdentifiers.IsProperty(n)))
			{
				// A single identifier that fails is logged and skipped, so one bad name does not
				// stop the rest of the environment from being built.
				try
				{
					DeclareGlobalIdentifier(identifierName, idDecls);
				}
				catch (EvaluationException ex)
				{
					Logger.Error(ex.Message);
				}
			}

			// Declare list records keys as varible if a list record has be used and the variable is not logically declared elsewhere

			foreach (var record in Guide.Types.Records)
			{
				try
				{
					// If the extended record type cannot be found, the resulting
					// EvaluationException is logged and only this record is skipped.
					var recordType = idDecls.GetRecordType(record.Extends);
					var listIdentifiers = new HashSet<IdentifierReference>();

					// New variables might have been introduced in variables, these must also be decalred
					Enumerable.Empty<VariableBaseDefinition>()
						.ConcatDefaultEmpty(record.NamedVars)
						.Concat(record.AnonymousVariables)
						.DoForEach(v => Guide.VarUtil.GetIdentifiersFromExpression(v.GetExpressionString(), listIdentifiers, GetCaseReferences(record.Extends)));

					// Declare record fields that does not exist in any backing types
					foreach (var listIdentifier in listIdentifiers.Except(identifiers)) 
					{
						// Only references of type Field are considered. They are declared only if
						// neither the extended record type, the predefined identifiers nor idDecls
						// already know the name.
						if (listIdentifier.Type == InfoFieldDefinition.ReferenceType.Direct)
						if(
							!recordType.IsProperty(listIdentifier.Name) &&
							!predefinedIdentifiers.IsProperty(listIdentifier.Name)
							)
							if(!idDecls.IsProperty(listIdentifier.Name) && !idDecls.IsVariable(listIdentifier.Name))
								DeclareGlobalIdentifier(listIdentifier.Name, idDecls);
					}
				}
				catch (EvaluationException ex)
				{
					Logger.Error(ex.Message);
				}
			}
			// Predefined identifiers are declared last, after all guide identifiers, which already
			// left out their names.
			PredefinedEnvironmentFactory.DeclareIdentifiers(idDecls);
			return idDecls;
		}
		private IIdentifierDeclarations CreateAllIdenfierDeclarations()
		{
			// The full view declares every info field, every property and every named guide
			// variable, whether or not the guide uses them.
			IIdentifierDeclarations idDecls = new IdentifierDeclarations(_referenceTypes.Value);
			this.InitializeEnvironment(idDecls);

			foreach (InfoFieldDefinition fieldDef in AllInfoFields.Fields.DefaultEmpty())
			{
				DeclareGlobalIdentifier(fieldDef.Name, idDecls);
			}

			foreach (InfoFieldDefinition propDef in AllInfoFields.Properties.DefaultEmpty())
			{
				DeclareGlobalIdentifier(propDef.Name, idDecls);
			}

			foreach (VariableDefinition varDef in Guide.NamedVariables.DefaultEmpty())
			{
				DeclareGlobalIdentifier(varDef.Name, idDecls);
			}
			PredefinedEnvironmentFactory.DeclareIdentifiers(idDecls);
			return idDecls;
		}
		/// <summary>
		/// Declares a set of identifiers used in the task guide backed by the specified info fields, types and environment.
		/// </summary>
		/// <param name="infoFields">Definition of all info fields and types that identifiers should be backed by.</param>
		/// <param name="identifierTypes">Declaration environment that should be initalized.</param>
		/// <param name="env">Current environment.</param>
		public static void InitializeEnvironment(InfoFieldsDefinition infoFields, IIdentifierDeclarations identifierTypes, ITaskGuideEnvironment env)
		{
			foreach (EnumerationTypeDefinition enumTypeDef in infoFields.GetEnumerationTypes())
			{
				try
				{
					identifierTypes.DeclareEnumerationType(new EnumerationType(enumTypeDef.Name, enumTypeDef.EnumerationItems.Select(i=> new EnumerationItem(i.Title, i.Value))));
				}
				catch (EvaluationException ex)
				{
					Logger.Error(ex.Message);
				}
			}
			// Set types are declared after enumerations because each one looks up its enumeration
			// type by name.
			foreach (SetTypeDefinition setTypeDef in infoFields.GetSetTypes())
			{
				try
				{
					identifierTypes.DeclareSetType(new SetType(setTypeDef.Name, identifierTypes.GetEnumerationType(setTypeDef.EnumType)));
				}
				catch (EvaluationException ex)
				{
					Logger.Error(ex.Message);
				}
			}
			foreach (RecordTypeDefinition recordDef in infoFields.GetRecordTypes())
			{
				try
				{
					identifierTypes.DeclareRecordType(new RecordType(recordDef.Name));
				}
				catch (EvaluationException ex)
				{
					Logger.Error(ex.Message);
				}
			}
			// List types are declared after record types because each one looks up its record type
			// by name.
			foreach (ListTypeDefinition listDef in infoFields.GetListTypes())
			{
				try
				{
					identifierTypes.DeclareListType(new ListType(listDef.Name, identifierTypes.GetRecordType(listDef.RecordType)));
				}
				catch (EvaluationException ex)
				{
					Logger.Error(ex.Message);
				}
			}
			// This is a second pass over the record types. It runs after every enumeration, set,
			// record and list type is declared, so member types can refer to any of them
			// regardless of declaration order.
			foreach (RecordTypeDefinition recordTypeDef in infoFields.GetRecordTypes())
			{
				try
				{
					RecordType recordType = identifierTypes.GetRecordType(recordTypeDef.Name);

					List<Property> properties = new List<Property>();
					foreach (MemberFieldDefinition recordFieldDef in recordTypeDef.Members)
					{
						ExpressionType propType = identifierTypes.ParseTypeName(recordFieldDef.Type, $"property '{recordFieldDef.Name}' in '{recordTypeDef.Name}'");
						Property prop = new Property(recordFieldDef.Name, propType);
						properties.Add(prop);
					}

					recordType.DeclareProperties(properties);

					// Because variables could end up causing cyclic backreferences (variable A belongs to variable B and variable B belongs to variable A) we have to delay the declaration of properties until recordtypes have been declared
					HashSet<UIRVariable> vars = new HashSet<UIRVariable>(UIRVariableNameComparer);
					foreach (MemberVariableDefinition varDef in recordTypeDef.Variables)
					{
						ExpressionType varType = identifierTypes.ParseTypeName(varDef.Type, $"variable '{varDef.Name}' in '{recordTypeDef.Name}'");
						UIRVariable var = new UIRVariable(varDef.Name, varType, false);
						vars.Add(var);
					}
					if (env != null)
					{
						// The guide record that extends this record type adds its variant items
						// and named variables. When no record matches, FirstOrDefault gives null,
						// and CreateVarsFromRecordExtensions then yields no variables.
						var extendedVariables = CreateVarsFromRecordExtensions(env.Guide.Types.Records.FirstOrDefault(r => r.Extends == recordTypeDef.Name),identifierTypes);
						// The set compares by name, so an extension variable that has the same
						// name as a member variable declared above is not added. The member
						// variable's type is kept.
						vars.AddRange(extendedVariables);
					}
					recordType.DeclareVariables(vars);
				}
				catch (EvaluationException ex)
				{
					Logger.Error(ex.Message);
				}
			}
		}
		private void InitializeEnvironment(IIdentifierDeclarations identifierTypes) => InitializeEnvironment(AllInfoFields, identifierTypes, this);

		private static IEnumerable<UIRVariable> CreateVarsFromRecordExtensions(RecordDefinition record, IIdentifierDeclarations identifierTypes)
		{
			var helpItems = Enumerable.Empty<UIRVariable>();
			// Each variant item becomes a bool variable. A null record or null item list
			// contributes nothing.
			IEnumerable<UIRVariable> helpInfo = record?.VariantItems?.Select(v => new UIRVariable(v.Name, ExpressionType.BoolType, false));

			var variantItems = helpItems.ConcatDefaultEmpty(helpInfo);

			// Create variables from named variables
			var namedVariables = record?.NamedVariables?.Select(v =>
			{
				// If type could not be parsed assign unknown type
				if (!identifierTypes.TryParseTypeName(v.Type, out var type))
					type = ExpressionType.UnknownType;
				return new UIRVariable(v.Name, type, false);
			});

			return variantItems.ConcatDefaultEmpty(namedVariables);
		}
		private void DeclareGlobalIdentifier(string identifier, IIdentifierDeclarator identifierTypes)
		{
			InfoFieldsDefinition fields = AllInfoFields;
			var variantsDef = Guide.Variants;
			List<VariableBaseDefinition> variables = Guide.NamedVars;
			ExpressionType identifierType;
			// The identifier is resolved in a fixed order: info field, dynamic variant identifier,
			// enumeration type, named guide variable, and finally a fallback to a bool property.
			InfoFieldDefinition field = fields.FieldLookup.ContainsKey(identifier) ? fields.FieldLookup[identifier] : null;

			VariableBaseDefinition variableDefinition = null;
			EnumerationTypeDefinition enumTypeDef;

			if (field != null)
			{
				// A field whose type name cannot be parsed is still declared, as a string.
				if (!identifierTypes.TryParseTypeName(field.Type, out identifierType))
					identifierType = ExpressionType.StringType;
			}
			else if (variantsDef?.DynamicIdentifiers != null && IdentifierExistsInList(identifier))
			{
				identifierType = ExpressionType.StringType;
			}
			else if ((enumTypeDef = fields.GetEnumerationType(identifier)) != null)
			{
				// An enumeration name is already declared as a type by InitializeEnvironment, so
				// nothing is declared for it here.
				return;
			}
			else if ((variableDefinition = variables?.FirstOrDefault(v => v.Name == identifier)) != null)
			{
				if (variableDefinition is VariableDefinition)
				{
					// A named variable with a declared type gets that type, or the unknown type if
					// it cannot be parsed. Other kinds of variable definition are typed as bool.
					if (!identifierTypes.TryParseTypeName((variableDefinition as VariableDefinition).Type, out identifierType))
						identifierType = ExpressionType.UnknownType;
				}
				else
					identifierType = ExpressionType.BoolType;
			}
			else
			{
				// Any name not otherwise resolved is treated as a bool property.
				identifierType = ExpressionType.BoolType;
			}

			// Only an identifier matched to a named guide variable becomes a variable. Fields,
			// dynamic identifiers and unknown names are declared as properties.
			if (variableDefinition != null)
				identifierTypes.DeclareVariable(new UIRVariable(identifier, identifierType, false));
			else
				identifierTypes.DeclareProperty(new Property(identifier, identifierType));
		}

		private bool IdentifierExistsInList(string identifier)
		{
			foreach (var variantDef in Guide.Variants.DynamicIdentifiers)
			{
				// Null entries and entries with empty names never match.
				if (variantDef != null &&
					!string.IsNullOrEmpty(variantDef.Name) &&
					variantDef.Name.Equals(identifier))
					return true;
			}

			return false;
		}

		private static ILog Logger = LogManager.GetLogger(typeof(TaskGuideEnvironment));
	}
}
