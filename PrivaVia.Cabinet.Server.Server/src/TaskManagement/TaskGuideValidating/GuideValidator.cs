/*
 * Checks one task guide definition against its environment (info fields, other guides, forms,
 * scripts and the search templates that SearchTemplatesService returns) and collects every problem
 * as a CheckError in a list the caller supplies. Validate first fills FieldNames, which the
 * identifier checks read later, so those checks only work after Validate has set it. Validate then
 * builds one CheckArgs that many checks share and runs the checks in a fixed order. Scripts
 * gathered in CheckArgs are copied into the guide before CheckVars runs, because ValidateVarTypes
 * walks the guide's F2Scripts. Type and cycle checks on variables run only when the identifier
 * check added no errors. Errors are returned in the list, or thrown as a ValidationException when
 * the caller asks for that.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using PrivaVia.ErrorHandling;
using PrivaVia.StringUtility;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.Product.F2.Common.TaskManagement.Fields.EnumItemVisibility;
using PrivaVia.Product.F2.Common.TaskManagement.Utility;
using PrivaVia.Product.F2.Common.SearchTemplates.DTOs;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideFields;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions;
using PrivaVia.Cabinet.Server.Server.TaskManagement.AppSettings;
using PrivaVia.Cabinet.Server.Server.SearchTemplates;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.Types;
using TypesExpressionType = PrivaVia.F2.UIRules.Utility.Types.ExpressionType;
using TypesRecordType = PrivaVia.F2.UIRules.Utility.Types.RecordType;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.Utility;
using PrivaVia.Utility.StringExtensions;
using PrivaVia.Linq;
using PrivaVia.Collections;
using PrivaVia.Comparison;
using PrivaVia.Functional;
using PrivaVia.GraphAlgorithms;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating
{
    using Variable = PrivaVia.F2.UIRules.Utility.Variable;
    public class GuideValidator : BaseValidator
    {
        /// <summary>
        /// Shared by all instances. It logs unexpected exceptions in Validate and evaluation
        /// failures that occur while a record scope is being set up.
        /// </summary>
        private static ILog Logger = LogManager.GetLogger(typeof(GuideValidator));

        /// <summary>
        /// Set once in the constructor and handed to every check through
        /// CheckArgs.ExternalTextPath.
        /// </summary>
        private string ExternalTextPath;

        /// <summary>
        /// Convenience method for selecting the name of a variable to compare with something else.
        /// </summary>
        private string VarNameSelector(VariableBaseDefinition v)
        {
            return v.Name;
        }
        
        /// <summary>
        /// Names of every info field that is not LayoutOnly. It stays null until Validate assigns
        /// it, and VarsUseKnownIdentifiers relies on it both as a set of valid identifiers and for
        /// detecting name clashes.
        /// </summary>
        private HashSet<string> FieldNames { get; set; }

        /// <summary>
        /// Created once per validator. CheckSearchTemplates queries it once per call, and only when
        /// the guide declares search templates.
        /// </summary>
        private SearchTemplatesService SearchTemplatesService { get; set; }

        /// <summary>
        /// The external text directory is the app setting value combined with the guide directory.
        /// Path.Combine returns the setting alone if that value is a rooted path.
        /// </summary>
        public GuideValidator(string taskGuideDir)
        {
            TaskGuideDir = taskGuideDir;
            ExternalTextPath = System.IO.Path.Combine(TaskGuideDir, TaskManagementAppSettings.ExternalTextDir.Value);

            SearchTemplatesService = new SearchTemplatesService();
        }

        /// <summary>
        /// Runs every guide check and adds the problems to errors. An exception during the checks
        /// becomes a single error: it is thrown wrapped when throwOnException is set, and otherwise
        /// appended before the method returns early. When the checks finish normally, the method
        /// throws only if throwOnException is set and the list is not empty.
        /// </summary>
        public void Validate(ITaskGuideEnvironment env, List<CheckError> errors, bool throwOnException)
        {
            // Layout-only fields are left out, so they are neither accepted as identifiers in
            // variable expressions nor reported as clashing with variable names.
            FieldNames = env.AllInfoFields
                .FieldLookup
                .DefaultEmpty()
                .Where(kvp => !kvp.Value.LayoutOnly)
                .Select(kvp => kvp.Key)
                .ToHashSet();

            try
            {
                // Computed once and used twice: its names go into CheckArgs.DisplayFields, and the
                // full set is checked by DisplayFieldReferences.Validate further down.
                HashSet<DisplayFieldProperty> displayFields = env.Guide.GetDisplayFields(env);

                NoDuplicateVarNames( env.Guide, env.AllInfoFields, errors );

                Dictionary<string, VariableBaseDefinition> distinctNamedVars = env.Guide.DistinctNamedVars;

                // CheckArgs.Errors is the caller's list itself, so errors added through
                // args.Errors and errors added directly to errors end up in the same place.
                CheckArgs args = new CheckArgs(env)
                {
                    DisplayFields = new HashSet<string>( displayFields.Select( df => df.Name ) ),
                    DistinctNamedVars = distinctNamedVars,
                    FoundItemKeys = new HashSet<string>(),
                    ExternalTextPath = ExternalTextPath,
                    Errors = errors
                };
                
                // Automation checks read args, so they run after the args have been built.
                CheckGuideAutomations(env.Guide, args);

                CheckMainProcess( env.Guide, errors );

                CheckGuideInfoData( env.Guide, args );

                ValidateIdentifiers( env, errors );

                NoDuplicateGuideKey( env, errors );

                CheckEnumNamesNotUsedAsFieldOrVarName( env.Guide, args, errors );

                CheckUsings( env.Guide, errors );

                DisplayFieldReferences.Validate(displayFields, env, errors);

                // Verify that the title has been defined
                if (string.IsNullOrWhiteSpace(env.Guide.Title))
                    errors.Add( new CheckError( "'Title' has not been defined in the guide XML file: '{0}'", env.Guide.Key ) );

                // Verify localization for guides
                args.CheckLocalization( env.Guide.Title, " in guide Title" );
                args.CheckLocalization( env.Guide.Description, " in guide Description" );
                
                // Data sources are checked before the process tree itself is checked, using the
                // same args.
                env.Guide.Process.CheckDataSources( args );
                env.Guide.Process.Check( args );
                
                // Only forms that the guide references are checked (see CheckUsedForms).
                CheckUsedForms( args, env );

                CheckTypes( env, errors );

                CheckActions(env.Guide, args);

                CheckValidators(env.Guide, args);

                // Queries the search template service, so validating a guide that has search
                // templates depends on that service being reachable.
                CheckSearchTemplates(env.Guide, args );

                CheckLocalizationForFieldsUsedInGuide(env, args);

                // Now that the CheckArgs object has filled us up with scripts, update the 
                // script lookup in the guide.
                env.Guide.F2Scripts.AddRange(args.F2Scripts);

                // This has to come after the AddRange above. ValidateVarTypes validates each entry
                // in env.Guide.F2Scripts, so scripts gathered by earlier checks would otherwise be
                // skipped.
                CheckVars(env, errors);

                // Validate inline scripts
                ScriptsValidation.ValidateExternal(env.Guide.Scripts, env,
                    env.Guide.Process.Processes.DefaultEmpty()
                        .AsDepthFirstEnumerable(p => p.Processes.DefaultEmpty())
                        .SelectMany(p => p.Tasks.DefaultEmpty()));
            }
            catch (EvaluationException e)
            {
                // Evaluation errors are not logged. Their message becomes the only error reported
                // for this failure.
                FormatedString errorFormatedString = FormatedString.FromLocalized(e.Message);
                // The thrown exception holds only this one error and none of the errors collected
                // earlier in the list.
                if (throwOnException)
                {
                    ValidationException errorWrapperEx = new ValidationException("Validation error");
                    errorWrapperEx.Errors.Add(new ErrorHandling.Error(errorFormatedString));
                    throw errorWrapperEx;
                }
                else
                {
                    // Returning here skips the final block, so with throwOnException false the
                    // caller sees the failure only as the last entry in errors.
                    errors.Add(new CheckError(errorFormatedString.ToString()));
                    return;
                }
            }
            catch (Exception e)
            {
                // Unlike evaluation errors, any other exception is logged in full before it is
                // converted the same way.
                Logger.Error(e);
                FormatedString errorFormatedString = FormatedString.FromLocalized(e.Message);
                if (throwOnException)
                {
                    ValidationException errorWrapperEx = new ValidationException("Validation error");
                    errorWrapperEx.Errors.Add(new ErrorHandling.Error(errorFormatedString));
                    throw errorWrapperEx;
                }
                else
                {
                    errors.Add(new CheckError(errorFormatedString.ToString()));
                    return;
                }
            }

            // Every entry in the list is copied into the exception, including any that the caller
            // added before calling Validate.
            if (errors.Count > 0)
            {
                ValidationException validationException = new ValidationException("Validation error");
                foreach (CheckError error in errors)
                {
                    validationException.Errors.Add(new ErrorHandling.Error(FormatedString.FromLocalized(error.Message)));
                }

                // With throwOnException false, the errors stay in the list and nothing is thrown.
                if (throwOnException)
                    throw validationException;
            }
        }

        private void CheckGuideAutomations(TaskGuideDefinition guide, CheckArgs args)
        {
            // Gives the automation checks a label such as "task guide 'G1'" to use in their
            // messages. A missing Initialization or OnTaskGuideOpened is skipped.
            string owner = "task guide '" + args.GuideKey + "'";
            guide.Initialization?.Check(args, owner);
            guide.OnTaskGuideOpened?.Check(args, owner);
        }

        /// <summary>
        /// MainProcess must contain at least one subprocess and no tasks of its own. Both
        /// conditions are tested separately, so a guide can receive both errors.
        /// </summary>
        private void CheckMainProcess(TaskGuideDefinition guide, List<CheckError> errors)
        {
            // A null list of processes is treated the same as an empty one.
            if(guide.Process.Processes == null || guide.Process.Processes.Count < 1)
                errors.Add( new CheckError( "'MainProcess' defined in the guide XML file: '{0}' must have at least one subprocess", guide.Key ) );

            if(guide.Process.Tasks != null && guide.Process.Tasks.Count > 0)
                errors.Add( new CheckError( "'MainProcess' defined in the guide XML file: '{0}' cannot have any tasks", guide.Key ) );
        }

        /// <summary>
        /// GuideInfoData reports plain strings, which CheckError.AddErrors converts into the shared
        /// error list.
        /// </summary>
        private void CheckGuideInfoData(TaskGuideDefinition guide, CheckArgs args)
        {
            if (guide.GuideInfoData != null)
            {
                List<string> errors = new List<string>();
                guide.GuideInfoData.Check(args, errors);
                CheckError.AddErrors(args.Errors, errors);
            }
        }

        private void CheckUsings(TaskGuideDefinition guide, List<CheckError> errors)
        {
            // Duplicates are found ignoring case, so "Utils" and "utils" count as the same Using.
            // A null Usings list produces no errors.
            guide.Usings?
                .NonDistinctElements(StringComparer.OrdinalIgnoreCase)
                .DoForEach(x => errors.Add(new CheckError("Duplicate 'Using' {0} in guide {1}", x, guide.Key))
            );

            // Each null or empty entry produces its own error that names only the guide.
            guide.Usings?
                .Where(x => x.IsNullOrEmpty())
                .DoForEach(x => errors.Add(new CheckError("Empty 'Using' in guide {0}", guide.Key))
            );
        }

        /// <summary>
        /// Other guides are excluded by reference, and the keys are compared with the default
        /// string equality, which is case-sensitive.
        /// </summary>
        private void NoDuplicateGuideKey(ITaskGuideEnvironment env, List<CheckError> errors)
        {
            // Check for duplicate guide keys
            IEnumerable<string> keys = env.AllGuides.Where(g => g != env.Guide).Select(g => g.Key);
            if (keys.Contains(env.Guide.Key))
                errors.Add(new CheckError("The Guide key '{0}' is found in multiple guide XML files", env.Guide.Key));
        }

        /// <summary>
        /// Variable types and dependency cycles are checked only when VarsUseKnownIdentifiers added
        /// no errors.
        /// </summary>
        private void CheckVars(ITaskGuideEnvironment env, List<CheckError> errors)
        {
            bool varsUseKnownIdentifiers = VarsUseKnownIdentifiers(env, errors);
            if (varsUseKnownIdentifiers)
            {
                ValidateVarTypes(env, errors);
                CyclicDependenciesInVars(env, errors);
            }
        }

        /// <summary>
        /// Reports four kinds of name collision: duplicate global named variables, duplicate named
        /// variables inside one guide record, and record variables or variants whose name is
        /// already a variable of the info-fields record type being extended.
        /// </summary>
        private void NoDuplicateVarNames(TaskGuideDefinition guide, InfoFieldsDefinition fieldsDefinition, List<CheckError> errors)
        {
            guide.NamedVars
                .Select(VarNameSelector)
                .NonDistinctElements()
                .DoForEach(n => errors.Add(new CheckError($"The guide '{guide.Title}' contains more than one global variant/variable named '{n}'.")));

            // Each guide record is checked only against its own named variables, so the same name
            // in two different records is allowed.
            guide.Types.Records.DoForEach(r =>
                r.NamedVars
                    .Select(VarNameSelector)
                    .NonDistinctElements()?
                    .DoForEach(n => errors.Add(new CheckError($"The guide '{guide.Title}' contains more than one variant/variable named '{n}' in the record '{r.Extends}'.")))
            );

            // If a record extends an unknown type, IsDuplicateRecordVariable returns false and no
            // error is added here; CheckRecord reports the unknown type.
            guide.Types.Records.Where(r => r.VariableItems != null).DoForEach(r =>
                r.VariableItems
                    .Select(VarNameSelector)
                    .Where(v => IsDuplicateRecordVariable(r, v, fieldsDefinition))?
                    .DoForEach(n => errors.Add(new CheckError($"The guide '{guide.Title}' contains duplicate variant/variable named '{n}' in the record '{r.Extends}'. The duplicated variable is from the original record definition.")))
            );

            guide.Types.Records.Where(r => r.VariantItems != null).DoForEach(r =>
                r.VariantItems
                    .Select(VarNameSelector)
                    .Where(v => IsDuplicateRecordVariable(r, v, fieldsDefinition))?
                    .DoForEach(n => errors.Add(new CheckError($"The guide '{guide.Title}' contains duplicate variant/variable named '{n}' in the record '{r.Extends}'. The duplicated variable is from the original record definition.")))
            );
        }

        /// <summary>
        /// Compares names with case-sensitive equality against the variables declared on the
        /// info-fields record type named by Extends.
        /// </summary>
        private bool IsDuplicateRecordVariable(RecordDefinition record, string variableName, InfoFieldsDefinition fieldsDefinition)
        {
            RecordTypeDefinition recordType = fieldsDefinition.GetRecordType(record.Extends);
            if (recordType != null)
                return recordType.Variables.Any(v => v.Name == variableName);
            else
                return false;
        }

        /// <summary>
        /// A null input gives an empty set. Null entries and entries with a null or empty Name are
        /// skipped.
        /// </summary>
        private HashSet<string> GetListOfDynamicIdentifiers(IEnumerable<DynamicIdentifierDefinition> dynamicIdentifiers)
        {
            HashSet<string> names = new HashSet<string>();
            if (dynamicIdentifiers == null)
                return names;

            foreach (DynamicIdentifierDefinition dynamicIdentifier in dynamicIdentifiers)
            {
                if (dynamicIdentifier != null && !string.IsNullOrEmpty(dynamicIdentifier.Name))
                    names.Add(dynamicIdentifier.Name);
            }
            return names;
        }

        /// <summary>
        /// Reports name clashes and unknown identifiers for global and record variables. It returns
        /// true only when the error count is the same at the end as at the start, which is what
        /// lets CheckVars go on to the type and cycle checks.
        /// </summary>
        private bool VarsUseKnownIdentifiers(ITaskGuideEnvironment env, List<CheckError> errors)
        {
            int errorCount = errors.Count;

            HashSet<string> globalVarNames = env.Guide.NamedVars.Select(VarNameSelector).ToHashSet();

            // Format slots: {0} is the kind, {1} the name and {2} the reason. The guide title is
            // inserted into the text before formatting.
            string errorMsg = "The {0} '{1}' in the guide '" + env.Guide.Title + "' is ambiguous. {2}.";
            FieldNames.Intersect(globalVarNames).DoForEach(i =>
                errors.Add(new CheckError(errorMsg, VarKind(env.Guide.NamedVars, i) + " name", i, "It is also the name of a field")));

            // Enumeration type names count as known identifiers in expressions, just like fields
            // and variables.
            HashSet<string> enumerationTypes = new HashSet<string>(env.AllInfoFields.GetEnumerationTypes().Select(t => t.Name));

            // A fresh set of declarations receives the predefined identifiers, and only the names
            // of its properties are kept.
            IIdentifierDeclarations predefinedDeclarations = new IdentifierDeclarations(TaskManagementReferenceTypes.CaseOnly, null);
            PredefinedEnvironmentFactory.DeclareIdentifiers(predefinedDeclarations);
            HashSet<string> predefinedNames = new HashSet<string>(predefinedDeclarations.Properties.Select(p => p.Name));

            // Global expressions may refer to non-layout fields, global named variables and
            // predefined names.
            HashSet<string> globalValidIdentifiers = FieldNames.Union(globalVarNames).Union(predefinedNames).ToHashSet();

            // Anonymous variables are passed with isAnonymous true, so their messages show the
            // expression text rather than a name.
            env.Guide.AnonymousVariables.DoForEach(v => VarUsesKnownIdentifiers(v, globalValidIdentifiers, enumerationTypes, env, null, true, errors));
            env.Guide.NamedVars.DoForEach(v => VarUsesKnownIdentifiers(v, globalValidIdentifiers, enumerationTypes, env, null, false, errors));

            // Record scopes are checked only when the info fields declare types. Every record the
            // guide references is visited, whether or not the guide extends it.
            if (env.AllInfoFields.Types != null)
            {
                foreach (RecordTypeDefinition infoFieldsRecDef in env.Guide.GetReferencedRecords(env))
                {
                    // This is null when the guide references the record type but does not extend
                    // it. In that case only the name clashes below are checked.
                    RecordDefinition guideRecDef = env.Guide.Types.Records.FirstOrDefault(r => r.Extends == infoFieldsRecDef.Name);

                    HashSet<string> recordFieldNames = infoFieldsRecDef.Members?.Select(m => m.Name).ToHashSet();
                    // Variable names come from every guide record extending this type, plus the
                    // variables declared on the info-fields record type itself.
                    HashSet<string> recordVarNames = guideRecDef != null ? GetRecordVars(guideRecDef, env.Guide) : new HashSet<string>();
                    recordVarNames.AddRange(infoFieldsRecDef.Variables.Select(v => v.Name));

                    string recordErrorMsg = $"The record {{0}} name '{{1}}' in the record '{infoFieldsRecDef.Name}' in the guide '{env.Guide.Title}' is ambiguous. It is also the name of {{2}}.";

                    recordVarNames.Intersect(recordFieldNames).DoForEach(i =>
                        errors.Add(new CheckError(recordErrorMsg, RecordVarKind(guideRecDef, i), i, "a field in the record")));

                    recordVarNames.Intersect(FieldNames).DoForEach(i =>
                        errors.Add(new CheckError(recordErrorMsg, RecordVarKind(guideRecDef, i), i, "a global field")));

                    // A record variable and a global variable with the same name clash only when
                    // one is a variant and the other a variable. For example, a record variant
                    // "IsOpen" next to a global variable "IsOpen" is reported. Names that come
                    // only from the base type give a null recordVar, which counts as a variable.
                    recordVarNames.Intersect(globalVarNames).DoForEach(i =>
                    {
                        VariableBaseDefinition recordVar = guideRecDef?.NamedVars.FirstOrDefault(v => v.Name == i);
                        VariableBaseDefinition globalVar = env.Guide.NamedVars.First(v => v.Name == i);
                        bool recordVarIsVariant = recordVar is VariantDefinition;
                        bool globalVarIsVariant = globalVar is VariantDefinition;
                        if (recordVarIsVariant != globalVarIsVariant)
                            errors.Add(new CheckError(recordErrorMsg, VarKind(recordVarIsVariant, false), i, "a global " + VarKind(globalVarIsVariant, false)));
                    });

                    recordFieldNames.Intersect(globalVarNames).DoForEach(i =>
                        errors.Add(new CheckError(recordErrorMsg, "field", i, "a global " + VarKind(env.Guide.NamedVars, i))));

                    // Expressions exist only in records the guide extends. Inside a record, the
                    // record's fields and variables and the names Parent and Counter are also
                    // valid identifiers.
                    if (guideRecDef != null)
                    {
                        HashSet<string> recordValidIdentifiers = globalValidIdentifiers.Union(recordFieldNames).Union(recordVarNames).ToHashSet();
                        recordValidIdentifiers.Add("Parent");
                        recordValidIdentifiers.Add("Counter");

                        guideRecDef.AnonymousVariables.DoForEach(v => VarUsesKnownIdentifiers(v, recordValidIdentifiers, enumerationTypes, env, guideRecDef.Extends, true, errors));
                        guideRecDef.NamedVars.DoForEach(v => VarUsesKnownIdentifiers(v, recordValidIdentifiers, enumerationTypes, env, guideRecDef.Extends, false, errors));
                    }
                }
            }

            return errorCount == errors.Count;
        }

        private static string RecordVarKind(RecordDefinition guideRecDef, string name)
        {
            // Names found only in the base record type are variables.
            VariableBaseDefinition var = guideRecDef?.NamedVars.FirstOrDefault(v => v.Name == name);
            return var != null ? VarKind(var) : VarKind(false, false);
        }

        /// <summary>
        /// Collects the named variable names of every guide record that extends the same type as
        /// recDef, so that several extensions of one type are merged.
        /// </summary>
        private HashSet<string> GetRecordVars(RecordDefinition recDef, TaskGuideDefinition guide)
        {
            return guide.Types.Records
                .Where(r => r.Extends == recDef.Extends)
                .SelectMany(r => r.NamedVars.Select(VarNameSelector))?
                .ToHashSet() ?? new HashSet<string>();
        }

        /// <summary>
        /// Parses the variable's expression for identifier references and reports each direct
        /// reference that is not known in the given scope. A parse failure gives a single error and
        /// stops the check for this variable.
        /// </summary>
        private void VarUsesKnownIdentifiers(
            VariableBaseDefinition var,
            HashSet<string> validIdentifierNames,
            HashSet<string> enumerationTypes,
            ITaskGuideEnvironment env,
            string recordScope,
            bool isAnonymous,
            List<CheckError> errors)
        {
            bool isVariant = var is VariantDefinition;
            HashSet<IdentifierReference> identifiers = new HashSet<IdentifierReference>();

            if (!env.Guide.VarUtil.TryGetIdentifiersFromExpression(var.GetExpressionString(), identifiers, env, recordScope))
            {
                errors.Add(new CheckError($"The {VarKind(isVariant, false)} '{var.Name}' in guide '{env.Guide.Title}' could not be parsed."));
                return;
            }

            // Dynamic identifiers are accepted only in variants. Variables get an empty set.
            HashSet<string> dynamicIdentifiers = isVariant
                ? GetListOfDynamicIdentifiers(env.Guide.Variants?.DynamicIdentifiers ?? Enumerable.Empty<DynamicIdentifierDefinition>())
                : new HashSet<string>();

            HashSet<IdentifierReference> unknownIdentifiers = new HashSet<IdentifierReference>();
            // Once a lambda over a list of records has been seen, the record's members are
            // accepted for the rest of the loop. A later lambda over a list that does not hold
            // records leaves this value as it was.
            TypesRecordType lambdaRecordType = null;
            foreach (IdentifierReference identifier in identifiers)
            {
                if (identifier is LambdaIdentifierReference lambdaIdentifier)
                {
                    IdentifierDefinition parentDefinition = env.UsedIdentifierDeclarations.GetIdentifier(lambdaIdentifier.Parent.Name);
                    if (parentDefinition.Type is ListType listType && listType.ItemType is TypesRecordType itemRecordType)
                        lambdaRecordType = itemRecordType;
                }

                // Only Direct references are checked. References of any other type are never
                // reported as unknown.
                if (identifier.Type == InfoFieldDefinition.ReferenceType.Direct)
                {
                    // A reference is accepted without a name check when its prefix is F2Case, or
                    // when its prefix is Forms and the key is a known form.
                    if (IsReferenceType(env, identifier))
                        continue;

                    if (validIdentifierNames.Contains(identifier.Name) || dynamicIdentifiers.Contains(identifier.Name) || enumerationTypes.Contains(identifier.Name))
                        continue;

                    if (lambdaRecordType != null && lambdaRecordType.ContainsIdentifier(identifier.Name))
                        continue;

                    unknownIdentifiers.Add(identifier);
                }
            }

            string varDisplayName = isAnonymous ? var.GetExpressionString() : var.Name;
            foreach (IdentifierReference unknownIdentifier in unknownIdentifiers)
            {
                // A Forms reference reaches this point only when the form key is unknown, so it
                // gets a message about form keys instead of the general one.
                if (unknownIdentifier.Prefix == "Forms")
                    errors.Add(new CheckError($"The form identifier '{unknownIdentifier.Name}' used in {VarKind(isVariant, isAnonymous)} '{varDisplayName?.Trim()}' in guide '{env.Guide.Title}' is unknown. It should be a valid form key from a .forms.xml file"));
                else
                    errors.Add(new CheckError($"The identifier '{unknownIdentifier.Name}' used in {VarKind(isVariant, isAnonymous)} '{varDisplayName?.Trim()}' in guide '{env.Guide.Title}' is unknown. It should be the name of a field used in Layout or HeaderLayout sections, a dynamic identifier, a variant or a variable."));
            }
        }

        /// <summary>
        /// F2Case references are accepted for any name. Forms references are accepted only if
        /// env.Forms has the key.
        /// </summary>
        private bool IsReferenceType(ITaskGuideEnvironment env, IdentifierReference id)
        {
            return (id.Prefix == "Forms" && env.Forms.ContainsKey(id.Name)) || id.Prefix == "F2Case";
        }

        /// <summary>
        /// Uses case-sensitive ordinal Equals and skips null entries and entries with empty names.
        /// </summary>
        private static bool IdentifierExistsInList(List<DynamicIdentifierDefinition> dynamicIdentifiers, string identifier)
        {
            foreach (DynamicIdentifierDefinition dynamicIdentifier in dynamicIdentifiers)
            {
                if (dynamicIdentifier != null && !string.IsNullOrEmpty(dynamicIdentifier.Name) && dynamicIdentifier.Name.Equals(identifier))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Type-checks global variables, then the variables of each guide record in its own scope,
        /// then all F2 scripts.
        /// </summary>
        private void ValidateVarTypes(ITaskGuideEnvironment env, List<CheckError> errors)
        {
            // Initialize the declarations of existing identifiers
            IIdentifierDeclarations identifierTypes = env.UsedIdentifierDeclarations;

            // Set up the type information from all fields
            TaskManagementReferenceTypes referenceTypes = env.ReferenceTypes;

            // No need to continue validation if no vars exist.
            if
            (   env.Guide.NamedVars.Count == 0 &&
                env.Guide.AnonymousVariables.Count() == 0 &&
                !env.Guide.Types.Records.Any(r => r.NamedVars.Any() || r.AnonymousVariables.Any())) return;

            env.Guide.NamedVars?.DoForEach(v => ValidateVarTypes(v, false, identifierTypes, null, env.Guide.Key, env.Guide.VarUtil, referenceTypes, errors));
            env.Guide.AnonymousVariables.DoForEach(v => ValidateVarTypes(v, true, identifierTypes, null, env.Guide.Key, env.Guide.VarUtil, referenceTypes, errors));
            // Each record gets a child scope in which Parent is a list of the record type; for
            // record type "Order" the list type is named "Order_List". The finally block puts the
            // guide scope back so the next record does not see this one's declarations.
            foreach (RecordDefinition record in env.Guide.Types.Records)
            {
                IIdentifierDeclarations oldIdentifierTypes = identifierTypes;
                try
                {
                    identifierTypes = identifierTypes.CreateNewScope();
                    TypesRecordType recordType = identifierTypes.GetRecordType(record.Extends);
                    ListType recordListType = new ListType(recordType.Name + "_List", recordType);
                    //Parent refers to the list of this type which is split into list of RecType. Used when displaying a column that bases its state on Parent.
                    identifierTypes.PromoteList(new Property("Parent", recordListType, false));
                    record.NamedVars.DoForEach(v => ValidateVarTypes(v, false, identifierTypes, record.Extends, env.Guide.Key, env.Guide.VarUtil, referenceTypes, errors));
                    record.AnonymousVariables.DoForEach(v => ValidateVarTypes(v, true, identifierTypes, record.Extends, env.Guide.Key, env.Guide.VarUtil, referenceTypes, errors));
                }
                catch (EvaluationException e)
                {
                    Logger.Error(e.Message);
                }
                finally
                {
                    identifierTypes = oldIdentifierTypes;
                }
            }

            // validate all F2 scripts, including the ones for the variables, etc.
            foreach (F2ScriptDefinition f2Script in env.Guide.F2Scripts)
            {
                // Scripts are checked against all identifier declarations, not against the
                // per-record scopes built above.
                ValidateF2Script(f2Script, env.AllIdentifierDeclarations, errors);
            }
        }

        /// <summary>
        /// Declares one identifier's type, checking the kinds in this order: a field takes its
        /// parsed type or falls back to string, a dynamic identifier is a string, an enumeration
        /// type is not declared at all, a named variable takes its declared type or Unknown if that
        /// type cannot be parsed, and a variant is a bool. A name found nowhere is declared as a
        /// bool property. Only named variables are declared as variables; everything else is
        /// declared as a property.
        /// </summary>
        public static void DeclareGlobalIdentifier(
            InfoFieldsDefinition allInfoFields, string identifier,
            IIdentifierDeclarator identifierTypes,
            VariantsDefinition variants,
            List<VariableBaseDefinition> namedVars)
        {
            TypesExpressionType type;

            VariableBaseDefinition variable = null;
            InfoFieldDefinition field = allInfoFields.FieldLookup.ContainsKey(identifier) ? allInfoFields.FieldLookup[identifier] : null;
            if (field != null)
            {
                if (!identifierTypes.TryParseTypeName(field.Type, out type))
                    type = TypesExpressionType.StringType;
            }
            else if (variants?.DynamicIdentifiers != null && IdentifierExistsInList(variants.DynamicIdentifiers, identifier))
            {
                type = TypesExpressionType.StringType;
            }
            else if (allInfoFields.GetEnumerationType(identifier) != null)
            {
                return;
            }
            else
            {
                variable = namedVars?.FirstOrDefault(v => v.Name == identifier);
                if (variable != null)
                {
                    if (variable is VariableDefinition)
                    {
                        if (!identifierTypes.TryParseTypeName((variable as VariableDefinition).Type, out type))
                            type = TypesExpressionType.UnknownType;
                    }
                    else
                        type = TypesExpressionType.BoolType;
                }
                else
                    type = TypesExpressionType.BoolType;
            }

            if (variable != null)
                identifierTypes.DeclareVariable(new Variable(identifier, type, false));
            else
                identifierTypes.DeclareProperty(new Property(identifier, type));

        }
       
        /// <summary>
        /// Type-checks one variable or variant and turns every exception into an error entry.
        /// Variants are checked as boolean conditions. Typed variables must have values of that
        /// type, and Saved variables must not be lists. For an anonymous variable with no type, the
        /// inferred type is written back into variable.Type.
        /// </summary>
        public static void ValidateVarTypes(
            VariableBaseDefinition var,
            bool isAnonymous,
            IIdentifierResolver environment,
            string parentRecordType,
            string fileName,
            VarUtil varUtil,
            TaskManagementReferenceTypes referenceTypes,
            List<CheckError> errors
        )
        {
            // For example, a named variable "Total" in guide "G1" gives "variable 'Total' in the
            // guide 'G1'". An anonymous variable shows its expression text instead. A preset
            // ErrorContext takes precedence over both.
            string errorContext = var.ErrorContext ?? (VarKind(var) + " '" + (isAnonymous ? var.GetExpressionString() : var.Name) + "'");
            errorContext += " in the guide '" + fileName + "'";

            try
            {
                if (var is VariantDefinition)
                    varUtil.IsBooleanCondition(var.GetExpressionString(), environment, referenceTypes, parentRecordType);
                else
                {
                    VariableDefinition variable = var as VariableDefinition;
                    if (variable.Type != null) //Type may be null for anonymous expressions; it is inferred at runtime
                    {
                        varUtil.VerifyExpressionType(variable.Type, variable.Value, environment, referenceTypes, parentRecordType);
                        // Saved variables cannot hold list types, so this is reported as an error
                        // even when the expression type matches.
                        if (variable.Saved && environment.IsListType(variable.Type))
                        {
                            errors.Add(new CheckError($"Error in {errorContext}: Variable with Saved=true must not be of list type but type is '{variable.Type}'."));
                        }
                    }
                    else if (isAnonymous)
                        variable.Type = varUtil.InferExpressionType(variable.Value, environment, parentRecordType);
                    else
                        throw new ValidationException("Variable type not set");
                }
            }
            catch (ApplicationException e)
            {
                errors.Add(new CheckError("Parse error in " + errorContext + ": " + e.Message));
            }
            catch (NotImplementedException e)
            {
                // Some bugs cause NotImplementedExceptions to be thrown, and it is under-informative if we don't log the exception type
                errors.Add(new CheckError("Error in " + errorContext + ": " + e.Message));
            }
            catch (Exception e) when (e is InvalidOperationException || e is EvaluationException)
            {
                // InvalidOperationExceptions are thrown by RecordType if the identifier name could not be found
                errors.Add(new CheckError("Type error in " + errorContext + ": " + e.Message));
            }
            catch (Exception e)
            {
                errors.Add(new CheckError("Unexptected error occured while type checking " + errorContext + ": " + e.StackTrace));
            }
        }

        /// <summary>
        /// Any exception while converting the script becomes one prefixed error, so a single bad
        /// script does not stop the remaining scripts from being checked.
        /// </summary>
        private void ValidateF2Script(F2ScriptDefinition script, IIdentifierDeclarations guideIdentifiers, List<CheckError> errors)
        {
            try
            {
                script.AddConvertedInfoIfMissing(guideIdentifiers);
            }
            catch (Exception ex)
            {
                errors.Add(CreateScriptError(ex.Message));
            }
        }

        private CheckError CreateScriptError(string message)
        {
            string newMessage = "An error was found when validating a script: " + message;
            return new CheckError(newMessage);
        }

        /// <summary>
        /// Builds a graph whose edges run from each named variable, info-field record variable or
        /// field with ItemVisible to every identifier its expression mentions. Self-loops are
        /// reported one by one. Every strongly connected component with more than one vertex is
        /// reported as a cycle; for example, if a refers to b and b refers to a, the component {a,
        /// b} is reported. Anonymous variables are not part of the graph.
        /// </summary>
        private void CyclicDependenciesInVars(ITaskGuideEnvironment env, List<CheckError> errors)
        {
            IEnumerable<VariableBaseDefinition> vars =
                env.Guide.NamedVars
                .Concat(env.Guide.Types.Records.SelectMany(r => r.NamedVars).AsEnumerable());

            // Variables declared on info-field record types are wrapped as VariableDefinition so
            // that their expressions become dependencies too.
            IEnumerable<VariableDefinition> fieldDefinitionVars =
                env.AllInfoFields
                .GetRecordTypes()
                .SelectMany(r => r.Variables)
                .Select(v => new VariableDefinition(v));

            vars = vars.Concat(fieldDefinitionVars);

            var graph = CreateVarDependencyGraph(vars, env);

            // Find self references
            graph.Vertices.DoForEach(
                v => v.Edges.DoForEach(
                    e =>
                    {
                        if (v.Content == e.Target.Content)
                        {
                            // Names that do not belong to a variable, such as a field whose
                            // ItemVisible refers to the field itself, are called "identifier".
                            string varKind = vars.Any(var => var.Name == v.Content)
                                    ? VarKind(vars.First(var => var.Name == v.Content))
                                    : "identifier";
                            errors.Add(new CheckError($"The {varKind} '{v.Content}' refers to itself."));
                        }
                    }
                )
            );

            // Report any cyclic dependency in the dependency graph.
            StronglyConnectedComponents.FindAll(graph).Where(scc => scc.Count > 1).DoForEach(
                scc => errors.Add(new CheckError("Cyclic dependency detected between the variants/variables: '" +
                                                 string.Join(", ", scc.Select(v => v.Content)) + "'"))
            );
        }

        /// <summary>
        /// A fresh parameter table is used for each expression. All referenced names are returned
        /// whatever their prefix or reference type.
        /// </summary>
        private IEnumerable<string> CalculateExprDependencies(string expr, ITaskGuideEnvironment env)
        {
            HashSet<IdentifierReference> identifiers = new HashSet<IdentifierReference>();
            var paramTable = new BinaryStackHashSet<string>();
            env.Guide.VarUtil.GetIdentifiersFromExpression(
                expr,
                identifiers,
                paramTable
            ); 

            return identifiers.Select(i => i.Name);
        }

        private IEnumerable<string> CalculateVarDependencies(VariableBaseDefinition var, ITaskGuideEnvironment env)
        {
            return CalculateExprDependencies(var.GetExpressionString(), env);
        }

        /// <summary>
        /// Produces (variable name, referenced name) pairs, which become the graph's edges.
        /// </summary>
        private IEnumerable<(string, string)> CalculateVarsDependencies(IEnumerable<VariableBaseDefinition> vars, ITaskGuideEnvironment env)
        {
            return vars
                .SelectMany(v => CalculateVarDependencies(v, env)
                .Select(t => ValueTuple.Create(v.Name, t)));
        }

        private IEnumerable<string> CalculateExpressionDefinitionDependencies(ExpressionDefinition exprDef, ITaskGuideEnvironment env)
        {
            return CalculateExprDependencies(exprDef.GetExpression(), env);
        }

        /// <summary>
        /// Dependencies come from every item expression plus the DefaultItem and All expressions,
        /// whichever of these are present.
        /// </summary>
        private IEnumerable<string> CalculateItemVisibleDependencies(ItemVisibleDefinition itemVisible, ITaskGuideEnvironment env)
        {
            List<ExpressionDefinition> exprDefs = itemVisible.Items.DefaultEmpty().ToList<ExpressionDefinition>();
            if (itemVisible.DefaultItem != null)
                exprDefs.Add(itemVisible.DefaultItem);
            if (itemVisible.All != null)
                exprDefs.Add(itemVisible.All);

            return exprDefs.SelectMany(ed => CalculateExpressionDefinitionDependencies(ed, env));
        }

        private IEnumerable<string> CalculateFieldDependencies(InfoFieldDefinition fieldDef, ITaskGuideEnvironment env)
        {
            if (fieldDef.ItemVisible == null)
                return Enumerable.Empty<string>();
            else
                return CalculateItemVisibleDependencies(fieldDef.ItemVisible, env);
        }

        /// <summary>
        /// Covers the top-level fields and the members of every record type. Only fields with
        /// ItemVisible contribute pairs.
        /// </summary>
        private IEnumerable<(string, string)> CalculateFieldsDependencies(ITaskGuideEnvironment env)
        {
            IEnumerable<InfoFieldDefinition> fields = env.AllInfoFields.Fields.Concat(env.AllInfoFields.GetRecordTypes().SelectMany(r => r.Members));
            return fields.SelectMany(f => CalculateFieldDependencies(f, env).Select(t => ValueTuple.Create(f.Name, t)));
        }

        /// <summary>
        /// Each pair (a, b) becomes an edge from a to b with a UnitType label.
        /// </summary>
        private Graph<string, UnitType> CreateVarDependencyGraph(IEnumerable<VariableBaseDefinition> vars, ITaskGuideEnvironment env)
        {
            var depList = CalculateVarsDependencies(vars, env).Concat(CalculateFieldsDependencies(env));
            return Graph.FromAdjacencyList(depList.Select(e => ValueTuple.Create(e.Item1, UnitType.Value, e.Item2)));
        }

        private void CheckUsedForms(CheckArgs args, ITaskGuideEnvironment env)
        {
            var formKeys = env.Guide.GetReferencedFormKeys().ToHashSet();
            env.Forms.GetForms(formKeys).DoForEach(f => f.Check(args));
        }

        private void CheckTypes(ITaskGuideEnvironment env, List<CheckError> errors)
        {
            CheckRecords(env, errors);
        }
        
        /// <summary>
        /// Every guide record must extend a known record type, and no two records may extend the
        /// same type. Records are compared by Extends alone.
        /// </summary>
        private void CheckRecords(ITaskGuideEnvironment env, List<CheckError> errors)
        {
            List<RecordDefinition> records = env.Guide.Types.Records;
            foreach (RecordDefinition record in records) CheckRecord(record, env, errors);

            IEnumerable<RecordDefinition> duplicateExtendsErrors =
                records.NonDistinctElements(EqualityComparers.FromValueSelector<RecordDefinition>(gr => gr.Extends));
            foreach (RecordDefinition r in duplicateExtendsErrors)
                errors.Add(new CheckError("The guide '{0}' has multiple extensions for the record '{1}'. Only one is allowed.",
                    env.Guide.Title, r.Extends));
        }

        private void CheckRecord(RecordDefinition record, ITaskGuideEnvironment env, List<CheckError> errors)
        {
            string recordType = record.Extends;
            bool isUnknownExtension = env.AllInfoFields.GetRecordType(recordType) == null;
            if (isUnknownExtension) errors.Add(new CheckError("The guide '{0}' has defined a record extension for an unknown record type '{1}'.", env.Guide.Title, recordType));
        }

        /// <summary>
        /// Anonymous takes precedence, so an anonymous variant is still called an "expression".
        /// </summary>
        private static string VarKind(bool isVariant, bool isAnonymous)
        {
            return isAnonymous ? "expression" : isVariant ? "variant" : "variable";
        }

        private static string VarKind(VariableBaseDefinition var)
        {
            // A variable with a null Name counts as anonymous.
            return VarKind(var is VariantDefinition, var.Name == null);
        }

        private static string VarKind(List<VariableBaseDefinition> vars, string name)
        {
            // Throws if no variable has this name, so callers must only pass names taken from
            // vars.
            return VarKind(vars.First(v => v.Name == name));
        }

        #region Identifier validation

        /// <summary>
        /// Makes sure no identifier has an invalid name.
        /// Validates the guide variants and variables, the record variants and variables, and the field and type names.
        /// </summary>
        private void ValidateIdentifiers(ITaskGuideEnvironment env, List<CheckError> errors)
        {
            // Setting this app setting turns off every name check in this method, including the
            // Value checks for guide variables.
            if (!ValidationAppSettings.DisableIdentifierValidationAppSetting.Value)
            {
                env.Guide.Variants?.VariantItems?.DoForEach(v => ValidateIdentifier(v.Name, "The variant {0} does not have a valid name.", errors));
                env.Guide.Types.Records.DoForEach(r => r?.VariantItems?.DoForEach(v => ValidateIdentifier(v.Name, "The variant {0} defined in the record " + r.Extends + " does not have a valid name.", errors)));
                
                // The Value checks run only for guide-level variables, not for variables inside
                // records.
                env.Guide.Variables?.VariableItems?.DoForEach(v =>
                {
                    ValidateIdentifier(v.Name, "The variable {0} does not have a valid name.", errors);
                    ValidateVariableValue(v, errors);
                });
                env.Guide.Types.Records.DoForEach(r => r?.NamedVariables?.DoForEach(v => ValidateIdentifier(v.Name, "The variable {0} defined in the record " + r.Extends + " does not have a valid name.", errors)));

                env.AllInfoFields?.Fields?.DoForEach(f => ValidateIdentifier(f.Name, "The field {0} does not have a valid name.", errors));
                env.AllInfoFields?.Types?.DoForEach(t => ValidateIdentifier(t.Name, "The type {0} does not have a valid name.", errors));
            }
        }

        private void ValidateIdentifier(string identifier, string errorFormat, List<CheckError> errors)
        {
            // The identifier fills {0}. For records, the record name is already part of
            // errorFormat.
            if (!IdentifierValidation.IdentifierIsValid(identifier)) errors.Add(new CheckError(string.Format(errorFormat, identifier)));
        }

        /// <summary>
        /// Two separate checks: a variable must have a non-empty Value, and that Value must not be
        /// given both as an attribute and as an element.
        /// </summary>
        private void ValidateVariableValue(VariableDefinition v, List<CheckError> errors)
        {
            if (v.Value.IsNullOrEmpty())
                errors.Add(new CheckError("The variable " + v.Name + " has no 'Value' assigned."));

            if (!v.ValueAttr.IsNullOrEmpty() && !v.ValueElement.IsNullOrEmpty())
                errors.Add(new CheckError("The variable " + v.Name + " has a 'Value' assigned as both an attribute and element."));
        }


        #endregion

        /// <summary>
        /// Checks the guide-level actions, with a null list treated as empty, and then the actions
        /// of every record.
        /// </summary>
        private void CheckActions(TaskGuideDefinition guide, CheckArgs args)
        {
            guide.Actions.DefaultEmpty().DoForEach(a => a.Check(args));
            guide.Types.Records.DoForEach( r => r.CheckActions(args));
        }
        
        /// <summary>
        /// A duplicate validator name is an error when every copy is in the guide file
        /// (ParentFileName null) or when the guide file and shared files both define it. Duplicates
        /// that exist only across shared files are not reported here. Every validator is then
        /// checked individually.
        /// </summary>
        private void CheckValidators(TaskGuideDefinition guide, CheckArgs args)
        {
            // Check the named validators for duplicates
            IEnumerable<string> duplicateNames = guide.NamedValidators.Select(v => v.Name).NonDistinctElements();
            // Distinct ensures each duplicated name gives at most one message.
            foreach (string duplicateName in duplicateNames.Distinct())
            {
                List<string> parentFiles = guide.NamedValidators
                    .Where(val => val.Name == duplicateName)
                    .Select(val => val.ParentFileName)
                    .Distinct().ToList();
                // A shared parent "common" is shown as "'common.shared.xml'".
                IEnumerable<string> names = parentFiles.WhereNot(string.IsNullOrEmpty).Select(val => "'" + val + ".shared.xml'");

                if (parentFiles.All(l => l == null)) args.Errors.Add(new CheckError("The task guide has multiple validators named '" + duplicateName + "'. Names must be unique."));
                else if (parentFiles.Any(l => l == null)) args.Errors.Add(new CheckError($"The validator '{duplicateName}' is defined both in the guide file, and in the shared file(s): {string.Join(", ", names)}."));
            }

            guide.NamedValidators.DoForEach(v => v.Check(args));
            guide.AnonymousValidators.DoForEach(v => v.Check(args));
            if (guide.Types.Records != null)
            {
                guide.Types.Records.DoForEach(r => r.CheckValidators(args));
            }
        }
        
        /// <summary>
        /// Runs only when args.Localize is set. Each referenced field is checked once by name,
        /// dynamic identifiers are skipped, and names missing from FieldLookup are skipped as well.
        /// checkedTypes is shared so that the items of each type are checked once for all fields.
        /// </summary>
        private void CheckLocalizationForFieldsUsedInGuide(ITaskGuideEnvironment env, CheckArgs args)
        {
            if (!args.Localize) return;

            HashSet<FieldReference> referencedFields = new HashSet<FieldReference>();
            env.Guide.GetReferencedFields(env, referencedFields);

            var distinctReferencedFields = referencedFields.Where(f => f.Type != FieldReference.ReferenceType.DynamicIdentifier).Distinct(EqualityComparers.FromValueSelector<FieldReference>(f => f.Name));
            List<string> checkedTypes = new List<string>();
            foreach (FieldReference fieldRef in distinctReferencedFields)
            {
                if (!args.FieldDefinitions.FieldLookup.ContainsKey(fieldRef.Name))
                    continue;

                InfoFieldDefinition infoField = args.FieldDefinitions.FieldLookup[fieldRef.Name];

                CheckLocalizationForField(args, infoField, checkedTypes);
            }
        }

        /// <summary>
        /// The title and regex message are checked for every field. Type-level checks run once per
        /// type name: enumeration item titles, and for list fields the members of the record type,
        /// handled recursively. The type is marked as checked before recursing, so a type that has
        /// already been visited is not entered again.
        /// </summary>
        private void CheckLocalizationForField(CheckArgs args, InfoFieldDefinition infoField, List<string> checkedTypes)
        {
            args.CheckLocalization(infoField.Title, " in Title in Field with Name '" + infoField.Name + "'");
            args.CheckLocalization(infoField.RegexValidator?.ErrorMessage, " in RegexValidator ErrorMessage in Field with Name '" + infoField.Name + "'");

            if (!checkedTypes.Contains(infoField.Type))
            {
                checkedTypes.Add(infoField.Type);

                EnumerationTypeDefinition fieldEnum;
                SetTypeDefinition setType = args.FieldDefinitions.GetSetType(infoField.Type);
                // For a set type, the enumeration behind it is checked. If that enumeration was
                // already checked, returning here also skips the list-record check below.
                if (setType != null)
                {
                    fieldEnum = args.FieldDefinitions.GetEnumerationType(setType.EnumType);
                    if (checkedTypes.Contains(fieldEnum.Name))
                        return;

                    checkedTypes.Add(fieldEnum.Name);
                }
                else
                {
                    fieldEnum = args.FieldDefinitions.GetEnumerationType(infoField.Type);
                }

                if (fieldEnum != null)
                {
                    foreach (EnumerationItemDefinition enumItem in fieldEnum.EnumerationItems)
                        args.CheckLocalization(enumItem.Title, $" in Title in enum item with Value '{enumItem.Value}' in Type '{fieldEnum.Name}'");
                }

                if (args.FieldDefinitions.IsListField(infoField.Name))
                {
                    RecordTypeDefinition recordType = args.FieldDefinitions.GetRecordTypeFromListName(infoField.Name, true);

                    foreach (InfoFieldDefinition recordInfoField in recordType.Members)
                        CheckLocalizationForField(args, recordInfoField, checkedTypes);
                }
            }
        }

        /// <summary>
        /// For each enumeration type name, reports any field, guide variant, guide variable or
        /// record member with the same name. For each record type the guide extends, it also
        /// reports record variants and variables with that name.
        /// </summary>
        private void CheckEnumNamesNotUsedAsFieldOrVarName(TaskGuideDefinition guide, CheckArgs args, List<CheckError> errors)
        {
            InfoFieldsDefinition definitions = args.FieldDefinitions;

            foreach (EnumerationTypeDefinition enumType in definitions.GetEnumerationTypes())
            {
                string enumTypeName = enumType.Name;

                // Check against field names
                InfoFieldDefinition field = definitions.FieldLookup[enumTypeName];
                if (field != null) errors.Add(new CheckError("The name '{0}' is used as both the name of an enumeration type, and as the name of a field.", enumTypeName));

                // Check against variant names
                VariantDefinition variant = guide.Variants?.VariantItems?.FirstOrDefault(v => v.Name == enumTypeName);
                if (variant != null) errors.Add(new CheckError("The name '{0}' is used as both the name of an enumeration type, and as the name of a variant.", enumTypeName));

                // Check against variable names
                VariableDefinition variable = guide.Variables?.VariableItems?.FirstOrDefault(v => v.Name == enumTypeName);
                if (variable != null) errors.Add(new CheckError("The name '{0}' is used as both the name of an enumeration type, and as the name of a variable.", enumTypeName));

                // Check record member names against enum names
                foreach (RecordTypeDefinition recordType in definitions.GetRecordTypes())
                {
                    // Note that we check the record type definition, but the Check method is on the RecordDefinition
                    MemberFieldDefinition memberField = recordType.Members?.FirstOrDefault(m => m.Name == enumType.Name);
                    if (memberField != null) errors.Add(new CheckError("The name '{0}' is used as both the name of an enumeration type, and as the name of a record member, for record type '{1}'.", enumTypeName, recordType.Name));

                    // Variant and variable clashes inside a record are checked only when the guide
                    // extends that record type.
                    RecordDefinition recordDef = guide.FindRecord(recordType);
                    if (recordDef != null)
                    {
                        // Check against variant names, within record types
                        VariantDefinition memberVariant = recordDef.VariantItems?.FirstOrDefault(v => v.Name == enumTypeName);
                        if (memberVariant != null) errors.Add(new CheckError("The name '{0}' is used as both the name of an enumeration type, and as the name of a variant, for record type '{1}'.", enumTypeName, recordType.Name));

                        // Check against variable names, within record types
                        VariableDefinition memberVariable = recordDef.NamedVariables?.FirstOrDefault(v => v.Name == enumTypeName);
                        if (memberVariable != null) errors.Add(new CheckError("The name '{0}' is used as both the name of an enumeration type, and as the name of a variable, for record type '{1}'.", enumTypeName, recordType.Name));
                    }
                }
            }
        }

        /// <summary>
        /// Runs only when the guide declares search templates. Template names must be unique within
        /// the guide and input parameters unique within each template. Each template is then
        /// matched against the templates returned by the service, which is queried once. String
        /// errors from the expression checks are merged into args.Errors at the end.
        /// </summary>
        private void CheckSearchTemplates(TaskGuideDefinition guide, CheckArgs args)
        {
            if (guide.SearchTemplates?.SearchTemplates != null && guide.SearchTemplates?.SearchTemplates.Count > 0)
            {
                List<string> errors=new List<string>();
                var searchTemplatesFoundInDb = SearchTemplatesService.GetSearchTemplatesSelection();

                var names= new HashSet<string>();
                foreach (var taskGuideSearchTemplateDefinition in guide.SearchTemplates.SearchTemplates)
                {
                    if(names.Contains(taskGuideSearchTemplateDefinition.Name))
                        args.Errors.Add(new CheckError("Search template '"+taskGuideSearchTemplateDefinition.Name +"' is included twice."));
                    // The name is recorded after the check, so a name appearing three times is
                    // reported twice.
                    names.Add(taskGuideSearchTemplateDefinition.Name);

                    var  parameters= new HashSet<string>();
                    foreach (var input in taskGuideSearchTemplateDefinition.Inputs.DefaultEmpty())
                    {
                        if(parameters.Contains(input.Parameter))
                            args.Errors.Add(new CheckError($"Search template '{taskGuideSearchTemplateDefinition.Name}' contains repeated declarations of input '{input.Parameter}'."));
                        parameters.Add(input.Parameter);
                    }
                    CheckSearchTemplate(searchTemplatesFoundInDb, taskGuideSearchTemplateDefinition, errors, args);
                }

                CheckError.AddErrors(args.Errors, errors);
            }
        }

        /// <summary>
        /// Finds the template whose Id equals tgst.Source. An unknown source gives one error and
        /// skips its inputs. Every input parameter must match a column Id of that template.
        /// </summary>
        private void CheckSearchTemplate(SearchTemplatesDTO availableSearchTemplates, TaskGuideSearchTemplateDefinition tgst, List<string> errors,CheckArgs args)
        {
            var searchTemplate =
                availableSearchTemplates.CaseSearchTemplates.FirstOrDefault(t => t.Id == tgst.Source);
            if (searchTemplate == null)
            {
                args.Errors.Add(new CheckError($"Unknown search template '{tgst.Source}' referenced in task guide search template '{tgst.Name}'."));
                return;
            }

            foreach (var input in tgst.Inputs.DefaultEmpty())
            {
                var column = searchTemplate.Columns.FirstOrDefault(c => c.Id == input.Parameter);
                if (column == null)
                {
                    args.Errors.Add(new CheckError($"Unknown search template column '{input.Parameter}' referenced in task guide search template '{tgst.Name}'."));
                    continue;
                }
                CheckSearchTemplateInput(column, input, tgst.Name,  errors, args);
            }
        }

        /// <summary>
        /// The column's class decides the type name that each input expression must have; for
        /// example, an int column requires its input expressions to check as "int". An unrecognised
        /// column class gives one error, and none of that input's expressions are checked.
        /// </summary>
        private void CheckSearchTemplateInput(SearchTemplateColumnDTO column, TaskGuideSearchTemplateDefinition.InputDefinition input, string templateName,List<string> errors, CheckArgs args)
        {
            string t = null;
            if(column is SearchTemplateBoolColumnDTO) t = "bool";
            else if (column is SearchTemplateIntColumnDTO) t = "int";
            else if (column is SearchTemplateDecimalColumnDTO) t = "decimal";
            else if (column is SearchTemplateStringColumnDTO) t = "string";
            else if (column is SearchTemplateDateColumnDTO) t = "date";

            if (t == null)
            {
                args.Errors.Add(new CheckError($"Unknown search column type '{column.GetType()}' for input '{input.Parameter}' in task guide search template '{templateName}'."));
                return;
            }

            // The plain, from and to expressions are each checked independently against the same
            // type, and each is checked only when it is set.
            if (input.InputExpression != null)
                args.VarUtil.CheckTaskManagementVar(input.InputExpression, CheckVarArgs.StandardVarNamer, t,
                    $"expression '{input.InputExpression}' for input '{input.Parameter}' in task guide search template '{templateName}'.",
                    args.DistinctNamedVars, args.RecordTypes, args.Variables, args.Variants?.DynamicIdentifiers,
                    args.GuideKey,
                    errors: errors, fieldDefinitions: args.FieldDefinitions);

            if (input.InputFromExpression != null)
                args.VarUtil.CheckTaskManagementVar(input.InputFromExpression, CheckVarArgs.StandardVarNamer, t,
                    $"expression '{input.InputFromExpression}' for input '{input.Parameter}' in task guide search template '{templateName}'.",
                    args.DistinctNamedVars, args.RecordTypes, args.Variables, args.Variants?.DynamicIdentifiers,
                    args.GuideKey,
                    errors: errors, fieldDefinitions: args.FieldDefinitions);

            if (input.InputToExpression != null)
                args.VarUtil.CheckTaskManagementVar(input.InputToExpression, CheckVarArgs.StandardVarNamer, t,
                    $"expression '{input.InputToExpression}' for input '{input.Parameter}' in task guide search template '{templateName}'.",
                    args.DistinctNamedVars, args.RecordTypes, args.Variables, args.Variants?.DynamicIdentifiers,
                    args.GuideKey,
                    errors: errors, fieldDefinitions: args.FieldDefinitions);
        }
    }
}
