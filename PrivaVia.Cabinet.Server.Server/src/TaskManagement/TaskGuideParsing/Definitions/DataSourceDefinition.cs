/*
 * Holds a data source read from task guide XML: trimmed element text that names a field, variable
 * or expression, plus an optional Type attribute. Check or CheckAsField verifies that the source
 * resolves to a list type and stores the resolved ListType and RecordType. GetRecordMemberNames
 * and GetRecordVarNames prefer the environment's info fields and fall back to those stored types,
 * so they return an empty set unless one of these has been populated. The remaining methods expose
 * the value as a list name, an identifier reference or a display-var pair.
 */
namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions;

using System.Xml.Serialization;
using static TaskGuideEnvironment;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using TaskGuideValidating;

public class DataSourceDefinition
{
    private string? _value;

    [XmlText]
    public string? Value
    {
        get => this._value;
        // Trimming here lets text such as "  Orders\n" match "Orders" in the name lookups below.
        set => this._value = value?.Trim();
    }

    [XmlAttribute("Type")]
    public string? Type { get; set; }

    /// <summary>
    /// Not serialized; assigned only by Check or CheckAsField. It may hold null despite its
    /// non-nullable declaration.
    /// </summary>
    [XmlIgnore]
    public ListTypeDefinition ListType { get; set; }

    [XmlIgnore]
    public RecordTypeDefinition RecordType { get; set; }

    public void Check(CheckArgs args)
    {
        var value  = this.Value;
        var dsType = this.Type;

        if (string.IsNullOrWhiteSpace(value))
        {
            args.Errors.Add(new CheckError("Empty DataSource"));
            return;
        }

        // Without a Type attribute, the type is inferred from the field definitions first and then
        // from the named variables, so a name present in both takes the field's type.
        if (string.IsNullOrWhiteSpace(this.Type))
        {
            if (args.FieldDefinitions.FieldLookup.ContainsKey(value))
            {
                dsType = args.FieldDefinitions.FieldLookup[value].Type;
            }
            else if (args.DistinctNamedVars.ContainsKey(value))
            {
                dsType = args.DistinctNamedVars[value].GetVarType();
            }
            else
            {
                args.Errors.Add(new CheckError($"DataSource value '{value}' is not the name of a known field or known variable so Type must be specified."));
                return;
            }
        }

        // A null result ends the check before ListType or RecordType are assigned, leaving any
        // earlier values in place.
        var listType = args.FieldDefinitions.GetListType(dsType);
        if (listType == null)
        {
            args.Errors.Add(new CheckError($"Type '{dsType}' of DataSource value '{value}' is not a list type."));
            return;
        }

        // Because throwOnMissingType is false, a missing record type is stored as null instead of
        // raising an exception.
        var recordType = args.FieldDefinitions.GetRecordTypeFromListType(listType, throwOnMissingType: false);
        
        this.ListType   = listType;
        this.RecordType = recordType!;

        // Filled by the display-var check and then passed with args.Errors to
        // CheckError.AddErrors.
        var varPlaceholders = new List<string>();

        args.VarUtil.CheckTaskManagementDisplayVar(value,
                                                   CheckVarArgs.StandardVarNamer, false, true,
                                                   dsType, "DataSource",
                                                   args.DistinctNamedVars, args.RecordTypes, args.Variables, args.Variants?.DynamicIdentifiers, args.GuideKey, args.FieldDefinitions,
                                                   new List<string>(), varPlaceholders);

        CheckError.AddErrors(args.Errors, varPlaceholders);
    }

    /// <summary>
    /// Stricter than Check: the value must name a field, and the Type attribute is ignored. A
    /// non-list field is reported but still assigns null to both ListType and RecordType.
    /// </summary>
    public void CheckAsField(CheckArgs args)
    {
        var value = this.Value;

        if (string.IsNullOrWhiteSpace(value))
        {
            args.Errors.Add(new CheckError("Empty DataSource"));
            return;
        }

        if (!args.FieldDefinitions.FieldLookup.ContainsKey(value))
        {
            args.Errors.Add(new CheckError($"DataSource value '{value}' does not refer to a known field."));
            return;
        }

        var field    = args.FieldDefinitions.FieldLookup[value];
        var listType = args.FieldDefinitions.GetListTypeFromListFieldName(value, throwOnMissingType: false);

        if (listType == null)
            args.Errors.Add(new CheckError($"DataSource value '{this.Value}' with type '{field.Type}' is not a list field."));

        var recordType = listType != null ? args.FieldDefinitions.GetRecordTypeFromListType(listType, throwOnMissingType: false) : null;

        this.ListType   = listType!;
        this.RecordType = recordType!;
    }

    public HashSet<string> GetRecordMemberNames(ITaskGuideEnvironment env)
    {
        // A value found among the environment's info fields takes priority. If that field has no
        // list or record type, the result is an empty set rather than the stored RecordType.
        if (this.Value      != null
         && env.AllInfoFields?.FieldLookup?.ContainsKey(this.Value) == true)
        {
            var listType = env.AllInfoFields.GetListTypeFromListFieldName(this.Value, throwOnMissingType: false);

            if (listType != null)
            {
                var recordType = listType != null ? env.AllInfoFields.GetRecordTypeFromListType(listType, throwOnMissingType: false) : null;

                if (recordType != null)
                    return recordType.Members.Select(m => m.Name).ToHashSet();
            }
        }
        else if (this.RecordType != null)
        {
            return this.RecordType.Members.Select(m => m.Name).ToHashSet();
        }

        return new HashSet<string>();
    }

    public HashSet<string> GetRecordVarNames(ITaskGuideEnvironment env)
    {
        // Follows the same resolution order as GetRecordMemberNames but returns record variable
        // names instead of member names.
        if (this.Value      != null
         && env.AllInfoFields?.FieldLookup?.ContainsKey(this.Value) == true)
        {
            var listType = env.AllInfoFields.GetListTypeFromListFieldName(this.Value, throwOnMissingType: false);

            if (listType != null)
            {
                var recordType = listType != null ? env.AllInfoFields.GetRecordTypeFromListType(listType, throwOnMissingType: false) : null;

                if (recordType != null)
                    return recordType.Variables.Select(v => v.Name).ToHashSet();
            }
        }
        else if (this.RecordType != null)
        {
            return this.RecordType.Variables.Select(m => m.Name).ToHashSet();

        }

        return new HashSet<string>();
    }

    public string? GetDataSourceListName(ITaskGuideEnvironment env)
    {
        // Only a value that names an info field counts as a list name, so variable-based or typed
        // sources yield null.
        if (env.AllInfoFields?.FieldLookup?.ContainsKey(this.Value) == true)
            return this.Value;

        return null;
    }

    public void GetReferencedIdentifiers(HashSet<IdentifierReference> fields,
                                         ITaskGuideEnvironment env)
    {
        // Sources that are not field names contribute no reference.
        var dataSource = GetDataSourceListName(env);

        if (dataSource != null)
            fields.Add(new IdentifierReference(dataSource));
    }

    public virtual IEnumerable<Tuple<IEnumerable<RecordTypeDefinition>, string>> GetDisplayVarReferences(GetDisplayVarReferencesArgs args)
    {
        // A null or empty value yields no pairs; otherwise the result is the single pair built
        // from the value.
        return string.IsNullOrEmpty(this.Value) ? Enumerable.Empty<Tuple<IEnumerable<RecordTypeDefinition>,string>>()
                                                : [args.CreateDisplayPair(this.Value)];
    }
}
