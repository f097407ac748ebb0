/*
 * Script and field-reference definitions read from task guide XML, plus the checks and lookups
 * that run on them. A script definition keeps its source text and turns it into a converted Script
 * only on first request, using a type environment built from the guide's identifiers, its record
 * type and its imports. A field reference names either a field or a literal value. Static check
 * methods look the field name up in record scope members, info fields, display fields and several
 * variable tables, then add a CheckError to the shared CheckArgs when the name is missing or has
 * the wrong type. Instance methods report which global, list or variable fields a reference uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using log4net;
using PrivaVia.F2.UIRules;
using PrivaVia.F2.UIRules.AST;
using PrivaVia.F2.UIRules.TaskManagement;
using PrivaVia.F2.UIRules.TaskManagement.F2Script;
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.Record;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Cabinet.Server.Scripting.F2Script;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.Product.F2.Common.TaskManagement.Layout;
using PrivaVia.Utility;
using PrivaVia.Utility.StringExtensions;
using PrivaVia.Utility.Types;
using PrivaVia.Values;
using PrivaVia.Product.F2.Common.TaskManagement.Utility;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    /// <summary>
    /// Definition of an F2Script to be parsed by the task guide infrastructure.
    /// </summary>
    public class F2ScriptDefinition
    {
        /// <summary>
        /// Returns the source code of the F2Script as a string.
        /// </summary>
        public string Source { get; }
        /// <summary>
        /// Returns if the script is used in a dossier context.
        /// </summary>
        public bool IsDossierContext { get; }
        /// <summary>
        /// Imported data sources.
        /// </summary>
        public IReadOnlyList<IScriptImportDefinition> Imports { get; }
        /// <summary>
        /// Converted script. Resolved after adding to task guide.
        /// </summary>
        public Script ConvertedScript { get; private set; }
        /// <summary>
        /// Text naming where this script sits; it is added to the message when conversion throws an
        /// EvaluationException.
        /// </summary>
        public string HereItIs { get; }
        /// <summary>
        /// Record type that the script is defined on.
        /// </summary>
        public RecordTypeDefinition RecordType { get; }

        public F2ScriptDefinition(string source, RecordTypeDefinition recordType, bool isDossierContext, IReadOnlyList<IScriptImportDefinition> imports, string hereItIs)
        {
            Source = source;
            RecordType = recordType;
            IsDossierContext = isDossierContext;
            // A null imports list becomes an empty array, so the two Where filters in
            // AddConvertedInfoIfMissing can run without null checks.
            Imports = imports ?? new IScriptImportDefinition[0];
            HereItIs = hereItIs;
        }

        /// <summary>
        /// Makes sure that the script has been converted to F2Script.
        /// </summary>
        public void AddConvertedInfoIfMissing(IIdentifierDeclarations guideIdentifiers)
        {
            try
            {
                // Conversion happens once per instance. Later calls return early, even if they
                // pass different guide identifiers.
                if (ConvertedScript != null)
                    return;

                var execution = new F2ScriptExecutionService();

                var script = execution.ParseScript(Source);
                // typeEnv is declared before it is assigned so the lazy list type on the next line
                // can capture it. The lambda reads typeEnv.GuideIdentifiers only when the value is
                // forced, which is after the assignment has finished.
                F2ScriptTypeEnvironment typeEnv = null;

                // Imports are split by HasDataSource. Those without a data source are passed as
                // they are, and those with one are passed as (DataSource, import) pairs.
                typeEnv = F2ScriptTypeEnvironment.ForF2Script(guideIdentifiers, guideIdentifiers.TypeConverterDefinition, Value.Lazy(() => new F2ScriptListType(typeEnv.GuideIdentifiers.GetRecordType(RecordType.Name), typeEnv, true)), Imports.Where(i => !i.HasDataSource), Imports.Where(i => i.HasDataSource).Select(i => (i.DataSource, i)));
                var identifierDeclarations = typeEnv.CreateScriptIdentifierDeclarations(true, this.IsDossierContext);
                var convertedScript = execution.ConvertScript(script, identifierDeclarations);
                ConvertedScript = convertedScript;
            }
            catch (EvaluationException ex)
            {
                // Only EvaluationException is wrapped with the location text; other exceptions
                // pass through unchanged. ConvertedScript is still null at this point, so a later
                // call parses again.
                throw new EvaluationException("Error in " + this.HereItIs + " in F2Script: " + ex.Message, ex);
            }
        }
    }

    /// <summary>
    /// Data source to be parsed.
    /// </summary>
    public class F2ScriptSourceDefinition
    {
        /// <summary>
        /// The script source is read from the element's text content, not from an attribute.
        /// </summary>
        [XmlText]
        public string Source { get; set; }
    }

    /// <summary>
    /// Common descriptor for attributes with names.
    /// </summary>
    public class FieldRefDefinition
    {
        protected static readonly ILog Logger = LogManager.GetLogger(typeof(TaskDefinition));

        #region properties

        /// <summary>
        /// The name of the field to display.
        /// </summary>
        [XmlAttribute("FieldName")]
        public string FieldName { get; set; }

        /// <summary>
        /// The value to use instead of a field.
        /// </summary>
        [XmlAttribute("Value")]
        public string Value { get; set; }

        #endregion properties

        #region methods

        /// <summary>
        /// Returns the name of the field encoded with a prefix that tells where the value is comming from.
        /// </summary>
        public string GetEncodedFieldNameOrValue()
        {
            // When both Value and FieldName are set, Value wins. Check reports that case as an
            // error.
            return Value ?? FieldRefUtility.FieldName2MarkedField(FieldName);
        }

        private static ExpressionType GetUserDefinedExpressionType(string typeName, InfoFieldsDefinition fieldDefinitions)
        {
            // With no field definitions the lookup result is null, so the method returns null.
            var expectedType = fieldDefinitions?.TypeLookup[typeName];

            // Only enumeration, record and list type definitions map to an expression type. Any
            // other kind gives null, which HasExpectedType accepts only when no type is expected.
            return expectedType is EnumerationTypeDefinition
                ? new ExpressionType(ExpressionType.TypeId.EnumerationType)
                : expectedType is RecordTypeDefinition
                    ? new ExpressionType(ExpressionType.TypeId.Record)
                    : expectedType is ListTypeDefinition
                        ? new ExpressionType(ExpressionType.TypeId.List)
                        : null;
        }

        /// <summary>
        /// Checks if a task guide field has been defined.
        /// </summary>
        public static bool IsDefinedAsField(string fieldName, CheckArgs args, out ExpressionType definedType, out string definedTypeName)
        {
            // Members of the current record scope are looked up before the global field lookup, so
            // a member with the same name hides a global field.
            if (args.RecordScope != null && args.RecordScope.Members.Any(m => m.Name == fieldName))
            {
                definedTypeName = args.RecordScope.Members.First(m => m.Name == fieldName).Type;
            }
            else if (fieldName != null && args.FieldDefinitions != null && args.FieldDefinitions.FieldLookup != null && args.FieldDefinitions.FieldLookup.ContainsKey(fieldName))
            {
                definedTypeName = args.FieldDefinitions.FieldLookup[fieldName].Type;
            }
            else
            {
                definedType = null;
                // Placeholder type name used in the caller's error messages when nothing is found.
                definedTypeName = "<undefined>";
                return false;
            }

            definedType = ParseTypeName(definedTypeName, args.FieldDefinitions);

            return true;
        }

        /// <summary>
        /// Checks if a task guide task var has been defined.
        /// </summary>
        public static bool IsDefinedAsVar(string fieldName, CheckArgs args, out ExpressionType definedType, out string definedTypeName)
        {
            // Inside a record scope, only the record's own variables and those of an extending
            // record are searched. The global variable tables and variants are consulted only when
            // there is no record scope.
            if (args.RecordScope != null)
            {
                var currVariable = args.RecordScope.Variables.FirstOrDefault(v => v.Name == fieldName);

                if (currVariable != null)
                {
                    definedTypeName = currVariable.Type;
                    definedType = ParseTypeName(definedTypeName, args.FieldDefinitions);

                    return true;
                }

                // variables may also be declared on a record that extends the current record scope
                var extensions = args.RecordTypes?.Records.FirstOrDefault(r => r.Extends == args.RecordScope.Name);

                // Only the first record whose Extends matches the scope name is searched.
                var extendingVariable = extensions?.VariableItems?.FirstOrDefault(v => v.Name == fieldName);

                if (extendingVariable != null)
                {
                    definedTypeName = extendingVariable.Type;
                    definedType = ParseTypeName(definedTypeName, args.FieldDefinitions);

                    return true;
                }
            }
            else
            {
                VariableDefinition nonRecordScopedVariable;

                // Outside a record scope the lookup order is: guide variables, then variables from
                // the field definitions, then variant names.
                if (args.VariableLookup != null && args.VariableLookup.TryGetValue(fieldName, out nonRecordScopedVariable))
                {
                    definedTypeName = nonRecordScopedVariable.Type;
                    definedType = ParseTypeName(definedTypeName, args.FieldDefinitions);

                    return true;
                }

                FieldsVariableDefinition nonRecordScopeField;

                if (args.FieldDefinitions?.VariableLookup != null && args.FieldDefinitions.VariableLookup.TryGetValue(fieldName, out nonRecordScopeField))
                {
                    definedTypeName = nonRecordScopeField.Type;
                    definedType = ParseTypeName(definedTypeName, args.FieldDefinitions);

                    return true;
                }

                if (args.Variants?.VariantItems != null && args.Variants.VariantItems.Any(v => v.Name == fieldName))
                {
                    // A variant name always counts as a bool variable.
                    definedTypeName = "bool";
                    definedType = ParseTypeName(definedTypeName, args.FieldDefinitions);

                    return true;
                }
            }

            definedType = null;
            definedTypeName = "<undefined>";

            return false;
        }

        /// <summary>
        /// Resolves a type name in three steps: built-in names first, then "case" in any letter
        /// case, then user-defined types. For example, "Case" is not built in, lowers to "case" and
        /// gives CaseReferenceType.
        /// </summary>
        private static ExpressionType ParseTypeName(string typeName, InfoFieldsDefinition infoFields)
        {
            ExpressionType expectedType;
            if (!IdentifierDeclarations.TryParseBuiltinTypeName(typeName, out expectedType))
            {
                if (typeName.ToLower() == "case")
                    expectedType = TaskManagementReferenceTypes.CaseReferenceType;
                else
                {
                    expectedType = GetUserDefinedExpressionType(typeName, infoFields);
                }
            }

            return expectedType;
        }

        /// <summary>
        /// Checks if a task guide field has been defined as a display field.
        /// </summary>
        public static bool IsDefinedAsDisplayField(string fieldName, CheckArgs args)
        {
            // Display-field membership is checked by name only and carries no type.
            return fieldName != null && args.DisplayFields != null && args.DisplayFields.Contains(fieldName);
        }

        private static bool HasExpectedType(ExpressionType definedType, ExpressionType expectedType)
        {
            // A null expected type accepts any defined type, including null. Otherwise the two
            // types are compared with ==.
            return expectedType == null || definedType == expectedType;
        }

        /// <summary>
        /// Lookups run in a fixed order: field, then display field, then variable. The first kind
        /// that is allowed and matches decides the defined type.
        /// </summary>
        public static void CheckIsFieldWithExpectedType(string fieldName, CheckArgs args, string hereItIs, ExpressionType expectedType, bool allowField = true, bool allowDisplayField = false, bool allowVar = true)
        {
            ExpressionType definedType = null;
            string definedTypeName = null;
            bool found = false;
            if (allowField && IsDefinedAsField(fieldName, args, out definedType, out definedTypeName))
                found = true;
            else if (allowDisplayField && IsDefinedAsDisplayField(fieldName, args))
            {
                found = true;
                // Display fields are always treated as strings.
                definedType = ExpressionType.StringType;
                definedTypeName = definedType.ToString();
            }
            else if (allowVar && IsDefinedAsVar(fieldName, args, out definedType, out definedTypeName))
            {
                found = true;
            }

            if (found)
            {
                if (!HasExpectedType(definedType, expectedType))
                    args.Errors.Add(new CheckError($"Task in process '{args.ProcessTitle}' in guide '{args.GuideKey}' in {hereItIs} refers to field '{fieldName}' which has unexpected type '{definedTypeName}' (expected type is '{expectedType}')."));
            }
            else
            {
                // The error text depends only on allowField and allowDisplayField, not on
                // allowVar. For example, with allowField false, allowDisplayField false and
                // allowVar true, an unknown name gets the "field references are not allowed here"
                // message.
                if (allowField & allowDisplayField)
                    args.Errors.Add(new CheckError($"Task in process '{args.ProcessTitle}' in guide '{args.GuideKey}' in {hereItIs} refers to field '{fieldName}' which is not declared in any *.fields.xml file and not defined as a display field."));
                else if (allowField && !allowDisplayField)
                    args.Errors.Add(new CheckError($"Task in process '{args.ProcessTitle}' in guide '{args.GuideKey}' in {hereItIs} refers to field '{fieldName}' which is not declared in any *.fields.xml file."));
                else if (!allowField & allowDisplayField)
                    args.Errors.Add(new CheckError($"Task in process '{args.ProcessTitle}' in guide '{args.GuideKey}' in {hereItIs} refers to field '{fieldName}' which is not declared as a display field."));
                else
                    args.Errors.Add(new CheckError($"Task in process '{args.ProcessTitle}' in guide '{args.GuideKey}' in {hereItIs} refers to field '{fieldName}' but field references are not allowed here."));
            }
        }
        /// <summary>
        /// A null reference passes silently. Only FieldName is checked against the expected type; a
        /// literal Value is not type-checked. Variables are always allowed here, because allowVar
        /// keeps its default.
        /// </summary>
        public static void Check(FieldRefDefinition fieldRef, CheckArgs args, string hereItIs, ExpressionType expectedType, bool allowField = true, bool allowDisplayField = false)
        {
            if (fieldRef == null)
                return;

            // Having both attributes set is an error, as is having neither. If both are set, the
            // field name is still checked below.
            if ((fieldRef.Value == null) == (fieldRef.FieldName == null))
                args.Errors.Add(new CheckError($"Task in process '{args.ProcessTitle}' in guide '{args.GuideKey}' in {hereItIs} has an element of type fieldRefType. This must have exactly one of the attributes Value or FieldName."));

            if (fieldRef.FieldName != null)
            {
                CheckIsFieldWithExpectedType(fieldRef.FieldName, args, hereItIs, expectedType, allowField, allowDisplayField);
            }
        }

        /// <summary>
        /// Adds at most one FieldReference, classified in this order: a data source record member
        /// maps to the data source's list field; an info field maps to a global data field; a
        /// record variable maps to the list field; a guide or info variable maps to a variable
        /// field. A name that matches nothing adds nothing.
        /// </summary>
        public void GetReferencedFields(ITaskGuideEnvironment env, DataSourceDefinition dataSource, HashSet<FieldReference> fields)
        {
            if (string.IsNullOrWhiteSpace(this.FieldName))
                return;

            // Without a data source the record member and variable sets are empty, so only the
            // global and variable checks can match.
            var recordMembers = dataSource != null ? dataSource.GetRecordMemberNames(env) : new HashSet<string>();

            if (recordMembers.Contains(this.FieldName))
            {
                var dataSourceListName = dataSource?.GetDataSourceListName(env);

                // A member of a data source whose list name is empty adds nothing, and the
                // info-field lookup is not tried either.
                if (!string.IsNullOrEmpty(dataSourceListName))
                {
                    fields.Add(new FieldReference(dataSourceListName, FieldReference.ReferenceType.ListField));
                }
            }
            else if (env.AllInfoFields.FieldLookup.ContainsKey(this.FieldName))
            {
                fields.Add(new FieldReference(this.FieldName, FieldReference.ReferenceType.GlobalDataField));
            }
            else
            {
                var recordVars = dataSource != null ? dataSource.GetRecordVarNames(env) : new HashSet<string>();

                if (recordVars.Contains(this.FieldName))
                {
                    var dataSourceListName = dataSource?.GetDataSourceListName(env);

                    if (!string.IsNullOrEmpty(dataSourceListName))
                    {
                        fields.Add(new FieldReference(dataSourceListName, FieldReference.ReferenceType.ListField));
                    }
                }
                else if (env.Guide.NamedVariables.Any(v => v.Name == this.FieldName) || env.AllInfoFields.VariableLookup.ContainsKey(this.FieldName))
                {
                    fields.Add(new FieldReference(this.FieldName, FieldReference.ReferenceType.VariableField));
                }
            }
        }

        public IEnumerable<Tuple<IEnumerable<RecordTypeDefinition>, string>> GetDisplayVarReferences(GetDisplayVarReferencesArgs args)
        {
            // References that use a literal Value yield no display pair.
            if (!string.IsNullOrEmpty(this.FieldName))
                yield return args.CreateDisplayPair(this.FieldName);
        }
        #endregion methods
    }

}
