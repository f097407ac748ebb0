/*
 * Holds the XML-bound settings of a matter task and checks them against the guide's forms, fields
 * and tasks. The task's data source comes from List, and a null data source means the task has no
 * record scope. GetUsedForms finds the forms the task uses, from CreatedMatter's Document key or
 * else from its Form expression; GetReferencedFields and Check both build on it. Check pushes the
 * record type scope and checks each child definition. It then runs matter-specific rules on
 * content, receivers, form documents and titles, adding each problem to args.Errors instead of
 * throwing, and pops the scope at the end.
 */
using PrivaVia.Cabinet.Server.Server.Dossier;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.Collections;
using PrivaVia.Collections.Dictionary;
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.NgDP;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.Product.F2.Common.TaskManagement.Layout;
using PrivaVia.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public class MatterTaskDefinition : TaskDefinition
    {
        /// <summary>
        /// Read from an XML attribute; when the attribute is absent the deserializer leaves it
        /// false.
        /// </summary>
        [XmlAttribute]
        public bool EnableAssignDossier { get; set; }
        public HideableDualStateButtonDefinition ExecuteButton { get; set; }
        public AssignButtonDefinition AssignButton { get; set; }
        public SingleStateButtonDefinition RemoveAssignedButton { get; set; }
        public ShortTextDefinition AssignedDossiersHeaderText { get; set; }
        public FieldRefDefinition CaseFolder { get; set; }
        public CreatedMatterDefinition CreatedMatter { get; set; }
        public MatterTaskListDefinition List { get; set; }
        
        /// <summary>
        /// Null when List or its DataSource element is missing, which the methods below treat as
        /// having no record scope.
        /// </summary>
        public override DataSourceDefinition DataSource => List?.DataSourceDeserialized;

        /// <summary>
        /// Reports only the key of CreatedMatter.Document; forms named inside the Form expression
        /// are found by GetUsedForms instead.
        /// </summary>
        public override IEnumerable<string> GetReferencedFormKeys()
        {
            if (CreatedMatter?.Document != null)
                yield return CreatedMatter.Document.Key;
        }

        /// <summary>
        /// After the base references and CreatedMatter's, adds every SourceDataField and
        /// TargetDataField named by documents of the used forms that is not a member of the task's
        /// record, marked as a global data field. Example: a document with SourceDataField 'Letter'
        /// adds nothing when the record has a member 'Letter', but with no data source 'Letter' is
        /// added as global.
        /// </summary>
        public override void GetReferencedFields(ITaskGuideEnvironment env, HashSet<FieldReference> fields)
        {
            base.GetReferencedFields(env, fields);
            CreatedMatter?.GetReferencedFields(env, DataSource, fields);
            var forms = GetUsedForms(env.Guide.VarUtil).ToHashSet();
            var formDefinitions = env.Forms.GetForms(forms);
            // Forms without documents add nothing, and OfType<string> drops the nulls of documents
            // that lack a source or target field.
            var dataFieldNames = formDefinitions
                .SelectMany(form => form.Documents?.SelectMany(doc => new[] {doc.SourceDataField, doc.TargetDataField}) ?? Enumerable.Empty<string>())
                .OfType<string>();
            var recordMemberNames = DataSource?.GetRecordMemberNames(env);
            foreach (var dataFieldName in dataFieldNames)
            {
                if (recordMemberNames == null || !recordMemberNames.Any(member => member == dataFieldName))
                    fields.Add(new FieldReference(dataFieldName, FieldReference.ReferenceType.GlobalDataField));
            }
        }

        /// <summary>
        /// The Document key takes precedence, and when it is set the Form expression is ignored.
        /// Otherwise the identifiers in the Form expression are collected and only those with
        /// prefix 'Forms' are returned by name, so Prefix 'Forms' with Name 'Invoice' yields
        /// 'Invoice'. With neither set, the result is empty.
        /// </summary>
        public IEnumerable<string> GetUsedForms(VarUtil varUtil)
        {
            if (CreatedMatter?.Document?.Key is { } key)
            {
                return new[] { key };
            }

            if (CreatedMatter?.Form?.Value is { } formExpr)
            {
                var idSet = new HashSet<IdentifierReference>();
                var bindings = new BinaryStackHashSet<string>();
                varUtil.GetIdentifiersFromExpression(formExpr, idSet, bindings);
                // Lazy query over the filled idSet; GetReferencedFields turns it into a set before
                // using it.
                return idSet.Where(id => id.Prefix == "Forms").Select(x => x.Name);
            }

            return Enumerable.Empty<string>();
        }

        public override IEnumerable<Tuple<IEnumerable<RecordTypeDefinition>, string>> GetDisplayVarReferences(GetDisplayVarReferencesArgs args)
        {
            // Base references come first, followed by CreatedMatter's when it is present.
            var tmp = base.GetDisplayVarReferences(args);
            if (CreatedMatter != null)
                tmp = tmp.Concat(CreatedMatter.GetDisplayVarReferences(args));
            return tmp;
        }

        public override void Check(CheckArgs args)
        {
            // The scope pushed here, possibly with a null record type, is popped at the end of the
            // method, so any new check belongs between the two calls.
            args.PushCheckScope(DataSource?.RecordType);

            base.Check(args);

            FieldRefDefinition.Check(CaseFolder, args, $"CaseFolder in task '{this.Title}'", PrivaVia.F2.UIRules.Utility.Types.ExpressionType.StringType, true, true);
            List?.Check(args, $" in List in task '{Title}'");

            CreatedMatter?.Check(args);

            AssignButton?.Check(args);
            
            RemoveAssignedButton?.Check(args);

            // ExecuteButton's check is handed to args.CheckInGlobalScope instead of being run
            // directly inside the record scope pushed above.
            if (ExecuteButton != null)
                args.CheckInGlobalScope(ExecuteButton.Check);

            args.CheckLocalization(AssignedDossiersHeaderText?.Text, $" in 'AssignedDossiersHeaderText' in task '{Title}'");

            // The matter-specific rules run only when CreatedMatter is set; each one adds to
            // args.Errors and the later checks still run.
            if (CreatedMatter != null)
            {
                // Unknown form names are skipped in CheckFormCompatibility; an undefined Document
                // key is reported separately below.
                GetUsedForms(args.VarUtil).DoForEach(form => CheckFormCompatibility(args, form));
                CheckContent(args.GuideKey, CreatedMatter.Content, args.Errors);
                CheckReceivers(CreatedMatter.Receivers, args);
                if (CreatedMatter.Sender != null)
                    CreatedMatter.Sender.Check(args, $"CreatedMatter.Sender in task '{this.Title}'");
                if (CreatedMatter.Responsible != null) 
                    CreatedMatter.Responsible.Check(args, $"CreatedMatter.Responsible in task '{this.Title}'", false, true);

                if (CreatedMatter.Document != null)
                {
                    // When args.Forms is null, form is null too, and the key is reported as
                    // undefined.
                    var form = args.Forms?.FirstOrDefault(f => f.Key == CreatedMatter.Document.Key);
                    if (form == null)
                        args.Errors.Add(new CheckError("The form key '{0}' in guide XML file: '{1}' is not defined in any forms XML file"
                            , CreatedMatter.Document.Key
                            , args.GuideKey));
                    else
                    {
                        // Reported only when all three hold: no CreatedMatter.Title, form
                        // activation Send, and the AllowDefaultDossierTitleOnSaveAndSend setting
                        // false. Giving a title or enabling the setting clears it.
                        if (CreatedMatter.Title == null && form.Activation == ItemActivationType.Send && !(bool)DossierAppSettings.AllowDefaultDossierTitleOnSaveAndSend)
                            args.Errors.Add(new CheckError("The title for CreatedMatter is not defined. The form.xml is set to Send, and 'Dossier.AllowDefaultTitleOnSaveAndSend' appsetting is set to false. This combination will fail on execute."));

                        if (form.Documents != null)
                        {
                            // Documents are compared by record type name. A document with a
                            // RecordType is flagged when the task has no data source or when the
                            // names differ; documents without a RecordType always pass.
                            var taskDataSource = DataSource?.RecordType?.Name;
                            foreach (var document in form.Documents)
                            {
                                if (document.RecordType != null)
                                {
                                    if (taskDataSource == null)
                                        args.Errors.Add(new CheckError($"The document '{document.Title}' in form with key '{form.Key}' has RecordType='{document.RecordType}' but the form is used in global scope in the Matter task with ItemKey='{ItemKey}'"));
                                    else if (taskDataSource != document.RecordType)
                                        args.Errors.Add(new CheckError($"The document '{document.Title}' in form with key '{form.Key}' has RecordType='{document.RecordType}' but this does not match the data source in the Matter task with ItemKey='{ItemKey}'"));
                                }
                            }
                        }
                    }
                }

                CreatedMatter.ApprovalProcess?.Check(args, "Matter task with title '" + Title + "'");
            }

            args.PopCheckScope();
        }

        /// <summary>
        /// Flags content that has both non-blank inner text and a FileName. Whitespace-only text
        /// counts as absent, so text '  ' together with a FileName passes.
        /// </summary>
        private void CheckContent(string guideKey, TextContentDefinition textContent, List<CheckError> errors)
        {
            if (textContent != null && !String.IsNullOrWhiteSpace(textContent.Text) && textContent.FileName != null)
                errors.Add(new CheckError("Content.FileName and Content (inner) text are both defined for the task '{0}' in guide '{1}'", Title, guideKey));
        }

        /// <summary>
        /// Receivers are an untyped list checked in three passes by receiver type, so errors are
        /// grouped by type rather than following list order. Objects of other types are ignored,
        /// and a null list passes.
        /// </summary>
        private void CheckReceivers(List<object> receivers, CheckArgs args)
        {
            if (receivers != null)
            {
                foreach (var externalCaseMailReceiver in receivers.OfType<MailCaseInfoReceiverDefinition>())
                {
                    // Each of the four attributes is checked as a field expression, and then the
                    // receiver as a whole is checked for required fields.
                    CheckFieldInAttribute(externalCaseMailReceiver.Name, "Name", args);
                    CheckFieldInAttribute(externalCaseMailReceiver.Email, "Email", args);
                    CheckFieldInAttribute(externalCaseMailReceiver.CPR, "CPR", args);
                    CheckFieldInAttribute(externalCaseMailReceiver.CVRP, "CVRP", args);

                    CheckRequiredField(externalCaseMailReceiver, args.Errors);
                }

                foreach (var internalCaseMailReceiver in receivers.OfType<MailCasePartyReceiverDefinition>())
                {
                    // For each party receiver, checking stops at the first failure, in this order:
                    // empty key, ItemKey not found in args.Tasks, then a task that is not a case
                    // party task.
                    if (string.IsNullOrEmpty(internalCaseMailReceiver.CasePartyItemKey))
                    {
                        args.Errors.Add(new CheckError(
                            $"CasePartyReceiver's 'CasePartyItemKey' attribute with value '{internalCaseMailReceiver.CasePartyItemKey}' is empty, in task '{Title}' in guide '{args.GuideKey}'. Must refer to the ItemKey of a CaseParty task."));
                        continue;
                    }

                    var referencedTask = args.Tasks.FirstOrDefault(t => t.ItemKey == internalCaseMailReceiver.CasePartyItemKey);
                    if (referencedTask == null)
                    {
                        args.Errors.Add(new CheckError(
                            $"CasePartyReceiver's 'CasePartyItemKey' attribute with value '{internalCaseMailReceiver.CasePartyItemKey}' refers to an unknown ItemKey, in task '{Title}' in guide '{args.GuideKey}'. Must refer to the ItemKey of a CaseParty task."));
                        continue;
                    }

                    if (referencedTask is not CasePartyTaskDefinition)
                    {
                        args.Errors.Add(new CheckError(
                            $"CasePartyReceiver's 'CasePartyItemKey' attribute with value '{internalCaseMailReceiver.CasePartyItemKey}' refers to a task of the wrong type, in task '{Title}' in guide '{args.GuideKey}'). Must refer to the ItemKey of a CaseParty task."));
                        continue;
                    }

                    // Runs only when the referenced case party has a data source; the matter task
                    // must then have one too, with the same ListType.
                    if (referencedTask is CasePartyTaskDefinition referencedCaseParty && referencedCaseParty.DataSource != null)
                    {
                        if (this.DataSource == null)
                            args.Errors.Add(new CheckError($"Case party task with ItemKey '{referencedCaseParty.ItemKey}' in guide '{args.GuideKey}' must not have a datasource, as it is used by the matter task '{this.Title}'. This is not allowed, because the matter task does not have a datasource defined."));
                        else
                        {
                            if (referencedCaseParty.DataSource.ListType != this.DataSource.ListType)
                                args.Errors.Add(new CheckError($@"Case party task '{Title}' in guide '{args.GuideKey}' must have a case party receiver with a list of type {this.DataSource?.ListType.Name} in task with Itemkey '{internalCaseMailReceiver.CasePartyItemKey}'. Datasource types must be identical for both tasks"));
                        }
                    }
                }

                foreach (var externalRegisterReceiver in receivers.OfType<MailRegisterReceiverDefinition>())
                {
                    externalRegisterReceiver.Check(args, $"RegisterReceiver in task '{Title}'", false, true);
                }
            }
        }

        protected override void CheckExecuteOnAttributes(CheckArgs args)
        {
            // The editable flag passed on is true only when HeaderLayout exists and is editable.
            CheckExecuteOnAttributes(args, $"Matter task with ItemKey '{ItemKey}'", HeaderLayout != null && HeaderLayout.Editable, true);
        }

        /// <summary>
        /// An unknown form name is skipped without an error; each document of a known form is
        /// checked against the task's fields.
        /// </summary>
        protected void CheckFormCompatibility(CheckArgs args, string formName)
        {
            var form = args.Forms.FirstOrDefault(f => f.Key == formName);
            if (form == null)
                return;
            form.Documents?.DoForEach(doc => CheckDocumentCompatibility(args, doc, formName));
        }

        /// <summary>
        /// Builds two lookups: infoFieldsLookup for TargetDataField and resourceFieldsLookup for
        /// SourceDataField. With a record type, the target must be a record member, while the
        /// source may come from the record or from the global field definitions. Without a record
        /// type, both use the global lookup. The null checks below expect the indexers to give null
        /// for an unknown name.
        /// </summary>
        protected void CheckDocumentCompatibility(CheckArgs args, FormDocumentDefinition document, string formName)
        {
            IReadOnlyDictionary<string, InfoFieldDefinition> infoFieldsLookup;
            IReadOnlyDictionary<string, InfoFieldDefinition> resourceFieldsLookup;
            if (this.DataSource?.RecordType?.Members != null)
            {
                var dataSource = new NullableDictionary<string, InfoFieldDefinition>(this.DataSource.RecordType.Members.ToDictionary(m => m.Name, m => (InfoFieldDefinition)m));
                infoFieldsLookup = dataSource;
                resourceFieldsLookup = new BinaryStackDictionary<string, InfoFieldDefinition>(dataSource, args.FieldDefinitions.FieldLookup);
            }
            else
            {
                infoFieldsLookup = args.FieldDefinitions.FieldLookup;
                resourceFieldsLookup = args.FieldDefinitions.FieldLookup;
            }

            if (document.SourceDataField != null)
            {
                var sourceDataField = resourceFieldsLookup[document.SourceDataField];
                if (sourceDataField == null)
                {
                    args.Errors.Add(new CheckError($"Matter task '{Title}': Cannot find DataField '{document.SourceDataField}' for SourceDataField, in Form '{formName}'."));
                }
                else if (sourceDataField.Type.ToLower() != "document")
                {
                    args.Errors.Add(new CheckError($"Matter task '{Title}': Type mismatch for DataField '{document.SourceDataField}' for SourceDataField, in Form '{formName}', Referenced datafield must have type 'document'."));
                }
            }

            if (document.TargetDataField != null)
            {
                var sourceDataField = infoFieldsLookup[document.TargetDataField];
                if (sourceDataField == null)
                {
                    // This second lookup only picks the message. With a record and TargetDataField
                    // 'Reply' defined only globally, the message saying it must be a record field
                    // is added. Without a record both lookups are the same, so the plain message
                    // is used.
                    if (resourceFieldsLookup[document.TargetDataField] != null)
                        args.Errors.Add(new CheckError($"Matter task '{Title}': Cannot find DataField '{document.TargetDataField}' for TargetDataField, in Form '{formName}'. TargetDataField must be a field in the record '{this.DataSource?.RecordType.Name}'."));
                    else
                        args.Errors.Add(new CheckError($"Matter task '{Title}': Cannot find DataField '{document.TargetDataField}' for TargetDataField, in Form '{formName}'."));
                }
                else if (sourceDataField.Type.ToLower() != "document")
                {
                    args.Errors.Add(new CheckError($"Matter task '{Title}': Type mismatch for DataField '{document.TargetDataField}' for TargetDataField, in Form '{formName}', Referenced datafield must have type 'document'."));
                }
            }
        }
    }
    
}
