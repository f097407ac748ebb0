/*
 * Implements the per-kind behaviour of a layout DataField. Each class answers validation, title,
 * type name and referenced-field queries for one kind of source: a display field, a fallback, a
 * fields variable, a global field, a guide variable, an imported record member or a record member.
 * All but the display field hold the owning BaseFieldDefinition and read its FieldInfo, FieldType
 * and DataFieldDefinition settings on each access. Check throws ValidationException for fatal type
 * problems, adds recoverable messages to args.Errors, and passes non-literal bool expressions to
 * args.CheckVar with the current record scopes. The two member kinds report IsRecordMember true
 * and need a record scope, which an enclosing ListField inserts during its own check.
 */
using System;
using System.Collections.Generic;
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common.TaskManagement.Fields.Utility;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Product.F2.Common.TaskManagement.Layout.Fields;
using GuideVarReference = PrivaVia.Product.F2.Common.TaskManagement.Fields.GuideVars.GuideVarReference;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.F2.UIRules.Utility;
using System.Linq;

namespace PrivaVia.Product.F2.Common.TaskManagement.Layout.DataFieldExtensions
{
    using ErrorHandling = PrivaVia.ErrorHandling;
  /// <summary>
  /// Holds only a name and a format, has nothing to check, and reports the string type.
  /// </summary>
  public class DisplayFieldExtension : IDataFieldExtension
  {
    public bool IsRecordMember => false;
    public string Name { get; }
    public string Format { get; }

    public DisplayFieldExtension(
      string name,
      string format)
    {
      Name = name;
      Format = format;
    }

    public void Check(CheckLayoutArgs args)
    {
    }

    public FieldReference GetReferencedFieldName()
    {
      // Unlike the other extensions, passes a format as the third FieldReference argument.
      return new FieldReference(Name, FieldReference.ReferenceType.DisplayField, Format);
    }

    public string GetTitle() => Name;
    /// <summary>
    /// The type comes from ExpressionType.StringType, whatever Name holds.
    /// </summary>
    public string GetTypeName() => ExpressionType.StringType.ToString();
  }

  /// <summary>
  /// Fallback extension: it produces no reference and does no checks, but still gives a title and
  /// type from whatever the parent holds.
  /// </summary>
  public class ErrorDataFieldExtension : IDataFieldExtension
  {
    BaseFieldDefinition Parent { get; }

    public ErrorDataFieldExtension(BaseFieldDefinition parent)
    {
      Parent = parent;
    }

    public bool IsRecordMember => false;

    public void Check(CheckLayoutArgs args)
    {
    }

    /// <summary>
    /// No FieldReference exists for this field, so callers of this method get null here.
    /// </summary>
    public FieldReference GetReferencedFieldName() => null;

    public string GetTitle() => Parent.FieldInfo?.Title ?? "<ERROR: unknown field title>";
    /// <summary>
    /// Falls back from the declared info type to the resolved type's name and then to error text;
    /// for example, a null FieldInfo with a FieldType named 'X' gives 'X'.
    /// </summary>
    public string GetTypeName() => Parent.FieldInfo?.Type ?? Parent.FieldType?.Name ?? "<ERROR: unknown field type>";
  }

  /// <summary>
  /// Extension for a FieldsVariableDefinition: title and type come from the variable, and only the
  /// ReadOnly and auto-completer settings come from the parent.
  /// </summary>
  public class FieldsVariableDataFieldExtension : IDataFieldExtension
  {
    public bool IsRecordMember => false;

