/*
 * Checks a loaded set of info-field definitions (custom types, top-level fields and variables, and
 * the members and variables of record types) and gathers every problem as an Error instead of
 * stopping at the first one. Structural checks run first: names, duplicates, type references,
 * validators and default values. They put failing names into three invalid sets, and
 * InvalidateTypesAndFieldsAndLogErrors then removes those items from the definition. Identifier
 * declarations built from what remains are used to parse writable and variable expressions, which
 * can mark more items invalid, so removal runs a second time. The errors list and invalid sets are
 * instance fields reset by each Validate call, so one instance must not validate two definitions
 * at once.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Globalization;
using PrivaVia.Log;
using PrivaVia.Utility;
using PrivaVia.ErrorHandling;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules.Utility.Methods;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Database;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.Product.F2.Common.TaskManagement.Fields.Utility;
using PrivaVia.Product.F2.Common.TaskManagement.Utility;
using PrivaVia.Product.F2.Common.TaskManagement.UIRulesExtensions;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.InfoFieldsParsing;
using Variable = PrivaVia.F2.UIRules.Utility.Variable;
/// <summary>
/// Validate is the only public entry point and must run before any private helper, since it creates
/// the Errors list and the invalid sets those helpers write to. The helpers report through this
/// shared state rather than through return values.
/// </summary>
public class InfoFieldsValidator
{
    /// <summary>
    /// Static and shared by all instances. Errors go to it in batches from
    /// InvalidateTypesAndFieldsAndLogErrors, and declaration failures go to it one at a time from
    /// BuildIdentifierDeclarations.
    /// </summary>
    private static ILog Logger = LogManager.GetLogger(typeof(InfoFieldsValidator));
    /// <summary>
    /// Built once per validator instance and handed to the expression parser together with Classes
    /// whenever a field's writable expression is parsed.
    /// </summary>
    private readonly IMethodRepository Methods = TaskManagementStandardMethods.BuildRepository();
    private readonly IClassTypeRepository Classes = StandardClassTypes.BuildRepository();
    /// <summary>
    /// Null when the constructor is called without an argument. It is passed on as is to the
    /// identifier declarations, the expression parser and the reference-type checks in both
    /// TypeSupported overloads.
    /// </summary>
    private readonly IReferenceTypeRepository ReferenceTypes;
    /// <summary>
    /// Case-insensitive, so the validator checks accept "String" or "TEXT". ValidateDefaultValue
    /// instead lower-cases the type name before comparing it.
    /// </summary>
    private readonly IEqualityComparer<string> TypeNameComparer = StringComparer.InvariantCultureIgnoreCase;
    /// <summary>
    /// Every check appends here. Each Validate call replaces the list, and the same list object is
    /// what Validate returns.
    /// </summary>
    private List<Error> Errors;
    /// <summary>
    /// Number of leading Errors entries already written to the log. It lets the second removal pass
    /// log only the errors added since the first pass.
    /// </summary>
    private int AlreadyLoggedErrorsIndex = 0;

    /// <summary>
    /// Names of top-level variables to drop. A failing variable inside a record adds the record's
    /// name to InvalidTypes instead (see InvalidateVariable).
    /// </summary>
    private HashSet<string> InvalidVariables;
    /// <summary>
    /// Names of top-level fields to drop. A failing record member marks its parent record type in
    /// InvalidTypes instead.
    /// </summary>
    private HashSet<string> InvalidFields;
    /// <summary>
    /// Names of types to drop. This includes records whose members or variables failed, and
    /// removing a type cascades to the types and fields that depend on it.
    /// </summary>
    private HashSet<string> InvalidTypes;

    /// <summary>
    /// Result of the validation operation, where the <see cref="Message"/> details the validation error and <see cref="Filename"/> is the name of the XML file causing the 
    /// validation error (if known).
    /// </summary>
    public class Error
    {
        public string Message { get; protected set; }

        /// <summary>
        /// Null for errors raised by an EvaluationException caught in Validate, and empty for a
        /// variable that has no value at all.
        /// </summary>
        public string Filename { get; protected set; }

        public Error(string message, string filename)
        {
            Message = message;
            Filename = filename;
        }
    }

    /// <summary>
    /// Exception thrown when performing a validation operation, which includes the <see cref="InfoFieldsDefinition"/> definition that failed.
    /// </summary>
    public class InfoFieldsValidationException : ValidationException
    {
        /// <summary>
        /// By the time this is thrown, Validate has already removed the invalid items, so this
        /// holds the pruned definition rather than the input as it arrived.
        /// </summary>
        public InfoFieldsDefinition ValidFields { get; protected set; }
        public InfoFieldsValidationException(string msg, InfoFieldsDefinition validFields) : base(msg)
        {
            ValidFields = validFields;
        }
    }

    /// <summary>
    /// With no repository, type names can only resolve to built-in types or to types declared in
    /// the definition itself.
    /// </summary>
    public InfoFieldsValidator(IReferenceTypeRepository referenceTypes = null)
    {
        ReferenceTypes = referenceTypes;
    }

    /// <summary>
    /// Performs validation of the supplied Fields instance. Throws a <see cref="InfoFieldsValidationException"/> exception when 
    /// the definition fails and throwOnExceptions is true.
    /// </summary>
    /// <returns>The validation errors</returns>
    public List<Error> Validate(InfoFieldsDefinition infoFields, bool throwOnExceptions)
    {
        // Reset per call so that errors and invalid names from an earlier run do not carry over.
        Errors = new List<Error>();
        InvalidVariables = new HashSet<string>();
        InvalidFields = new HashSet<string>();
        InvalidTypes = new HashSet<string>();

        // Types go first. Besides the enumeration, set and list checks, this validates each
        // record's own fields and variables, and it drops built-in type names from
        // infoFields.Types.
        ValidateTypes(infoFields);

        // The returned map lets ValidateFields report a top-level field whose name is also used by
        // a top-level variable.
        var knownVariables = ValidateVariables(infoFields);

        ValidateFields(infoFields, knownVariables);

        // All errors reported thus far will not cause the expression parser to fail. From now on, we may encounter errors when
        // trying to get the types of types, fields and variables. We'll treat these as validation errors and simply remove 
        // the faulty items from the metadata.
        
        try
        {
            // The first removal pass deletes invalid items before declarations are built, so names
            // already known to be bad are never declared or used while parsing expressions.
            InvalidateTypesAndFieldsAndLogErrors(infoFields);
            // The declarations describe only the pruned definition. Expressions that refer to a
            // removed field or type therefore fail to parse and are reported.
            var identifiers = BuildIdentifierDeclarations(infoFields);

            // Each of these three checks can add more names to the invalid sets, which is why a
            // second removal pass follows when errors exist.
            ValidateWritableExpressions(infoFields, identifiers);
            ValidateVariableExpressions(infoFields, identifiers);
            ValidateRecordVariableExpressions(infoFields, identifiers);

            // The count includes errors from the structural checks above, so any error from any
            // stage leads into this branch.
            if (Errors.Count > 0)
            {
                // Joins the errors as "filename: message" lines separated by newlines. Aggregate
                // needs at least one element, which the Count check above guarantees.
                var msg = Errors.ToList()
                    .Select(e => e.Filename + ": " + e.Message)
                    .Aggregate((a, b) => a + "\n" + b);

                /* 
                    When we fix eventual errors in expressions by adding fields, variables and types to the ignored lists, we need to remove the 
                    definitions of these variables from the metadata. I.e. we need to call InvalidateTypesAndFieldsAndLogErrors again.
                */

                InvalidateTypesAndFieldsAndLogErrors(infoFields);
                // The throw comes after the second removal, so the exception carries the
                // definition with every invalid item already taken out.
                if (throwOnExceptions)
                    throw new InfoFieldsValidationException(msg, infoFields);
            }

        }
        catch (EvaluationException e)
        {
            // An EvaluationException from removal, declaration building or expression checks ends
            // validation early. In throw mode it becomes a plain ValidationException without the
            // definition; otherwise it is recorded with a null file name.
            if (throwOnExceptions)
                throw new ValidationException(e.Message);

            Errors.Add(new Error(e.Message, null));
        }

        return Errors;
    }

    /// <summary>
    /// Declares types in dependency order: enumerations, then sets (which need their enumeration),
    /// then records (whose members may use either), then lists (which need their record), then
    /// top-level fields and variables. Each declaration has its own try, so one failure is logged
    /// and skipped while the rest continue. These failures go only to the log, not to Errors.
    /// </summary>
    private IIdentifierDeclarations BuildIdentifierDeclarations(InfoFieldsDefinition allInfoFields)
    {
        IIdentifierDeclarations identifierDeclarations = new IdentifierDeclarations(ReferenceTypes);

        foreach (var infoType in allInfoFields.GetEnumerationTypes())
        {
            try
            {
                identifierDeclarations.DeclareEnumerationType(new EnumerationType(infoType.Name, infoType.EnumerationItems.Select(i => new EnumerationItem(i.Title, i.Value))));
            }
            catch (EvaluationException e)
            {
                Logger.Error(e.Message);
            }
        }

        foreach (var infoType in allInfoFields.GetSetTypes())
        {
            try
            {
                // Looks up the enumeration declared in the first loop. If that enumeration failed
                // to declare, any resulting EvaluationException is logged here and the set is left
                // undeclared.
                identifierDeclarations.DeclareSetType(new SetType(infoType.Name, identifierDeclarations.GetEnumerationType(infoType.EnumType)));
            }
            catch (EvaluationException e)
            {
                Logger.Error(e.Message);
            }
        }

        foreach (var infoType in allInfoFields.GetRecordTypes())
        {
            try
            {
                // The record's access expressions are checked first. Their messages become Errors
                // tagged with the record's file, even when the record itself is then declared
                // successfully.
                List<string> errors = new List<string>();
                if(infoType.Writable != null) infoType.Writable.Check(infoType.Name + ", Attribute: Writable", errors, true);
                if(infoType.AddRecordAccess != null) infoType.AddRecordAccess.Check(infoType.Name + ", Attribute: AddRecordAccess", errors, true);
                if(infoType.DeleteRecordAccess != null) infoType.DeleteRecordAccess.Check(infoType.Name + ", Attribute: DeleteRecordAccess", errors, true);

                foreach(var error in errors)
                {
                    Errors.Add(new Error(error, infoType.FileName));
                }

                var properties = new List<Property>();
                foreach (var f in infoType.Members)
                {
                    // The context text names the member and record for messages from the parser.
                    // If any member type fails to parse, the catch skips the whole record, and
                    // later list types that refer to it fail in turn.
                    var exprType = identifierDeclarations.ParseTypeName(f.Type, $"property '{f.Name}' in '{infoType.Name}'");
                    var prop = new Property(f.Name, exprType);
                    properties.Add(prop);
                }

                var variables = new List<Variable>();
                foreach (var v in infoType.Variables)
                {
                    var exprType = identifierDeclarations.ParseTypeName(v.Type, $"variable '{v.Name}' in '{infoType.Name}'");
                    var prop = new Variable(v.Name, exprType, false);
                    variables.Add(prop);
                }

                identifierDeclarations.DeclareRecordType(new RecordType(infoType.Name, properties, variables));
            }
            catch (EvaluationException e)
            {
                Logger.Error(e.Message);
            }
        }

        foreach (var listType in allInfoFields.GetListTypes())
        {
            try
            {
                // Needs the record type declared in the loop above. A list over a record that
                // failed to declare is only logged.
                identifierDeclarations.DeclareListType(new ListType(listType.Name, identifierDeclarations.GetRecordType(listType.RecordType)));
            }
            catch (EvaluationException e)
            {
                Logger.Error(e.Message);
            }
        }


        foreach (var f in allInfoFields.Fields)
        {
            try
            {
                identifierDeclarations.DeclareProperty(f.Name, f.Type);
            }
            catch (EvaluationException e)
            {
                Logger.Error(e.Message);
            }
        }

        foreach (var v in allInfoFields.Variables)
        {
            try
            {
                identifierDeclarations.DeclareVariable(v.Name, v.Type, false);
            }
            catch (EvaluationException e)
            {
                Logger.Error(e.Message);
            }
        }

        // Add any other custom built-in identifiers
        PredefinedEnvironmentFactory.DeclareIdentifiers(identifierDeclarations);

        return identifierDeclarations;
    }

    /// <summary>
    /// Performs validations on any types defined by the Fields file
    /// </summary>
    private void ValidateTypes(InfoFieldsDefinition infoFields)
    {
        var types = infoFields.Types;
        var explicitTypes = new Dictionary<string, InfoTypeDefinition>();

        foreach (var infoType in types)
        {
            // Built-in names are rejected and skipped without being marked invalid, because the
            // final line of this method filters them out of Types anyway.
            if (TypeDeclarations.IsBuiltinType(infoType.Name))
            {
                Errors.Add(new Error($"The type name '{infoType.Name}' is a built in type and cannot be redefined.", infoType.FileName));
                continue;
            }

            // An invalid name skips the enumeration item checks, but the set, record and list
            // checks below still run, since they sit outside this else.
            if (!IdentifierValidation.IdentifierIsValid(infoType.Name))
            {
                Errors.Add(new Error($"The type name '{infoType.Name}' is invalid.", infoType.FileName));
                InvalidTypes.Add(infoType.Name);
            }
            else
            {
                // Each item is checked in turn for an empty title, a repeated title, a reserved
                // value, an empty value and a repeated value. The first failure marks the type
                // invalid and moves on to the next item. Example: items (A,"1") and (B,"1") pass
                // for A, while B reports that Value '1' is defined twice.
                var enumType = infoType as EnumerationTypeDefinition;
                if (enumType != null)
                {
                    var values = new HashSet<string>();
                    var titles = new HashSet<string>();

                    foreach (var item in enumType.EnumerationItems)
                    {
                        if (string.IsNullOrEmpty(item.Title))
                        {
                            Errors.Add(new Error($"Found enumeration type '{infoType.Name}' with empty item title.", infoType.FileName));
                            InvalidTypes.Add(infoType.Name);
                            continue;
                        }

                        if (titles.Contains(item.Title))
                        {
                            Errors.Add(new Error($"The Title '{item.Title}' is defined twice in the enumeration type '{infoType.Name}'.", infoType.FileName));
                            InvalidTypes.Add(infoType.Name);
                            continue;
                        }

                        if (TypeDeclarations.IsBuiltInMember(item.Value))
                        {
                            Errors.Add(new Error($"The value '{item.Value}' is not valid for enumeration type '{infoType.Name}'. This is a reserved keyword.", infoType.FileName));
                            InvalidTypes.Add(infoType.Name);
                            continue;
                        }

                        // The title is recorded before the value checks, so an item with a good
                        // title but an empty or repeated value still claims that title against
                        // later items.
                        titles.Add(item.Title);

                        if (string.IsNullOrEmpty(item.Value))
                        {
                            Errors.Add(new Error($"Found enumeration type '{infoType.Name}[{(string.IsNullOrEmpty(item.Title) ? "-empty-" : item.Title)}]' with empty item value.", infoType.FileName));
                            InvalidTypes.Add(infoType.Name);
                            continue;
                        }

                        if (values.Contains(item.Value))
                        {
                            Errors.Add(new Error($"The Value '{item.Value}' is defined twice in the enumeration type '{infoType.Name}'.", infoType.FileName));
                            InvalidTypes.Add(infoType.Name);
                            continue;
                        }

                        values.Add(item.Value);
                    }
                }
            }

            var set = infoType as SetTypeDefinition;
            if (set != null)
            {
                // A missing enumeration (null from the lookup) and a type of the wrong kind
                // produce the same message; both mark the set invalid.
                var enumerationType = infoFields.TypeLookup[set.EnumType];
                if (enumerationType == null)
                {
                    Errors.Add(new Error($"The Type '{set.EnumType}' of the set type '{set.Name}' is not an enumeration type.", infoType.FileName));
                    InvalidTypes.Add(infoType.Name);
                    continue;
                }
                if (!(enumerationType is EnumerationTypeDefinition)) 
                {
                    Errors.Add(new Error($"The Type '{set.EnumType}' of the set type '{set.Name}' is not an enumeration type.", infoType.FileName));
                    InvalidTypes.Add(infoType.Name);
                    continue;
                }
            }

            var rt = infoType as RecordTypeDefinition;
            if (rt != null)
            {
                // Record variables are checked against a map that belongs to this record only, so
                // two records may reuse a variable name. Passing the record name routes failures
                // to InvalidTypes for the record.
                var knownVariables = new Dictionary<string, FieldsVariableDefinition>();
                foreach (var variable in rt.Variables)
                {
                    ValidateVariable(variable, knownVariables, infoFields, infoType.Name);
                }

                
                // Member fields get their own per-record map and are compared with this record's
                // variables, so a member that shares a name with a record variable is reported.
                var knownFields = new Dictionary<string, InfoFieldDefinition>();
                foreach (var field in rt.Members)
                {
                    ValidateField(field, infoType.Name, knownFields, knownVariables, infoFields);

                    // Members whose type is a list are rejected and invalidate the whole record,
                    // so records cannot contain lists.
                    var fieldType = infoFields.TypeLookup[field.Type];
                    if (fieldType is ListTypeDefinition)
                    {
                        Errors.Add(new Error($"The Type '{field.Type}' of the record Field '{field.Name}' is a list type. This is not supported.", infoType.FileName));
                        InvalidTypes.Add(infoType.Name);
                    }
                }
            }

            var list = infoType as ListTypeDefinition;
            if (list != null)
            {
                // As with sets, a missing target and a non-record target both invalidate the list
                // type.
                var recordType = infoFields.TypeLookup[list.RecordType];
                if (recordType == null)
                {
                    Errors.Add(new Error($"The Type '{list.RecordType}' of the list type '{list.Name}' is not a record type.", infoType.FileName));
                    InvalidTypes.Add(infoType.Name);
                    continue;
                }
                if (!(recordType is RecordTypeDefinition))
                {
                    Errors.Add(new Error($"The Type '{list.RecordType}' of the list type '{list.Name}' is not a record type", infoType.FileName));
                    InvalidTypes.Add(infoType.Name);
                    continue;
                }
            }
        }

        // Perform validation that relates to all types, e.g. that no type is defined twice in the file,
        // or in two separate Fields instances
        foreach (var type in types)
        {
            if (TypeDeclarations.IsBuiltinType(type.Name))
                continue;

            // The first definition of a name stays in the map, so the message can name both files.
            // Only the name goes into InvalidTypes, and removal later works by that name.
            if (explicitTypes.ContainsKey(type.Name))
            {
                Errors.Add(new Error($"The Name attribute for the Type '{type.Name}' is duplicated in the fields XML files '{type.FileName}' and '{explicitTypes[type.Name].FileName}'", type.FileName));
                InvalidTypes.Add(type.Name);
            }
            else
            {
                explicitTypes[type.Name] = type;
            }
        }

        // Replaces the Types list with a new list that excludes built-in names, so later stages
        // never see a redefinition of a built-in type.
        infoFields.Types = types.Where(p => !TypeDeclarations.IsBuiltinType(p.Name)).ToList();
    }

    /// <summary>
    /// Validates all variables defined in the supplied Fields instance and returns a map of the variables
    /// </summary>
    /// <returns>Map from variable name to variable definition</returns>
    private Dictionary<string, FieldsVariableDefinition> ValidateVariables(InfoFieldsDefinition infoFields)
    {
        // Shared across all top-level variables so that duplicates across several fields files are
        // detected.
        var knownVariables = new Dictionary<string, FieldsVariableDefinition>();

        foreach (var variable in infoFields.Variables)
        {
            // A null parent marks these as top-level, so failures invalidate the variable itself
            // rather than a record.
            ValidateVariable(variable, knownVariables, infoFields, null);
        }
        return knownVariables;
    }

    /// <summary>
    /// Performs validation of a variable replacing invalid value extensions by a default. If the variable is new 
    /// and a default is present this will also be added in the supplied map of known variables
    /// </summary>
    private void ValidateVariable(FieldsVariableDefinition variable, Dictionary<string, FieldsVariableDefinition> knownVariables, InfoFieldsDefinition infoFields, string parentRecordName)
    {
        // The value check runs before the name checks and independently of them, so a variable can
        // collect errors from both.
        ValidateVariableValue(variable, parentRecordName, Errors);

        // Whitespace is tested on its own to give a more specific message than the general
        // identifier rule in the next branch.
        if (Regex.IsMatch(variable.Name, @"\s"))
        {
            Errors.Add(new Error($"The Name attribute for the Variable '{variable.Name}' contains whitespace.", variable.FileName));
            InvalidateVariable(variable.Name, parentRecordName);
        }
        else if (!IdentifierValidation.IdentifierIsValid(variable.Name))
        {
            Errors.Add(new Error($"The Name attribute for the Variable '{variable.Name}' is invalid.\nA valid name starts with either a letter or an underscore '_', followed by either letters, numbers or underscores.", variable.FileName));
            InvalidateVariable(variable.Name, parentRecordName);
        }
        else if (knownVariables.ContainsKey(variable.Name))
        {
            // A repeated record variable invalidates its parent record. A repeated top-level
            // variable invalidates the name, which removes the entry that the lookup holds for
            // that name.
            var memberVariable = variable as MemberVariableDefinition;
            if (memberVariable != null)
            {
                Errors.Add(new Error($"The Variable '{memberVariable.Name}' is defined twice in the record '{memberVariable.ParentRecordType}'.", memberVariable.FileName));
                InvalidTypes.Add(memberVariable.ParentRecordType);
            }
            else
            {
                Errors.Add(new Error($"The Variable '{variable.Name}' is defined twice in the fields XML files '{variable.FileName}' and '{knownVariables[variable.Name].FileName}'.", variable.FileName));

                InvalidateVariable(variable.Name, parentRecordName);
            }
        }
        
        // Stored even when the variable is invalid, and a later definition overwrites an earlier
        // one. Example: "A" defined in files f1, f2 and f3 yields two errors, and the one for f3
        // names f2 as the other file.
        knownVariables[variable.Name] = variable;

        // The type check runs whatever the name checks found, so one variable can report both a
        // bad name and an unknown type.
        TypeSupported(variable, infoFields, parentRecordName);
    }

    private void ValidateVariableValue(FieldsVariableDefinition v, string parentRecordName, List<Error> errors)
    {
        // Exactly one of the attribute and element forms must carry the value. Having neither and
        // having both are separate errors.
        if(v.ValueAttr.IsNullOrEmpty() && v.ValueElement.IsNullOrEmpty())
        {
            errors.Add(new Error("The variable " + v.Name + " has no 'Value' assigned.", ""));
            InvalidateVariable(v.Name, parentRecordName);
        }

        if (!v.ValueAttr.IsNullOrEmpty() && !v.ValueElement.IsNullOrEmpty())
        {
            errors.Add(new Error("The variable " + v.Name + " has a 'Value' assigned as both an attribute and element.", v.FileName));
            InvalidateVariable(v.Name, parentRecordName);
        }
    }


    /// <summary>
    /// Performs validation of all fields validging default values. Validation also ensures that fields are not
    /// specified twice, i.e. in the supplied Fields instance or in separate Fields instances. The supplied collection of 
    /// known variables is used to detect whether Fields clash with variables
    /// </summary>
    /// <param name="infoFields"></param>
    /// <param name="knownVariables"></param>
    private void ValidateFields(InfoFieldsDefinition infoFields, Dictionary<string, FieldsVariableDefinition> knownVariables)
    {
        var knownFields = new Dictionary<string, InfoFieldDefinition>();

        foreach (var field in infoFields.Fields)
        {
            ValidateField(field, null, knownFields, knownVariables, infoFields);          
        }
    }

    /// <summary>
    /// Shared by top-level fields (parentRecordType null) and record members. Only the first
    /// matching name problem in the if/else chain is reported, while the ItemVisible, orientation,
    /// type, default-value and validator checks always run.
    /// </summary>
    private void ValidateField(InfoFieldDefinition field, string parentRecordType, Dictionary<string, InfoFieldDefinition> knownFields, Dictionary<string, FieldsVariableDefinition> knownVariables, InfoFieldsDefinition infoFields)
    {
        if (Regex.IsMatch(field.Name, @"\s"))
        {
            Errors.Add(new Error($"The Name attribute for the Field '{field.Name}' contains whitespace.", field.FileName));
            InvalidateField(field.Name, parentRecordType);
        }
        else if (!IdentifierValidation.IdentifierIsValid(field.Name))
        {
            Errors.Add(new Error($"The Name attribute for the Field '{field.Name}' is invalid.\nA valid name starts with either a letter or an underscore '_', followed by either letters, numbers or underscores.", field.FileName));
            InvalidateField(field.Name, parentRecordType);
        }
        else if (knownFields.ContainsKey(field.Name))
        {
            var memberField = field as MemberFieldDefinition;
            if(memberField != null)
            {
                Errors.Add(new Error($"The Field '{memberField.Name}' is defined twice in the record '{memberField.ParentRecordType}'.", memberField.FileName));
                InvalidTypes.Add(memberField.ParentRecordType);
            }
            else
            {
                Errors.Add(new Error($"The Field '{field.Name}' is defined twice in the fields XML files '{field.FileName}' and '{knownFields[field.Name].FileName}'.", field.FileName));
                InvalidateField(field.Name, parentRecordType);
            }
        }
        else if (knownVariables != null && knownVariables.TryGetValue(field.Name, out FieldsVariableDefinition knownVariable))
        {
            Errors.Add(new Error($"The Field '{field.Name}' is also defined as a variable in the fields XML files '{field.FileName}' and '{knownVariable.FileName}'.", field.FileName));
            InvalidateField(field.Name, parentRecordType);
        }

        // Adds an error but makes no call to InvalidateField, so a field whose only problem is
        // this one remains in the definition.
        if(field.ItemVisible != null)
        {
            if(!infoFields.IsEnumerationType(field.Type) && !infoFields.IsSetType(field.Type))
            {
                Errors.Add(new Error($"The Field '{field.Name}' has an ItemVisible element. This is only supported for set and enumeration types. This field has type '{field.Type}'", field.FileName));
            }
        }
       
        // Recorded even when invalid, so later duplicates of the same name are still detected.
        knownFields[field.Name] = field;

        ValidateOrientation(field, parentRecordType);

        TypeSupported(field, infoFields);

        ValidateFieldValidators(field, parentRecordType);
    }

    private void ValidateOrientation(InfoFieldDefinition field, string parentRecordType)
    {
        // The DisplayType comparison is exact and case-sensitive, so any other value, null
        // included, makes an Orientation attribute an error.
        if (field.Orientation != null && field.DisplayType != "RadioButtonList")
        {
            Errors.Add(new Error("The field '" + field.Name + "' uses an Orientation attribute, however, this attribute is only valid if DisplayType is set to 'RadioButtonList'", field.FileName));
            InvalidateField(field.Name, parentRecordType);
        }
    }

    private void ValidateFieldValidators(InfoFieldDefinition field, string parentRecordType)
    {
        // Both validators are always checked, so one field can report problems from each.
        ValidateStringLengthValidator(field, parentRecordType);
        ValidateRegexValidator(field, parentRecordType);
    }

    private void ValidateRegexValidator(InfoFieldDefinition field, string parentRecordType)
    {
        if (field.RegexValidator != null)
        {
            // Regex validators are accepted on string, text, phonenumber and email types, compared
            // without regard to case.
            if (!TypeNameComparer.Equals(field.Type, "string") && !TypeNameComparer.Equals(field.Type, "text") && !TypeNameComparer.Equals(field.Type, "phonenumber") && !TypeNameComparer.Equals(field.Type, "email"))
            {
                Errors.Add(new Error($"The field '{field.Name}' of type '{field.Type}' has a regex validator. Only fields of type 'string' or 'text' can have these.", field.FileName));
                InvalidateField(field.Name, parentRecordType);
            }
            else
            {
                var regexValidator = field.RegexValidator;
                try
                {
                    // The Regex is built only to find out whether the pattern compiles.
                    // ArgumentNullException derives from ArgumentException, so a null pattern is
                    // caught here as well.
                    var regex = new Regex(regexValidator.Pattern);
                }
                catch (ArgumentException)
                {
                    Errors.Add(new Error($"The field '{field.Name}' has an invalid regex pattern: {regexValidator.Pattern}.", field.FileName));
                    InvalidateField(field.Name, parentRecordType);
                }
            }
        }
    }

    private void ValidateStringLengthValidator(InfoFieldDefinition field, string parentRecordType)
    {
        if (field.StringLengthValidator != null)
        {
            if (!TypeNameComparer.Equals(field.Type, "string") && !TypeNameComparer.Equals(field.Type, "text"))
            {
                Errors.Add(new Error($"The field '{field.Name}' of type '{field.Type}' has a string-length validator. Only fields of type 'string' or 'text' can have these.", field.FileName));
                InvalidateField(field.Name, parentRecordType);
            }
            else
            {
                StringLengthDefinition stringLengthDefinition = field.StringLengthValidator;
                // Min and Max are parsed independently, so a bad value in each produces two errors
                // rather than stopping at the first.
                int? min = ValidateStringLengthComponent(field, parentRecordType, stringLengthDefinition.Min, "Min");
                int? max = ValidateStringLengthComponent(field, parentRecordType, stringLengthDefinition.Max, "Max");

                // The comparison happens only when both bounds parsed. Example: Min "10" and Max
                // "5" gives an error, while Min "" and Max "5" gives no comparison at all.
                if (min.HasValue && max.HasValue && min.Value > max.Value)
                {
                    InvalidateField(field.Name, parentRecordType);
                    Errors.Add(new Error($"The field '{field.Name}' has a Min which is greater than Max.", field.FileName));
                }
            }
        }
    }

    private int? ValidateStringLengthComponent(InfoFieldDefinition field, string parentRecordType, string comp, string compName)
    {
        // An empty component means that bound is absent and is not an error.
        if (string.IsNullOrEmpty(comp))
            return null;

        // int.TryParse uses the current culture. Non-numeric text adds an error.
        if (!int.TryParse(comp, out int ival))
        {
            Errors.Add(new Error($"The field '{field.Name}' has a non-numeric {compName}.", field.FileName));
            InvalidateField(field.Name, parentRecordType);
            return null;
        }

        // Zero is accepted; only negative lengths are rejected.
        if (ival < 0)
        {
            Errors.Add(new Error($"The field '{field.Name}' has a negative {compName}.", field.FileName));
            InvalidateField(field.Name, parentRecordType);
            return null;
        }
        return ival;
    }

    /// <summary>
    /// Performs validation of all expressions of field attributes.
    /// </summary>
    private void ValidateWritableExpressions(InfoFieldsDefinition infoFields, IIdentifierDeclarations identifiers)
    {
        // Only top-level fields are visited here. The access expressions of record types are
        // checked in BuildIdentifierDeclarations instead.
        foreach (var field in infoFields.Fields)
        {
            if (field.Writable != null)
            {
                List<string> errors = new List<string>();
                // The check's messages are prefixed with the field name and attribute so they can
                // be traced back.
                field.Writable.Check(field.Name + ", Attribute: Writable", errors, true);

                foreach (var error in errors)
                {
                    Errors.Add(new Error(error, field.FileName));
                }
            }

            // Parsing is skipped when the expression is empty, which leaves only the messages from
            // the Check call above.
            if (field.Writable != null && !string.IsNullOrEmpty(field.Writable.GetExpression()) && identifiers != null)
            {
                try
                {
                    // Parses against the declarations built from the pruned definition. A
                    // reference to a field or type already removed therefore surfaces here as an
                    // EvaluationException.
                    var convertedExpression = ExpressionParser.ParseAndConvert(field.Writable.GetExpression(), TaskGuideExpressionConversion.TaskGuideExpressionConverterSettings, identifiers, Methods, Classes, ReferenceTypes);
                    // The result type must be bool. For example, an expression the parser types as
                    // int adds an error and invalidates the field.
                    if (convertedExpression.Info.Type.BaseType != ExpressionType.TypeId.Bool)
                    {
                        Errors.Add(new Error($"The Field '{field.Name}' has a writable expression that does not evaluate to a bool type (got {convertedExpression.Info.Type}).", field.FileName));
                        InvalidateField(field.Name, null);
                    }
                }
                catch (EvaluationException e)
                {
                    Errors.Add(new Error("The field '" + field.Name + "' has an invalid writable expression: " + e.Message, field.FileName));
                    InvalidateField(field.Name, null);
                }
            }
        }
    }

    /// <summary>
    /// Performs validation of the expression that defines any variable which has an expression.
    /// </summary>
    private void ValidateVariableExpressions(InfoFieldsDefinition infoFields, IIdentifierDeclarations identifiers)
    {
        foreach (var variable in infoFields.Variables)
        {
            ValidateVariableExpression(variable, identifiers, null);
        }
    }

    /// <summary>
    /// Performs validation of the expression that defines any variable which has an expression of a record type.
    /// </summary>
    private void ValidateRecordVariableExpressions(InfoFieldsDefinition infoFields, IIdentifierDeclarations identifiers)
    {
        foreach (var recordType in infoFields.GetRecordTypes())
        {
            foreach (var variable in recordType.Variables)
            {
                ValidateVariableExpression(variable, identifiers, recordType.Name);
            }
        }
    }

    private void ValidateVariableExpression(FieldsVariableDefinition variable, IIdentifierDeclarations identifiers, string parentRecordName)
    {
        // A fresh VarUtil is created for every variable checked.
        var varUtil = VarUtil.StandardVarUtil();
        try
        {
            // Any EvaluationException from the type verification is caught below and turns into an
            // error that invalidates the variable, or its parent record for record variables.
            varUtil.VerifyExpressionType(variable.Type, variable.Value /* note that this is the non empty value */,  
                identifiers, TaskManagementReferenceTypes.CaseOnly, parentRecordName, variable.FileName);
        }
        catch (EvaluationException e)
        {
            Errors.Add(new Error($"The variable '{variable.Name}' has an invalid value expression: " + e.Message, variable.FileName));
            InvalidateVariable(variable.Name, parentRecordName);
        }
    }

    /// <summary>
    /// Validates that the type of the supplied Variable instance exists on the supplied Fields instance. If the type cannot be found
    /// validation fails
    /// </summary>
    private void TypeSupported(FieldsVariableDefinition variable, InfoFieldsDefinition infoFields, string parentRecordName)
    {
        // A type counts as known if it is built in, a reference type from the repository, or a key
        // in the definition's TypeLookup.
        var type = variable.Type;
        var context = $"The Type '{type}' of the Variable '{variable.Name}' in the fields XML file '{variable.FileName}'";

        if (!TypeDeclarations.IsBuiltinType(type) && !TypeCheckerUtility.IsReferenceType(type, this.ReferenceTypes) && !OtherTypeExists(type, infoFields))
        {
            Errors.Add(new Error($"{context} is not a known type.", variable.FileName));
            InvalidateVariable(variable.Name, parentRecordName);
        }

        /* 
            Allowing this variables to be record types is tricky. 
            It's probably possible to make the task manager support that.
            However, the problem is that the fields must have been declared already
            when the rest of the code is invoked in the task manager:

            OK: 
                var case = CreateRecord();
                var record = case.MyRecord; (MyRecord is an empty record of needed type because the fields are declared in MyRecordType).
            Not OK:
                var case = CreateRecord();
                case.MyRecord = CreateRecord();
                var record = case.MyRecord.ParentProperty1; ('MyRecord' has type 'MyRecordType.ParentProperty1', but the property ParentProperty1 hasn't been added to the record. At this point it's too late to do that!
            
            Moving on, this means that union types, which have no static properties, won't work, since the case may have a record property of random type, since this will have no static properties.
        */
        var knownType = infoFields.TypeLookup[variable.Type];
        // Record-typed variables are rejected even when the type exists; the block comment above
        // gives the reason.
        if (knownType is RecordTypeDefinition)
        {
            Errors.Add(new Error($"{context} is a record type. This is not supported.", variable.FileName));
            InvalidateVariable(variable.Name, parentRecordName);
        }
    }

    

    /// <summary>
    /// Validates that the type of the supplied InfoFieldDefinition instance exists on the supplied Fields instance. If the type cannot be found
    /// validation fails
    /// 
    /// Validates the type of the supplied InfoFieldDefinition instance is supported, i.e. it does not refer to a list type
    /// </summary>
    private void TypeSupported(InfoFieldDefinition field, InfoFieldsDefinition infoFields)
    {
        var type = field.Type;
        // Only member fields have a parent record. For top-level fields this is null, and failures
        // then invalidate the field rather than a record.
        string parentRecordType = (field as MemberFieldDefinition)?.ParentRecordType;
        string recordContext = parentRecordType != null ? "in the record '" + parentRecordType + "' " : "";
        var context = $"The Type '{type}' of the Field '{field.Name}' {recordContext}in the fields XML file '{field.FileName}'";

        // An unknown type invalidates the field, but the record check and default-value check
        // below still run.
        if (!TypeDeclarations.IsBuiltinType(type) && !TypeCheckerUtility.IsReferenceType(type, this.ReferenceTypes) && !OtherTypeExists(type, infoFields))
        {
            Errors.Add(new Error($"{context} is not a known type.", field.FileName));
            InvalidateField(field.Name, parentRecordType);
        }
        else if (type.ToLower() == "timespan")
        {
            // TimeSpans are constructed using strings of a very particular and very weird format ("dd.hh:mm:ss").
            // Since DateTime's have great formatting support, it's easy to produce dates and times on this format in C#.
            // However, it seems impossible to get anywhere close to producing a time span with that exact format.
            // And even if it were, TimeSpans have limited capabilities when it comes to component access (TotalMinutes is a double ffs).
            // This means it would also be impossible to construct a time span with given hours and minutes components.
            Errors.Add(new Error($"{context} is not an allowed type for a field.", field.FileName));
            InvalidateField(field.Name, parentRecordType);
        }

        // Record-typed fields are rejected. Every other field, including one whose type was just
        // reported as unknown, has its default value checked.
        var knownType = infoFields.TypeLookup[field.Type];
        if (knownType is RecordTypeDefinition)
        {
            Errors.Add(new Error($"{context} is a record type. This is not supported.", field.FileName));
            InvalidateField(field.Name, parentRecordType);
        } else
        {
            ValidateDefaultValue(field.DefaultValue, type, knownType, field.Name, field.FileName, infoFields, parentRecordType);
        }
    }

    /// <summary>
    /// Validates the optional DefaultValue of the field. It is valid for the default value to be null, however, if field is a bool
    /// and the default value is not null, then it must parse to a bool or it is invalid. The same is true for date type fields, which
    /// must parse to a date using the format yyyy-MM-dd. For set types, each item in the comma separated list of values must be a valid entry
    /// in the referred enumeration type.
    /// </summary>
    private void ValidateDefaultValue(string defaultValue, string typeName, InfoTypeDefinition typeDef, string fieldName, string fileName, InfoFieldsDefinition infoFields, string parentRecordType)
    {
        // Ends with a space when it is not empty, so it can be placed directly before "is ..." in
        // every message below.
        string recordContext = parentRecordType != null ? "in the record '" + parentRecordType + "' " : "";
        // Lower-cased with the current culture, so each branch below compares against a lower-case
        // built-in name.
        var type = typeName.ToLower();

        if (defaultValue == null)
        {

            // It's ok to not specify any default value. However, this causes a bug with combo boxes: empty values
            // in the database may produce empty value strings, and an empty value string doesn't match an
            // enumeration item.

            return;
        }

        // Any text is a valid default for string and text fields.
        if (type == "text" || type == "string")
        {
            return;
        }


        if (type == "date")
        {
            const string dateFormat = "yyyy-MM-dd";
            DateTime dt;
            // The match is exact under the invariant culture, so a value with a time part or other
            // separators fails.
            if (!DateTime.TryParseExact(defaultValue, dateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
            {
                Errors.Add(new Error($"The DefaultValue '{defaultValue}' of the Field '{fieldName}' {recordContext}is not a valid date value. Use format {dateFormat}", fileName));
                InvalidateField(fieldName, parentRecordType);
            }
        }
        else if (type == "bool")
        {
            // Only four spellings are accepted. "TRUE" or "1" is rejected.
            if (defaultValue != "false" && defaultValue != "true" && defaultValue != "False" && defaultValue != "True")
            {
                Errors.Add(new Error($"The DefaultValue '{defaultValue}' of the Field '{fieldName}' {recordContext}is not a valid boolean value. Use false/true.", fileName));
                InvalidateField(fieldName, parentRecordType);
            }
        }
        else if (type == "int")
        {
            // Uses default integer parsing under the current culture, which allows surrounding
            // whitespace and a sign but no group separators. "1,000" fails.
            if (!int.TryParse(defaultValue, out int res))
            {
                Errors.Add(new Error($"The DefaultValue '{defaultValue}' of the Field '{fieldName}' {recordContext}is not a valid integer value.", fileName));
                InvalidateField(fieldName, parentRecordType);
            }
        }
        else if (type == "double")
        {
            // Invariant culture with only a sign and a decimal point allowed. "-1.5" passes, while
            // "1,5", "1e3" and " 2" all fail.
            if (!double.TryParse(defaultValue, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out double res))
            {
                Errors.Add(new Error($"The DefaultValue '{defaultValue}' of the Field '{fieldName}' {recordContext}is not a valid double value.", fileName));
                InvalidateField(fieldName, parentRecordType);
            }
        }
        else if (type == "decimal")
        {
            if (!decimal.TryParse(defaultValue, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out decimal res))
            {
                Errors.Add(new Error($"The DefaultValue '{defaultValue}' of the Field '{fieldName}' {recordContext}is not a valid decimal value.", fileName));
                InvalidateField(fieldName, parentRecordType);
            }
        }
        else if (type == "document")
        {
            // Documents accept no default at all. Reaching this branch means the default is not
            // null, so any value, empty included, is an error.
            Errors.Add(new Error($"The Type '{typeName}' of the Field '{fieldName}' {recordContext}is a document type. It is not allowed to specify DefaultValue for documents.", fileName));
            InvalidateField(fieldName, parentRecordType);
        }
        else if (type == "phonenumber")
        {
            string error = "";
            // On failure, the validator fills error with the reason, which is appended to the
            // message.
            if (!PhoneNumber.IsValid(defaultValue, ref error))
            {
                Errors.Add(new Error($"The DefaultValue '{defaultValue}' of the Field '{fieldName}' {recordContext}has an invalid phonenumber format: " + error, fileName));
                InvalidateField(fieldName, parentRecordType);
            }
        }
        else if (type == "email")
        {
            string error = "";
            if (!EMail.IsValid(defaultValue, ref error))
            {
                Errors.Add(new Error($"The DefaultValue '{defaultValue}' of the Field '{fieldName}' {recordContext}has an invalid email format: " + error, fileName));
                InvalidateField(fieldName, parentRecordType);
            }
        }
        else if (typeDef is ListTypeDefinition)
        {
            if (defaultValue != null)
            {
                Errors.Add(new Error($"The Type '{typeName}' of the Field '{fieldName}' {recordContext}is a list type. It is not allowed to specify DefaultValue for lists.", fileName));
                InvalidateField(fieldName, parentRecordType);
            }
        }
        else if (typeDef is EnumerationTypeDefinition)
        {
            if (defaultValue != null)
            {
                var enumerationTypeDefinition = typeDef as EnumerationTypeDefinition;
                // The default must equal an item's Value exactly, not its Title. Example: with an
                // item titled "Red" whose value is "r", the default "Red" fails and "r" passes.
                if (!enumerationTypeDefinition.EnumerationItems.Any(eti => eti.Value == defaultValue))
                {
                    Errors.Add(new Error($"The DefaultValue '{defaultValue}' of the Field '{fieldName}' {recordContext}is not a valid value for the enumeration type '{typeName}'.", fileName));
                    InvalidateField(fieldName, parentRecordType);
                }                
            }
        }
        else
        {
            var setType = typeDef as SetTypeDefinition;
            if (setType != null)
            {
                if (defaultValue != null)
                {
                    var enumType = infoFields.TypeLookup[setType.EnumType] as EnumerationTypeDefinition;
                    // The default is split on commas and each part is trimmed, so "a, b" checks
                    // "a" and "b". No check is made when the set's enumeration is missing from the
                    // lookup.
                    if (enumType != null && defaultValue.Split(',')
                        .Select(v => v.Trim())
                        .Any(v => !enumType.EnumerationItems.Any(i => i.Value == v)))
                    {
                        Errors.Add(new Error($"The DefaultValue '{defaultValue}' of the field '{fieldName}' {recordContext}is not a valid value for the enumeration type '{setType.EnumType}' used in set type '{setType.Name}'.", fileName));
                        InvalidateField(fieldName, parentRecordType);
                    }
                }
            }
        }
    }       

    private bool OtherTypeExists(string type, InfoFieldsDefinition infoFields)
    {
        // Only types defined in the fields files are in this lookup; built-in and reference types
        // are checked separately by the callers.
        return infoFields.TypeLookup.ContainsKey(type);
    }



    /// <summary>
    /// Logs the errors not yet logged, then removes the invalid types (with everything that depends
    /// on them), fields and variables from the definition, and finally prepares the lookups again.
    /// </summary>
    private void InvalidateTypesAndFieldsAndLogErrors(InfoFieldsDefinition infoFields)
    {
        if (Errors.Count > AlreadyLoggedErrorsIndex)
        {
            var msg = Errors.Skip(AlreadyLoggedErrorsIndex)
                        .Select(e => e.Filename + ": " + e.Message)
                        .Aggregate((a, b) => a + "\n" + b);
            Logger.Error(msg);
            AlreadyLoggedErrorsIndex = Errors.Count;
        }

        // Remove all mentions of invalid types, variables and fields from the metadata.
        var setTypes = infoFields.Types.OfType<SetTypeDefinition>().ToList();
        var recordTypes = infoFields.Types.OfType<RecordTypeDefinition>().ToList();
        var listTypes = infoFields.Types.OfType<ListTypeDefinition>().ToList();

        // These are copies, so the loop can replace the type set wave by wave without touching the
        // instance's own invalid sets.
        var newInvalidTypesThatMustBeRemoved = new HashSet<string>(InvalidTypes);
        var invalidVariablesThatMustBeRemoved = new HashSet<string>(InvalidVariables);
        var invalidFieldsThatMustBeRemoved = new HashSet<string>(InvalidFields);

        // Each pass removes one wave of types and collects the types that depended on them.
        // Example: removing enumeration E adds set S over E and any record with a member of type
        // E; the next pass removes S and adds record R that has a member of type S; then list L
        // over R follows.
        do
        {
            var temp = new HashSet<string>();

            foreach (var invalidType in newInvalidTypesThatMustBeRemoved)
            {
                // Names no longer in the lookup are skipped, which covers types already removed or
                // never defined. Because temp collects only types still present, the loop always
                // ends.
                if (infoFields.TypeLookup.TryGetValue(invalidType, out var typeToBeRemoved))
                {
                    Logger.Warn($"Removing type '{invalidType}' from configuration.");
                    infoFields.Types.Remove(typeToBeRemoved);
                    infoFields.TypeLookup.Remove(invalidType);
                    foreach (var t in setTypes)
                    {
                        // A set whose enumeration is gone becomes invalid in the next wave.
                        if (infoFields.TypeLookup.ContainsKey(t.Name) && !infoFields.TypeLookup.ContainsKey(t.EnumType))
                            temp.Add(t.Name);
                    }
                    foreach (var t in recordTypes)
                    {
                        if (infoFields.TypeLookup.ContainsKey(t.Name))
                        {
                            // A record depends on the removed type only through a member whose
                            // type name matches it exactly. One matching member is enough.
                            foreach (var f in t.Members)
                            {
                                if (f.Type == typeToBeRemoved.Name)
                                {
                                    temp.Add(t.Name);
                                    break;
                                }
                            }
                        }
                    }
                    foreach (var t in listTypes)
                    {
                        if (infoFields.TypeLookup.ContainsKey(t.Name) && !infoFields.TypeLookup.ContainsKey(t.RecordType))
                            temp.Add(t.Name);
                    }
                    // Top-level fields of the removed type are taken out of Fields. FieldLookup is
                    // prepared again only at the end, through PrepareLookup.
                    foreach (var f in infoFields.FieldLookup)
                    {
                        if (f.Value.Type == typeToBeRemoved.Name)
                        {
                            Logger.Warn($"Removing field '{f.Key}' from configuration.");
                            infoFields.Fields.Remove(f.Value);
                        }
                    }
                }
            }

            newInvalidTypesThatMustBeRemoved = temp;
        } while (newInvalidTypesThatMustBeRemoved.Count > 0);

        // Field removal works by name, so top-level fields that share a name with an invalid one
        // are covered by the lookup entry found for that name.
        foreach (var invalidField in invalidFieldsThatMustBeRemoved)
        {
            if (infoFields.FieldLookup.TryGetValue(invalidField, out var fieldToBeRemoved))
            {
                Logger.Warn($"Removing field '{invalidField}' from configuration.");
                infoFields.Fields.Remove(fieldToBeRemoved);
            }
        }

        foreach (var invalidVariable in invalidVariablesThatMustBeRemoved)
        {
            if (infoFields.VariableLookup.TryGetValue(invalidVariable, out var fieldToBeRemoved))
            {
                Logger.Warn($"Removing variable '{invalidVariable}' from configuration.");
                infoFields.Variables.Remove(fieldToBeRemoved);
            }
        }

        // Called once, after every removal, so lookup preparation sees the final lists for types,
        // fields and variables.
        infoFields.PrepareLookup();
    }

    /// <summary>
    /// A failing record variable invalidates its whole record type, because InvalidTypes holds the
    /// record's name. A failing top-level variable is removed on its own.
    /// </summary>
    private void InvalidateVariable(string variableName, string parentRecordName)
    {
        if (parentRecordName == null) 
            InvalidVariables.Add(variableName);
        else
            InvalidTypes.Add(parentRecordName);
    }

    /// <summary>
    /// Like InvalidateVariable: a bad member field removes its whole record type, while a bad
    /// top-level field is removed by name.
    /// </summary>
    private void InvalidateField(string fieldName, string parentRecordName)
    {
        if (parentRecordName == null)
            InvalidFields.Add(fieldName);
        else
            InvalidTypes.Add(parentRecordName);
    }
}
