/*
 * Defines a layout list field. It resolves its info field and list type, can add writable
 * expressions to its add and delete buttons, and parses and checks its child layout and table
 * inside a list or record scope. ParseLayouts pushes FieldInfo on args.ListScopes and sets
 * args.ParentHasExcludeWritable around child parsing, then undoes both. Check inserts the record
 * type at index 0 of args.RecordScopes and replaces args.ContextDescription, restoring both at its
 * end. Check throws when the FieldInfo and FieldType that ParseLayouts stores were not resolved,
 * and the query methods merge base results with those from the layout, table and actions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using Tuple = System.Tuple;
using PrivaVia.Utility;

using PrivaVia.Product.F2.Common.TaskManagement.Layout.DataFieldExtensions;

namespace PrivaVia.Product.F2.Common.TaskManagement.Layout.Fields
{
    using ErrorHandling = PrivaVia.ErrorHandling;

  public class ListFieldDefinition : BaseFieldDefinition
  {
    /// <summary>
    /// Localizer shorthand used for default texts such as the add button label.
    /// </summary>
    private static LocalizeFormatDelegate @_ = FileLocalizer.Default.Localize;

    public ButtonDefinition AddButton { get; set; }

    public ButtonDefinition DeleteButton { get; set; }

    [XmlElement("Layout")]
    public  LayoutDefinition Layout { get; set; }

    [XmlElement("Table")]
    public TableDefinition Table { get; set; }

    [XmlArrayItem("Action", Type = typeof(ActionReferenceDefinition))]
    [XmlArray("Actions")]
    public List<ActionReferenceDefinition> ActionReferences { get; set; }

    [XmlAttribute("RecordTitle")]
    public string RecordTitle { get; set; }

    [XmlAttribute("SkipRecordContainer")]
    public bool SkipRecordContainer { get; set; }

    [XmlAttribute("RecordVisible")]
    public string RecordVisible { get; set; }

    [XmlAttribute("MaxHeight")]
    public int MaxHeight { get; set; }

    public string GetRecordTitle()
    {
      // The literal '$Counter$' is the title whenever RecordTitle is absent.
      var defaultText = @"$Counter$";
      return RecordTitle ?? defaultText;
    }

    public string GetAddButtonText()
    {
      var defaultText = @_("Add");
      return AddButton?.Text ?? defaultText;
    }

    protected override FieldReference GetReferencedFieldName()
    {
      return new FieldReference(Name, FieldReference.ReferenceType.ListField);
    }


    public override void ParseLayouts(ParseLayoutArgs args)
    {
      // save away FieldInfo for later use
      FieldInfo = args.InfoFields.FieldLookup[Name];

      // save away FieldType for later use
      if (FieldInfo != null)
        FieldType = args.InfoFields.TypeLookup[FieldInfo.Type];

      // parse child layout
      base.ParseLayouts(args);

      // Children are parsed only when the field resolves; otherwise an error is collected and the
      // layout and table are skipped.
      if (FieldInfo != null)
      {
        // Get type for the record members
        var listInfoType = args.InfoFields.GetRecordTypeFromListTypeName(FieldInfo.Type, true);

        // Writable expressions are added only when args asks for them, outside read-only contexts,
        // and when this list is not excluded; missing buttons are created to receive them.
        if (args.AddWritableToReadOnly && !args.IsReadOnlyContext && !ExcludeWritable)
        {
          if (AddButton == null)
            AddButton = new ButtonDefinition();

          if (DeleteButton == null)
            DeleteButton = new ButtonDefinition();

          // The field's Writable goes to both buttons, while add and delete record access go only
          // to their own button; empty expressions are skipped.
          if (!string.IsNullOrEmpty(FieldInfo.Writable?.GetExpression()))
          {
            AddButton.Writables.Add(FieldInfo.Writable.GetExpression());
            DeleteButton.Writables.Add(FieldInfo.Writable.GetExpression());
          }

          if (!string.IsNullOrEmpty(listInfoType.AddRecordAccess?.GetExpression()))
            AddButton.Writables.Add(listInfoType.AddRecordAccess.GetExpression());

          if (!string.IsNullOrEmpty(listInfoType.DeleteRecordAccess?.GetExpression()))
            DeleteButton.Writables.Add(listInfoType.DeleteRecordAccess.GetExpression());
        }

        // Created on first use and shared by nested parsing through args.
        if (args.ListScopes == null)
          args.ListScopes = new Stack<InfoFieldDefinition>();

        args.ListScopes.Push(FieldInfo);

        // Reset to false after the children rather than to its earlier value.
        args.ParentHasExcludeWritable = ExcludeWritable;

        Layout?.ParseLayouts(args);
        Table?.ParseLayouts(args);

        // Matches the Push above, so siblings parsed later do not see this list as a scope.
        args.ListScopes.Pop();
        args.ParentHasExcludeWritable = false;
      }
      else
      {
        args.Errors.Add($"Could not find ListField '{Name}' ({args.ContextDescription}).");
      }
    }

    public override void Check(CheckLayoutArgs args)
    {
      base.Check(args);

      // Saved so that messages from children name this ListField and the outer description can be
      // restored at the end.
      var savedContextDescription = args.ContextDescription;
      args.ContextDescription = $"ListField '{Name}' in {args.ContextDescription}";

      if (args.RecordScopes == null)
        args.RecordScopes = new List<string>();

      // Any existing record scope means this list sits inside another list, which is refused.
      if (args.RecordScopes.Any())
        throw new ErrorHandling.ValidationException($"Nested ListField is not supported. Outer RecordType: '{args.RecordScopes.First()}', inner ListField: '{Name}'.");

      if (FieldInfo == null)
        throw new ErrorHandling.ValidationException($"Found reference to undefined field '{Name}' in layout.");

      if (FieldType == null)
        throw new ErrorHandling.ValidationException($"The field '{Name}' in layout has type '{FieldInfo.Type}'. The type is not defined as a list type in *.fields.xml.");

      if (!(FieldType is ListTypeDefinition))
        throw new ErrorHandling.ValidationException($"The field '{Name}' in layout has type '{FieldType.Name}'. The type must be a list type.");

      if (args.IsReadOnlyContext && AddButton != null)
        args.Errors.Add($"The ListField '{Name}' may not have 'AddButton' element in a context that is read only ({savedContextDescription})");

      if (args.IsReadOnlyContext && DeleteButton != null)
        args.Errors.Add($"The ListField '{Name}' may not have 'DeleteButton' element in a context that is read only ({savedContextDescription})");

      CheckVar(AddButton?.Disabled, args, "Disabled");

      args.CheckLocalization(AddButton?.Text, $" in AddButton Text in ListField '{Name}'");
      args.CheckLocalization(AddButton?.HelpText, $" in AddButton HelpText in ListField '{Name}'");
      args.CheckLocalization(DeleteButton?.Text, $" in DeleteButton Text in ListField '{Name}'");
      args.CheckLocalization(DeleteButton?.HelpText, $" in DeleteButton HelpText in ListField '{Name}'");
      args.CheckLocalization(RecordTitle, $" in RecordTitle in ListField '{Name}'");

      var listInfoType = args.InfoFields.GetRecordTypeFromListTypeName(FieldInfo.Type, true);
      // The cast holds because the type test above has already thrown for non-list types.
      var recordTypeName = ((ListTypeDefinition) FieldType).RecordType;

      CheckVar(FieldInfo.Writable?.GetExpression(), args, "ListField writable");
      CheckVar(listInfoType.AddRecordAccess?.GetExpression(), args, "Add record access");

      // From here the record type is the innermost scope, so delete access, DeleteButton Disabled,
      // RecordVisible and the children are checked with record members available, while the list
      // Writable, AddRecordAccess and AddButton Disabled above are not.
      args.RecordScopes.Insert(0, recordTypeName);

      CheckVar(listInfoType.DeleteRecordAccess?.GetExpression(), args, "Delete record access");
      CheckVar(DeleteButton?.Disabled, args, "Disabled");
      CheckVar(RecordVisible, args, "RecordVisible");

      Layout?.Check(args);
      Table?.Check(args);

      // A name seen again goes into duplicateActionNames, so repeats are reported once per name;
      // for example, A, B, A, A gives a single error for A.
      var uniqueActionNames = new HashSet<string>();
      var duplicateActionNames = new HashSet<string>();
      // An absent Actions element leaves ActionReferences null and is treated as no actions.
      foreach (var ar in ActionReferences ?? new List<ActionReferenceDefinition>())
      {
        if (uniqueActionNames.Contains(ar.Name))
          duplicateActionNames.Add(ar.Name);
        else
          uniqueActionNames.Add(ar.Name);
      }

      duplicateActionNames.DoForEach(n => args.Errors.Add($"Name '{n}' is used on more Actions in {args.ContextDescription}"));
      ActionReferences?.DoForEach(ar => ar.Check(args));

      // Matches the Insert above, so the scope list is left as it was found.
      args.RecordScopes.RemoveAt(0);
      args.ContextDescription = savedContextDescription;
    }


    /// <summary>
    /// Null and the literals 'true' and 'false' are skipped; other strings are checked as bool
    /// expressions under args.RecordScopes, so the result depends on whether it runs before or
    /// after the scope insert.
    /// </summary>
    void CheckVar(string varString, CheckLayoutArgs args, string attributeName)
    {
      if (varString != null)
      {
        if (varString != "true" && varString != "false")
        {
          args.CheckVar(new CheckVarArgs(
                          varString,
                          true,
                          "bool",
                          $"{attributeName} in {args.ContextDescription}",
                          args.RecordScopes,
                          args.Errors));
        }
      }
    }


    public override IEnumerable<Tuple<IEnumerable<RecordTypeDefinition>, string>> GetDisplayVarReferences(GetDisplayVarReferencesArgs args)
    {
      // Button Disabled expressions use the outer args, while RecordVisible, the children and the
      // actions use childArgs, which is built with this list's name.
      GetDisplayVarReferencesArgs childArgs = args.PushList(Name);

      IEnumerable<Tuple<IEnumerable<RecordTypeDefinition>, string>> displayExpressions = base.GetDisplayVarReferences(args);

      if (AddButton != null && AddButton.Disabled != null)
        displayExpressions = displayExpressions.Append(args.CreateDisplayPair(AddButton.Disabled));

      if (DeleteButton != null && DeleteButton.Disabled != null)
        displayExpressions = displayExpressions.Append(args.CreateDisplayPair(DeleteButton.Disabled));

      if (RecordVisible != null)
        displayExpressions = displayExpressions.Append(childArgs.CreateDisplayPair(RecordVisible));

      if (Layout != null)
        displayExpressions = displayExpressions.Concat(Layout.GetDisplayVarReferences(childArgs));

      if (Table != null)
        displayExpressions = displayExpressions.Concat(Table.GetDisplayVarReferences(childArgs));

      if (ActionReferences != null)
      {
        foreach (var actionRef in ActionReferences)
          displayExpressions = displayExpressions.Concat(actionRef.GetDisplayVarReferences(childArgs));
      }

      return displayExpressions;
    }


    public override IEnumerable<ActionReference> GetActionReferences(InfoFieldsDefinition infoFields)
    {
      // With no list type found, RecordType is null on every action reference built below.
      string recordTypeName = infoFields.GetListTypeFromListFieldName(Name, false)?.RecordType;

      // Each action declared on the list becomes an ActionReference with the list's Name as
      // DataSource.
      return base.GetActionReferences(infoFields)
        .ConcatDefaultEmpty(Layout?.GetActionReferences(infoFields))
        .ConcatDefaultEmpty(
          ActionReferences?.Select(ar => new ActionReference()
                                         {
                                           ActionName = ar.Name,
                                           RecordType = recordTypeName,
                                           DataSource = Name
                                         })
        );
    }



    public override void GetReferencedFields(HashSet<FieldReference> fields)
    {
      base.GetReferencedFields(fields);
      // Layout content and table data fields add to the same set; declared actions add nothing
      // here.
      Layout?.Content?.GetReferencedFields(fields);
      Table?.DataFields.DefaultEmpty().DoForEach<ColumnFieldDefinition>(cf => cf.GetReferencedFields(fields));
    }


    #region Xml element and attribute annotations

    public override string ElementName => @"ListField";

    #endregion Xml element and attribute annotations

  }
}