    public void Check(CheckLayoutArgs args)
    {
      // Variable.Type, so the parent's field info plays no part in the type check.
      var typeName = GetTypeName();

      // A non-builtin type must resolve through args.InfoFields.TypeLookup, except that the name
      // 'case' in any casing passes without a lookup entry.
      if (!TypeDeclarations.IsBuiltinType(typeName))
      {
        // A null type name is rejected before it is used as a lookup key.
        if (typeName == null)
          throw new ErrorHandling.ValidationException($"The DataField for variable '{Variable.Name}' in layout has type '{typeName}'. The type is not a builtin type and not a type defined in *.fields.xml.");

        var type = args.InfoFields.TypeLookup[typeName];
        if (type == null && typeName.ToLower() != "case")
          throw new ErrorHandling.ValidationException($"The DataField for variable '{Variable.Name}' in layout has type '{typeName}'. The type must be a builtin type, an enumeration type, or a set type.");
      }

      // This test is outside the builtin branch, so a timespan type is refused even when it is
      // builtin.
      if (typeName.ToLower() == "timespan")
        throw new ErrorHandling.ValidationException($"The DataField for variable '{Variable.Name}' with the type '{typeName}' is used in the layout. It is not allowed to use variants of this type in a datafield.");

      // Calculated variables cannot take ReadOnly or auto completion; these go into args.Errors
      // and checking continues, unlike the throws above.
      if (HasReadOnly)
      {
        args.Errors.Add(string.Format($"The DataField for '{Variable.Name}' may not use 'ReadOnly' attribute because it displays a calculated variable (used in {args.ContextDescription})"));
      }

      if (HasDisplayTypeAutoComplete)
      {
        args.Errors.Add(string.Format($"The DataField for '{Variable.Name}' may not use auto completer (specified by 'DisplayField' attribute or 'AutoComplete' element) because it displays a calculated variable (used in {args.ContextDescription})"));
      }
    }

    /// <summary>
    /// The reference uses the variable's own name, not the parent field's name.
    /// </summary>
    public FieldReference GetReferencedFieldName() => new FieldReference(
      Variable.Name,
      FieldReference.ReferenceType.VariableField);

    public string GetTitle() => Variable.Title;
    public string GetTypeName() => Variable.Type;

    // For CheckLayout() and GetActionReferences()
    BaseFieldDefinition Parent { get; set; }
    /// <summary>
    /// Null when the parent is not a DataFieldDefinition, which makes HasReadOnly and
    /// HasDisplayTypeAutoComplete false.
    /// </summary>
    DataFieldDefinition DataFieldParent => Parent as DataFieldDefinition;
    string ReadOnly => DataFieldParent?.ReadOnly;
    bool HasReadOnly => ReadOnly != null;

    FieldsVariableDefinition Variable { get; }

    bool HasDisplayTypeAutoComplete => DataFieldParent?.HasDisplayTypeAutoComplete ?? false;

    public FieldsVariableDataFieldExtension(
      BaseFieldDefinition parent,
      FieldsVariableDefinition variable)
    {
      Parent = parent;
      Variable = variable;
    }
  }

  /// <summary>
  /// Extension for a field declared in the info fields; it checks the field's type and its ReadOnly
  /// and Writable expressions and passes an imported flag into its reference.
  /// </summary>
  public class GlobalDataFieldExtension : IDataFieldExtension
  {
    // For CheckLayout() and GetActionReferences()
    protected bool IsImportedField;
    BaseFieldDefinition Parent { get; set; }
    DataFieldDefinition DataFieldParent => Parent as DataFieldDefinition;
    string ReadOnly => DataFieldParent?.ReadOnly;
    List<string> Writables => DataFieldParent?.Writables;
    string Name => Parent.Name;
    InfoFieldDefinition FieldInfo => Parent.FieldInfo;
    InfoTypeDefinition FieldType => Parent.FieldType;
    AutoCompleteDefinition AutoComplete => DataFieldParent?.AutoComplete;
    DropDownListDefinition DropDownList => DataFieldParent?.DropDownList;

    public GlobalDataFieldExtension(
      BaseFieldDefinition parent,
      bool isImportedField)
    {
      Parent = parent;
      IsImportedField = isImportedField;
    }

