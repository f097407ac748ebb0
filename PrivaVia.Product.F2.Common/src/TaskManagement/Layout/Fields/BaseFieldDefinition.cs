using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using StringTokenFormatter;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields.GuideVars;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.Product.F2.Common.TaskManagement.Layout.DataFieldExtensions;


namespace PrivaVia.Product.F2.Common.TaskManagement.Layout.Fields
{
	/// <summary>
	/// Base definition of a field displayed in taskguide.
	/// </summary>
	[XmlInclude(typeof(DataFieldDefinition))]
	[XmlInclude(typeof(DisplayFieldDefinition))]
	[XmlInclude(typeof(ListFieldDefinition))]
	public abstract class BaseFieldDefinition : ControlDefinition
	{
		/// <summary>
        /// Gets or sets the name.
        /// </summary>
        [XmlAttribute("Name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the case context. (Case context is only applicable for members and list fields)
        /// </summary>
        [XmlAttribute("Case")]
        public string CaseContext { get; set; }

        /// <summary>
        /// Gets or sets the width.
        /// </summary>
        [XmlAttribute("Width")]
        public int Width { get; set; }

        /// <summary>
        /// Gets or sets the size.
        /// </summary>
        [XmlAttribute("Size")]
        public Size Size { get; set; }

        /// <summary>
        /// Gets or sets the horizontal alignment.
        /// </summary>
        [XmlAttribute("HorizontalAlignment")]
        public TaskguideHorizontalAlignmentType HorizontalAlignment { get; set; }

        /// <summary>
        /// Gets or sets the number of text lines.
        /// </summary>
        [XmlAttribute("TextLines")]
        public int TextLines { get; set; }

        /// <summary>
        /// Gets or sets the text type.
        /// </summary>
        [XmlAttribute("TextType")]
        public TextTypes TextType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to use TextType or not
        /// </summary>
        [XmlIgnore]
        public bool TextTypeSpecified { get; set; }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        [XmlAttribute("Title")]
        public string Title { get; set; }


        /// <summary>
        /// Gets or sets the label position.
        /// </summary>
        [XmlAttribute("LabelPosition")]
        public LabelPositionType LabelPosition { get; set; }

        /// <summary>
        /// Gets or sets the format.
        /// </summary>
        [XmlAttribute("Format")]
        public string Format { get; set; }

        /// <summary>
        /// Gets or sets if the Writable-check for the field should be applied to the LayoutScope.
        /// </summary>
        [XmlAttribute("ExcludeWritable")]
        public bool ExcludeWritable { get; set; }

        /// <summary>
        /// Gets or sets the field info used in the parse-phase.
        /// </summary>
        [XmlIgnore]
        public InfoFieldDefinition FieldInfo { get; set; }

        /// <summary>
        /// Gets or sets the type info used in the parse-phase.
        /// </summary>
        [XmlIgnore]
        public InfoTypeDefinition FieldType { get; set; }

        /// <summary>
        /// Gets or sets the datafield extension.
        /// </summary>
        [XmlIgnore]
        protected IDataFieldExtension Extension { get; set; }

        /// <summary>
        /// Null until ParseLayouts has assigned an extension, so callers before parsing get null
        /// rather than an exception.
        /// </summary>
        public string TypeName => Extension?.GetTypeName();

        /// <summary>
        /// Unlike TypeName this dereferences Extension directly, so it must only be read after
        /// ParseLayouts.
        /// </summary>
        public bool IsMember => Extension.IsRecordMember;

        /// <summary>
        /// Both layout-variable kinds and guide variables count as variables, which makes derived
        /// classes register Name itself as a display reference.
        /// </summary>
        public bool IsVariable => Extension is FieldsVariableDataFieldExtension || Extension is GuideVarDataFieldExtension;

        public bool IsDisplayField => Extension is DisplayFieldExtension;

        /// <summary>
        /// Gets or sets the name of the case field this field is in the context of.
        /// </summary>
        protected FieldReference CaseContextFieldReference { get; set; }

        /// <summary>
        /// Returns the name of the source of the field, for checking purposes.
        /// This should be overridden by any derived classed to return something meaningful.
        /// </summary>
        /// <returns>The name of the source of this field. If none, returns null.</returns>
        protected virtual FieldReference GetReferencedFieldName()
        {
            return Extension.GetReferencedFieldName();
        }

        /// <summary>
        /// Returns the field reference of the case field, if one is specified.
        /// Otherwise returns null.
        /// </summary>
        /// <returns>The field reference.</returns>
        public FieldReference GetReferencedCaseContext() => CaseContextFieldReference;

        /// <summary>
        /// Falls back from the layout title to the info field title and finally to an empty string,
        /// so the result is never null.
        /// </summary>
        public virtual string GetTitle() => Title ?? FieldInfo?.Title ?? "";

        /// <summary>
        /// With Case "Owner" and Name "Phone" this gives "Owner.Phone"; without a case context it
        /// is just the name, and an empty string if both are null.
        /// </summary>
        public string CaseQualifiedName => (CaseContext != null ? CaseContext + "." + Name : Name) ?? "";

        public override IEnumerable<Tuple<IEnumerable<RecordTypeDefinition>, string>>
            GetDisplayVarReferences(GetDisplayVarReferencesArgs args)
        {
            var r = base.GetDisplayVarReferences(args);
            // Literal "true" and "false" are constants and need no evaluation, so only real
            // expressions are reported as display references.
            if (!string.IsNullOrEmpty(Visible) && Visible != "true" && Visible != "false")
                r = r.Append(args.CreateDisplayPair(Visible));
            // Writables is filled during ParseLayouts, so this reports writable expressions only
            // after parsing has run.
            foreach (var w in Writables)
                if (!string.IsNullOrEmpty(w) && w != "true" && w != "false")
                    r = r.Append(args.CreateDisplayPair(w));
            return r;
        }

        /// <summary>
        /// The unset enum value is treated as Left, so the NoSelected exception in the converter is
        /// only reached through overrides that pass the raw value.
        /// </summary>
        public virtual SystemHorizontalAlignment GetHorizontalAlignment() =>
            TaskguideHorizontalAlignmentToSystemHorizontalAlignment(HorizontalAlignment == default(TaskguideHorizontalAlignmentType) ?
                TaskguideHorizontalAlignmentType.Left : this.HorizontalAlignment);

        protected SystemHorizontalAlignment TaskguideHorizontalAlignmentToSystemHorizontalAlignment(TaskguideHorizontalAlignmentType alignment)
        {
            switch(alignment)
            {
                case TaskguideHorizontalAlignmentType.Left:
                    return SystemHorizontalAlignment.Left;
                case TaskguideHorizontalAlignmentType.Center:
                    return SystemHorizontalAlignment.Center;
                case TaskguideHorizontalAlignmentType.Right:
                    return SystemHorizontalAlignment.Right;
                case TaskguideHorizontalAlignmentType.NoSelected:
                    // NoSelected is rejected explicitly so that an unset alignment cannot silently
                    // map to a system alignment.
                    throw new ArgumentException("TaskguideTextAlignmentType cannot be NoSelected");
                default:
                    throw new NotImplementedException();
            }
            
        }
        
        public override void Check(CheckLayoutArgs args)
        {
            base.Check(args);
            // The suffix names the field so localization errors can be traced to the layout
            // element.
            args.CheckLocalization(Title, " in Title in field with Name '" + Name + "'");
        }
        
        /// <summary>
        /// Order matters: the display-prefix check must come before scope resolution, because those
        /// names are not looked up as fields at all.
        /// </summary>
        public override void ParseLayouts(ParseLayoutArgs args)
        {
            base.ParseLayouts(args);

            /// Display fields
            if (Name.StartsWith("Parties.") || Name.StartsWith("Case.") || Name.StartsWith("Guide."))
            {
                // Fields whose names start with Parties., Case. or Guide. bypass lookup and get no
                // FieldInfo, FieldType or writable rules.
                Extension = new DisplayFieldExtension(Name, Format);
                return;
            }

            /// Non-display fields fields

            var (caseField, memberField, type, globalField, variable, guideVar) = GetFromScope(args);

            // Set before the branches so the resolved type is kept even when the field ends in the
            // error branch.
            FieldType = type;

            // A case context that is a member field is excluded here and handled by the
            // imported-member branch below.
            if (globalField != null && !(caseField is MemberFieldDefinition))
            {
                // It's an imported global field without case context, or a regular global field, possibly with case context.
                // If it has case context it's loaded via "member scope" extension with additional references.
                FieldInfo = globalField;
                // Writable rules are only copied when there is no case context, the caller asks
                // for them, and the field has not opted out with ExcludeWritable.
                if (caseField == null && !string.IsNullOrEmpty(globalField.Writable?.GetExpression()) && args.AddWritableToReadOnly && !ExcludeWritable)
                    Writables.Add(globalField.Writable.GetExpression());
                Extension = new GlobalDataFieldExtension(this, caseField != null);
                if (caseField != null)
                {
                    // If we use a Case context, and it hits upon a member field, we will end up in another case entirely.
                    // However if we hit upon a list field, we will be in the list as a member of the first case.
                    // In any case, type security ought to check we actually reach to a case.
                    CaseContextFieldReference = new FieldReference(caseField.Name, FieldReference.ReferenceType.GlobalDataField, null, null, false);
                }
            }
            else if (globalField != null && caseField != null)
            {
                //It's an imported global member field with reference to the case context.
                FieldInfo = globalField;
                Extension = new ImportedMemberDataFieldExtension(this);
                CaseContextFieldReference = new FieldReference(caseField.Name, FieldReference.ReferenceType.MemberField, null, null, false);
            }
            else if (memberField != null)
            {
                // It's a member field in a list
                FieldInfo = memberField;
                // The list scope used is the one whose record type holds the member found by
                // GetFromScope, which may be an outer list.
                var memberListScope = GetListScopeOfMember(args, memberField);
                Extension = new MemberDataFieldExtension(this, memberField, memberListScope.Type);
                if (args.AddWritableToReadOnly && !ExcludeWritable)
                {
                    if (!string.IsNullOrEmpty(memberField.Writable?.GetExpression()))
                        Writables.Add(memberField.Writable.GetExpression());
                    var lswex = memberListScope.Writable?.GetExpression();
                    // The list's own writable rule is skipped when a parent element has excluded
                    // writable checks, while the member and record-type rules still apply.
                    if (!string.IsNullOrEmpty(lswex) && !args.ParentHasExcludeWritable)
                        Writables.Add(lswex);
                    // The second argument true is passed to the record-type lookup here, unlike
                    // the false used in GetFromScope.
                    var rtwex = args.InfoFields.GetRecordTypeFromListTypeName(memberListScope.Type, true).Writable?.GetExpression();
                    if (!string.IsNullOrEmpty(rtwex))
                        Writables.Add(rtwex);
                }
            }
            else if (variable != null)
            {
                // It's a variable field
                Extension = new FieldsVariableDataFieldExtension(this, variable);
            }
            else if (guideVar != null)
            {
                // It's a variable field
                Extension = new GuideVarDataFieldExtension(this, guideVar);
            }
            else
            {
                // Parsing continues after this error so that all unknown fields in a layout are
                // reported in one pass.
                args.Errors.Add("The DataField '" + Name + "' refers to an unknown field.");
                // Fallback extension is used to avoid NPE, which only happens because the exception was handled.
                FieldInfo = globalField;
                // FieldInfo is null here because globalField was null to reach this branch.
                Extension = new ErrorDataFieldExtension(this);
            }
        }

        /// <summary>
        /// Finds the info field, type, or variable that is referenced by this field definition.
        /// The specificity of the referenced value depends on the parse stage.
        /// During the first parse stage, only Member fields in lists can be resolved.
        /// During the second and third parse stages, other fields types including globals and variables can be resolved.
        /// </summary>
        /// <param name="args">Object holding layout scope information.</param>
        /// <returns>The referenced types/fields as a tuple, which may include nulls for types that are not applicable at the parse stage.</returns>
        private (InfoFieldDefinition caseField, MemberFieldDefinition memberField, InfoTypeDefinition type, InfoFieldDefinition globalField, FieldsVariableDefinition variable, GuideVarReference guideVar) GetFromScope(ParseLayoutArgs args)
        {
            // We use these fields to store the contents of the tuple which is returned at the end of the method.
            InfoFieldDefinition caseField = null;
            MemberFieldDefinition memberField = null;
            FieldsVariableDefinition variable = null;
            GuideVarReference guideVar = null;

            // ListScopes is enumerated from the current scope outwards, and the first member or
            // variable match wins.
            foreach (InfoFieldDefinition fieldDef in args.ListScopes) //Being in this loop means this is a list field
            {
                ListTypeDefinition listType = args.InfoFields.GetListType(fieldDef.Type);
                if (listType == null || listType == null)
                {
                    args.Errors.Add($"Could not find type '{fieldDef.Type}' of ListField '{fieldDef.Name}' ({args.ContextDescription}).");
                    continue;
                }
                RecordTypeDefinition recordType = args.InfoFields.GetRecordTypeFromListType(listType, false);
                if (recordType == null)
                {
                    args.Errors.Add($"Could not find record type '{listType.RecordType}' of ListField '{fieldDef.Name}' ({args.ContextDescription}).");
                    continue;
                }

                // If there isn't a Case context, we try to find a matching member or variable.
                // If one is found, we don't look for a case context.
                if (CaseContext == null && memberField == null && variable == null)
                {
                    memberField = recordType.Members.FirstOrDefault(m => m.Name == Name);
                    if (memberField == null)
                    {
                        variable = recordType.Variables.FirstOrDefault(m => m.Name == Name);
                        if (variable == null)
                        {
                            // This enables GuideVar lookup scopes
                            if (args.GuideVars?.Scopes != null 
                                && args.GuideVars.Scopes.TryGetValue(listType.RecordType, out var scope)
                                && scope?.GuideVars?.TryGetValue(Name, out guideVar) == true
                                && guideVar != null)
                                return (null, null, null, null, null, guideVar);
                        }
                    }
                    string typeId = memberField?.Type ?? variable?.Type;
                    if (typeId != null)
                    {
                        // The above 2 variables should be resolved in the same iteration,
                        // so we return the full tuple at once to avoid complexity.
                        var type = args.InfoFields.TypeLookup[typeId];
                        return (null, memberField, type, null, variable, null);
                    }
                }
                // If there is a Case context, we simply check that the field exists in the context of a list.
                if (CaseContext != null && caseField == null)
                {
                    // Only the first list scope containing the case context member is used; later
                    // scopes are not searched.
                    caseField = recordType.Members.FirstOrDefault(m => m.Name == CaseContext);
                }
            }

            // If the Case context wasn't found in a list, we try to find a global field
            if (caseField == null && CaseContext != null)
                caseField = args.InfoFields.Fields.FirstOrDefault(f => f.Name == CaseContext);

            if (caseField == null && CaseContext != null)
            {
                args.Errors.Add($"Error in DataField '{Name}': Case context field '{CaseContext}' is not known.");
            }
            else if (caseField != null && caseField.Type.ToLower() != "case")
            {
                args.Errors.Add($"Error in DataField '{Name}': Case context field '{CaseContext}' is not of type 'case' - was '{caseField.Type}'.");
            }

            // Find global info field
            var globalField = args.InfoFields.FieldLookup[Name];
            if (globalField?.Type != null)
            {
                var type = args.InfoFields.TypeLookup[globalField.Type];
                return (caseField, null, type , globalField, null, null);
            }

            // Find global variable field
            var variable2 = args.InfoFields.VariableLookup[Name];
            if (variable2?.Type != null)
            {
                var type = args.InfoFields.TypeLookup[variable2.Type];
                return (caseField, null, type, null, variable2, null);
            }
            else
            {
                // Guide variables outside any list live in the scope keyed by the empty string;
                // guideVar stays null if none matches.
                var scope = args.GuideVars?.Scopes != null && args.GuideVars.Scopes.TryGetValue("", out var emptyScope) ? emptyScope : null;
                scope?.GuideVars?.TryGetValue(Name, out guideVar);
                return (caseField, null, null, null, null, guideVar);
            }
        }

        private InfoFieldDefinition GetListScopeOfMember(ParseLayoutArgs args, MemberFieldDefinition memberField)
        {
            foreach (InfoFieldDefinition fieldDef in args.ListScopes)
            {
                var listType = args.InfoFields.GetListType(fieldDef.Type);
                if (listType == null) continue;
                var recordType = args.InfoFields.GetRecordTypeFromListType(listType, false);
                if (recordType != null && recordType.Members.Contains(memberField))
                    return fieldDef;
            }
            return args.ListScopes.Peek();
        }

        /// <summary>
        /// Adds the reference of this field and the reference of its case context, if any, to the set.
        /// </summary>
        /// <param name="fields">The set of referenced fields.</param>
        public override void GetReferencedFields(HashSet<FieldReference> fields)
        {
            // Null references from either source are skipped, so the set holds only resolved
            // references.
            var n = GetReferencedFieldName();
            if (n != null) fields.Add(n);

            var c = GetReferencedCaseContext();
            if (c != null) fields.Add(c);
        }

		/// <summary>
		/// Filled during ParseLayouts and never cleared there, so parsing the same instance twice
		/// would add the rules again.
		/// </summary>
		[XmlIgnore]
		public List<string> Writables { get; } = new List<string>();

        protected BaseFieldDefinition() { }
    }
}