    public void Check(CheckLayoutArgs args)
    {
      // FieldInfo is read through the parent, and every later step dereferences it, so a missing
      // one must stop the check here.
      if (FieldInfo == null)
        throw new ErrorHandling.ValidationException($"Found reference to undefined field '{Name}' in layout.");

      // With no resolved FieldType, the declared type must be builtin or appear in
      // args.ReferenceTypes.
      if (FieldType == null && !TypeDeclarations.IsBuiltinType(FieldInfo.Type) && !TypeCheckerUtility.IsReferenceType(FieldInfo.Type,args.ReferenceTypes))
        throw new ErrorHandling.ValidationException($"The field '{Name}' in layout has type '{FieldInfo.Type}'. The type is not a builtin type and not a type defined in *.fields.xml.");

      // A resolved FieldType is accepted only as an enumeration or set type; a list type, for
      // example, throws here.
      if (FieldType != null && !(FieldType is EnumerationTypeDefinition) && !(FieldType is SetTypeDefinition))
        throw new ErrorHandling.ValidationException($"The field '{Name}' in layout has type '{FieldType.Name}'. The type must be a builtin type, an enumeration type, or a set type.");

      if (ReadOnly != null)
      {
        // Literal 'true' and 'false' need no checking; any other value is checked as a bool
        // expression in the current record scopes.
        if (ReadOnly != "true" && ReadOnly != "false")
          args.CheckVar(new CheckVarArgs(
                          ReadOnly,
                          true,
                          "bool",
                          $"DataField '{Name}' ({args.ContextDescription})",
                          args.RecordScopes,
                          args.Errors));

        // Reported in a read-only context even when the value is a literal.
        if (args.IsReadOnlyContext)
          args.Errors.Add(string.Format("The DataField '{0}' may not use 'ReadOnly' attribute in a context that is read only ({1})", Name, args.ContextDescription));
      }

      // The info field's Writable expression is checked the same way as ReadOnly, with literals
      // skipped.
      var fieldInfoWritable = FieldInfo.Writable?.GetExpression();
      if (fieldInfoWritable != null && fieldInfoWritable != "true" && fieldInfoWritable != "false")
      {
        args.CheckVar(new CheckVarArgs(
                        fieldInfoWritable,
                        true,
                        "bool",
                        $"Writable expression in '{Name}' ({args.ContextDescription})",
                        args.RecordScopes,
                        args.Errors));
      }

      AutoComplete?.Check(args, Parent);
      DropDownList?.Check(args, Parent);

      // Both sub-checks have already run, so their own errors come before this conflict error.
      if (AutoComplete != null && DropDownList != null)
        args.Errors.Add($"The DataField for '{FieldInfo.Name}' has both an AutoComplete and DropDownList defined. This is dissallowed.");
    }

    public FieldReference GetReferencedFieldName()
    {
      // IsImportedField goes in as the last argument, which separates imported global fields from
      // local ones of the same reference type.
      return new FieldReference(
        Name,
        FieldReference.ReferenceType.GlobalDataField,
        null,
        AutoComplete,
        IsImportedField);
    }

    public string GetTypeName()
    {
      return FieldInfo.Type;
    }

    public string GetTitle()
    {
      return FieldInfo.Title;
    }

    public bool IsRecordMember => false;
  }

  /// <summary>
  /// Extension for a guide variable: type and title come from the GuideVarReference, while the
  /// reported name is the parent field's Name.
  /// </summary>
  public class GuideVarDataFieldExtension : IDataFieldExtension
  {
    public void Check(CheckLayoutArgs args)
    {
      var typeName = GetTypeName();

      if (!TypeDeclarations.IsBuiltinType(typeName))
      {
        if (typeName == null)
          throw new ErrorHandling.ValidationException($"The variable '{Name}' in layout has type '{typeName ?? ""}'. The type is not a builtin type and not a type defined in *.fields.xml.");

        var type = args.InfoFields.TypeLookup[typeName];
        // Unlike the fields-variable check, an unknown type passes here if it is a builtin
        // reference type, instead of only 'case'.
        if (type == null && !TypeDeclarations.IsBuiltinReferenceType(typeName))
          throw new ErrorHandling.ValidationException($"The variable '{Name}' in layout has type '{typeName}'. The type must be a builtin type, an enumeration type, or a set type.");
      }

      if (typeName.ToLower() == "timespan")
        throw new ErrorHandling.ValidationException($"The variable '{Name}' with the type '{typeName}' is used in the layout. It is not allowed to use variables of this type in a datafield.");

      // Any ReadOnly value, literal or not, is an error, because the variable is calculated.
      if (ReadOnly != null)
      {
        args.Errors.Add(string.Format($"The DataField for '{Name}' may not use 'ReadOnly' attribute because it displays a calculated variable/variant (used in {args.ContextDescription})"));
      }

      if (HasDisplayTypeAutoComplete)
      {
        args.Errors.Add(string.Format($"The DataField for '{Name}' may not use auto completer (specified by 'DisplayField' attribute or 'AutoComplete' element) because it displays a calculated variable/variant (used in {args.ContextDescription})"));
      }
    }

    public FieldReference GetReferencedFieldName()
    {
      // Uses the parent's Name, not a name taken from Variable, with the VariableField reference
      // type.
      return new FieldReference(
        Name,
        FieldReference.ReferenceType.VariableField);
    }

    public string GetTypeName()
    {
      return Variable.Type;
    }

    public string GetTitle()
    {
      return Variable.Title;
    }

    public bool IsRecordMember => false;

    // For CheckLayout() and GetActionReferences()
    BaseFieldDefinition Parent { get; set; }
    DataFieldDefinition DataFieldParent => Parent as DataFieldDefinition;
    string ReadOnly => DataFieldParent?.ReadOnly;
    string Name => Parent.Name;

    bool HasDisplayTypeAutoComplete => DataFieldParent?.HasDisplayTypeAutoComplete ?? false;

    GuideVarReference Variable { get; set; }

    public GuideVarDataFieldExtension(
      BaseFieldDefinition parent,
      GuideVarReference variable)
    {
      Parent = parent;
      Variable = variable;
    }
  }

  /// <summary>
  /// Extension for a member imported from another case; it is valid only inside a list and yields
  /// an imported RelatedGlobalMemberField reference.
  /// </summary>
  public class ImportedMemberDataFieldExtension : IDataFieldExtension
  {
    public void Check(CheckLayoutArgs args)
    {
      // A missing or empty RecordScopes means no enclosing ListField has inserted its record type;
      // the error is recorded and checking goes on.
      if (args.RecordScopes == null || args.RecordScopes.Count == 0)
        args.Errors.Add($"The DataField '{Name}' must be inside a ListField ({args.ContextDescription}).");

      // ReadOnly is reported only when the context itself is read-only.
      if (ReadOnly != null && args.IsReadOnlyContext)
      {
        args.Errors.Add($"The DataField '{Name}' may not use 'ReadOnly' attribute - fields imported from other cases are always ReadOnly.");
      }
    }

    public FieldReference GetReferencedFieldName()
    {
      // No format and no auto completer; the final true marks the reference as imported.
      return new FieldReference(Name, FieldReference.ReferenceType.RelatedGlobalMemberField, null, null, true);
    }

    public string GetTitle() => FieldInfo.Title;

    public string GetTypeName() => FieldInfo.Type;

    public bool IsRecordMember => true;

    // For CheckLayout() and GetActionReferences()
    BaseFieldDefinition Parent { get; set; }
    DataFieldDefinition DataFieldParent => Parent as DataFieldDefinition;
    string ReadOnly => DataFieldParent?.ReadOnly;
    string Name => Parent.Name;
    InfoFieldDefinition FieldInfo => Parent.FieldInfo;

    public ImportedMemberDataFieldExtension(BaseFieldDefinition parent)
    {
      Parent = parent;
    }
  }

  /// <summary>
  /// Extension for a member of the enclosing list's record type; it checks the member type and the
  /// ReadOnly and Writable expressions of the field, the record type and the list.
  /// </summary>
  public class MemberDataFieldExtension : IDataFieldExtension
  {
    public void Check(CheckLayoutArgs args)
    {
      // Without a record scope there is no record to resolve, and RecordTypeName would stay unset
      // for the later lookups, so it returns early.
      if (args.RecordScopes == null || args.RecordScopes.Count == 0)
      {
        args.Errors.Add($"The DataField '{Name}' must be inside a ListField ({args.ContextDescription}).");
        return;
      }

      // Index 0 is the innermost scope, because ListFieldDefinition.Check inserts at the front;
      // the name is reused in messages and in the record-type lookup.
      RecordTypeName = args.RecordScopes[0];

      // MemberTypeName is null when no MemberField was supplied or it has no type; the later
      // checks depend on it, so it returns.
      if (MemberTypeName == null)
      {
        args.Errors.Add($"The DataField '{Name}' cannot be used here. Could not find any enclosing ListField with a member '{Name}' ({args.ContextDescription}).");
        return;
      }

      if (!TypeDeclarations.IsBuiltinType(MemberTypeName))
      {
        if (MemberField == null)
          args.Errors.Add($"The type '{MemberTypeName}' of the DataField '{Name}' not found ({args.ContextDescription}).");
      }

      // Unlike the global-field case, literal 'true' and 'false' ReadOnly values are also passed
      // to args.CheckVar.
      if (ReadOnly != null)
      {
        args.CheckVar(new CheckVarArgs(
                        ReadOnly,
                        true,
                        "bool",
                        $"DataField '{Name}' ({args.ContextDescription})",
                        args.RecordScopes,
                        args.Errors));

        if (args.IsReadOnlyContext)
          args.Errors.Add(string.Format("The DataField '{0}' may not use 'ReadOnly' attribute in a context that is read only ({1})", Name, args.ContextDescription));
      }


      // The field, record and list Writable expressions are all checked with false as the second
      // CheckVarArgs argument, where ReadOnly uses true.
      var fieldInfoWritable = FieldInfo.Writable?.GetExpression();
      if (fieldInfoWritable != null)
      {
        args.CheckVar(new CheckVarArgs(
                        fieldInfoWritable,
                        false,
                        "bool",
                        $"Datafield Writable '{RecordTypeName}' ({args.ContextDescription})",
                        args.RecordScopes,
                        args.Errors));
      }

      // The record type is looked up by the scope name stored above; a null result skips its
      // Writable check.
      var recordInfoType = args.InfoFields.GetRecordTypeFromRecordName(RecordTypeName, true);
      var recordInfoTypeWritable = recordInfoType?.Writable?.GetExpression();
      if (recordInfoTypeWritable != null)
      {
        args.CheckVar(new CheckVarArgs(
                        recordInfoTypeWritable,
                        false,
                        "bool",
                        $"Record Writable '{RecordTypeName}' ({args.ContextDescription})",
                        args.RecordScopes,
                        args.Errors));
      }

      // The list is looked up by the ParentListName given to the constructor, not by the record
      // scope.
      var listInfoType = args.InfoFields.FieldLookup[ParentListName];
      var listInfoTypeWritable = listInfoType?.Writable?.GetExpression();
      if (listInfoTypeWritable != null)
      {
        args.CheckVar(new CheckVarArgs(
                        listInfoTypeWritable,
                        false,
                        "bool",
                        $"List Writable '{RecordTypeName}' ({args.ContextDescription})",
                        null, // List Writable has no record scopes because they are specific to the list itself
                        args.Errors));
      }

      AutoComplete?.Check(args, Parent);
      DropDownList?.Check(args, Parent);

      if (AutoComplete != null && DropDownList != null)
        args.Errors.Add($"The DataField for '{FieldInfo.Name}' has both an AutoComplete and DropDownList defined. This is dissallowed.");
    }

    public FieldReference GetReferencedFieldName()
    {
      // Carries the auto completer but, unlike the global-field reference, no imported flag.
      return new FieldReference(
        Name,
        FieldReference.ReferenceType.MemberField,
        null,
        AutoComplete);
    }

    public string GetTypeName()
    {
      // Comes from the member definition, so it is null when no MemberField was given.
      return MemberTypeName;
    }

    public string GetTitle()
    {
      return FieldInfo.Title;
    }

    public bool IsRecordMember => true;

    // For CheckLayout() and GetActionReferences()
    BaseFieldDefinition Parent { get; set; }
    DataFieldDefinition DataFieldParent => Parent as DataFieldDefinition;
    string ReadOnly => DataFieldParent?.ReadOnly;
    string Name => Parent.Name;
    InfoFieldDefinition FieldInfo => Parent.FieldInfo;
    InfoTypeDefinition FieldType => Parent.FieldType;
    AutoCompleteDefinition AutoComplete => DataFieldParent?.AutoComplete;
    DropDownListDefinition DropDownList => DataFieldParent?.DropDownList;

    MemberFieldDefinition MemberField { get; set; }
    string MemberTypeName => MemberField?.Type;
    string ParentListName { get; set; }
    /// <summary>
    /// Set only inside Check from the innermost record scope; it stays null until a Check reaches
    /// that step.
    /// </summary>
    string RecordTypeName { get; set; }

    public MemberDataFieldExtension(
      BaseFieldDefinition parent,
      MemberFieldDefinition memberField,
      string parentListName)
    {
      Parent = parent;
      MemberField = memberField;
      ParentListName = parentListName;
    }
  }
}
