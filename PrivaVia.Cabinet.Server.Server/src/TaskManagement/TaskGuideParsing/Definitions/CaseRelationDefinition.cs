/*
 * Holds task guide definitions that XmlSerializer fills from the attributes and elements named on
 * each property, covering case relations, field values for created cases, CaseInfo and CaseParty
 * tasks, copying case parties and created matters. Most classes have a Check method that adds
 * CheckError entries to the shared args.Errors and keeps going rather than stopping at the first
 * problem. GetReferencedFields methods add to a set the caller passes in, and
 * GetDisplayVarReferences methods return their own references joined with those of their children.
 * CasePartiesActionDefinition also acts at runtime: Execute loads the parties of a case node,
 * keeps those whose party type is listed, and stores them on a dossier or case environment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideDBValidator;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Helpers;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.Castle;
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.Product.F2.Common.TaskManagement.Layout;
using PrivaVia.Product.F2.Common.TaskManagement.Utility;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    /// <summary>
    /// Carries the case relation type read from the Value attribute; it has no checking of its own.
    /// </summary>
    public class CaseRelationDefinition
    {
        [XmlAttribute("Value")]
        public CaseRelationTypeEnum CaseRelation { get; set; }
    }
    /// <summary>
    /// Both values are raw attribute strings, and this class does not check them.
    /// </summary>
    public class CreatedCaseTaskGuideDefinition
    {
        [XmlAttribute("Value")]
        public string Value { get; set; }

        [XmlAttribute("ExecuteScript")]
        public string ExecuteScript { get; set; }
    }
    /// <summary>
    /// Links a field on the current case to a field on the created case; one of the two may be left
    /// out, but not both.
    /// </summary>
    public class CreatedCaseConnectionDefinition
    {
        [XmlAttribute("CaseField")]
        public string CaseField { get; set; }

        [XmlAttribute("CreatedCaseField")]
        public string CreatedCaseField { get; set; }

        public void Check(CheckArgs args, string taskTitle, string hereItIs)
        {
            // Only the case where both are missing is an error, and Check goes on afterwards so
            // the CaseField check below can still run.
            if (CaseField == null && CreatedCaseField == null)
                args.Errors.Add(new CheckError($"Task '{taskTitle}' in guide '{args.GuideKey}' should have CaseField and/or CreatedCaseField in {hereItIs}"));
             
            //We check that CaseField is a Case type field
            if (CaseField != null)
                FieldRefDefinition.CheckIsFieldWithExpectedType(CaseField, args, "CaseField in " + hereItIs, TaskManagementReferenceTypes.CaseReferenceType, true, false, true);
        }
    }

    public class StringValueDefinition
    {
        [XmlAttribute("Value")]
        public string Value { get; set; }
    }
    /// <summary>
    /// Describes one assignment into a created case field named by Name; the value comes from
    /// Value, SourceFieldName or Expr.
    /// </summary>
    public class FieldValueDefinition : FieldRefDefinition
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }

        /// <summary>
        /// SourceFieldName reads and writes the inherited FieldName, so the base class field checks
        /// see the value given in this attribute.
        /// </summary>
        [XmlAttribute("SourceFieldName")]
        public string SourceFieldName
        {
            get { return FieldName; }
            set { FieldName = value; }
        }

        /// <summary>
        /// Expr = Var:{Name}. The value of this expression is assigned into the field {Name}
        /// </summary>
        [XmlAttribute("Expr")]
        public string Expr { get; set; }

        /// <summary>
        /// Joins name and value with a colon; Compress("Title", "A:B") gives "Title:A:B".
        /// </summary>
        public static string Compress(string name, string s)
        {
            return $"{name}:{s}";
        }

        /// <summary>
        /// The split makes at most two parts, so only the first colon counts: "Title:A:B" gives
        /// "Title", and a string with no colon comes back whole.
        /// </summary>
        public static string ExtractName(string compressedValue)
        {
            var parts = compressedValue.Split(new[] { ':' }, 2);
            return parts[0];
        }
        /// <summary>
        /// "Title:A:B" gives "A:B", so colons inside the value are kept; for input with no colon,
        /// parts has a single element and parts[1] throws IndexOutOfRangeException.
        /// </summary>
        public static string ExtractValue(string compressedValue)
        {
            var parts = compressedValue.Split(new[] { ':' }, 2);
            return parts[1];
        }

        /// <summary>
        /// Runs three checks in order: exactly one value source is set, Name is a declared field,
        /// and then the SourceFieldName or the Expr is checked.
        /// </summary>
        public void Check(CheckArgs args, string taskTitle, string hereItIs)
        {
            //*) Check that exactly one of the attributes Value, SourceFieldname or Expr is defined
            if (PrivaVia.Linq.LinqExtensions.WhereNotNull(new object[] {Value, SourceFieldName, Expr}).Count() != 1)
            {
                // WhereNotNull counts the attributes that are set, so setting none (0) and setting
                // two, such as Value plus Expr (2), both land here.
                args.Errors.Add(new CheckError($"Task in process '{args.ProcessTitle}' in guide '{args.GuideKey}' in {hereItIs} has a Field element with Name='{Name}'. It must have exactly one of the attributes Value, SourceFieldName or Expr."));
            }
            //We check that the field name (of the created case) has been declared in the "fields" file
            var isExprContext = Expr != null;
            //Expr can be used to refer to global variables whose type is needed in order to check the expression parameters. We find it in advance.
            var exprContextType = (string)null;
            {
                // Matching is exact on Name, and if several fields share a name FirstOrDefault
                // takes the first one.
                var field = args.FieldDefinitions.Fields.FirstOrDefault(f => f.Name == Name);
                if (field == null)
                {
                    // An undeclared Name is reported but does not stop the check; exprContextType
                    // then stays null for the Expr check.
                    args.Errors.Add(new CheckError($"Task in process '{args.ProcessTitle}' in guide '{args.GuideKey}' in {hereItIs} has a Field element with Name='{Name}'. This field is not defined in any *.fields.xml files."));
                }
                else if (isExprContext)
                {
                    // The declared field's Type is kept only when an Expr is present, so the
                    // expression can be checked against the type it is assigned into.
                    exprContextType = field.Type;
                }
            }

            //*) When using SourceFieldName its value must be declared in a "fields" file for the case record
            if (SourceFieldName != null)
            {
                //We don't check that the SourceField matches the Name (i.e. we don't check that their formats are equal)
                //because this information might be provided later at runtime by an Expr or DataSource. 
                CheckIsFieldWithExpectedType(SourceFieldName, args, hereItIs, null, true, true, true);
            }
            //*) When using Expr we must parse and check the expression. Source field in the Expr must be declared in a "fields" file for the record that has the current taskname. Params in the Expr must resolve to variables and types must match.
            else if (Expr != null)
            {
                // The var checker reports plain strings, so they are collected here and wrapped as
                // CheckError entries below.
                var errors = new List<string>();
                // The current record scope's name goes in as a one-element list, or an empty list
                // when there is no scope.
                args.VarUtil.CheckTaskManagementDisplayVar(Expr, CheckVarArgs.StandardVarNamer, false, true, exprContextType, hereItIs, args.DistinctNamedVars, args.RecordTypes, args.Variables, args.Variants?.DynamicIdentifiers, args.GuideKey, args.FieldDefinitions, args.RecordScope != null ? new List<string>{args.RecordScope.Name} : new List<string>(), errors);
                args.Errors.AddRange(errors.Select(e => new CheckError(e)));
            }
        }

        /// <summary>
        /// Name is recorded as a Direct reference and SourceFieldName with the default reference
        /// kind; the set removes exact duplicates.
        /// </summary>
        public void GetReferencedFields(HashSet<IdentifierReference> fields)
        {
            fields.Add(new IdentifierReference(Name, InfoFieldDefinition.ReferenceType.Direct));
            if (SourceFieldName != null)
                fields.Add(new IdentifierReference(SourceFieldName));
        }
    }

    public class FieldValuesDefinition
    {
        [XmlElement("Field")]
        public List<FieldValueDefinition> Fields { get; set; }

        public void Check(CheckArgs args, string taskTitle, string hereItIs)
        {
            // Every field is checked against the same args, so the errors from all fields end up
            // in one list.
            foreach (var fld in Fields)
            {
                fld.Check(args, taskTitle, hereItIs);
            }
        }

        public void GetReferencedFields(HashSet<IdentifierReference> fields)
        {
            foreach (var fld in Fields)
                fld.GetReferencedFields(fields);
        }
    }

    public class PartyValueDefinition
    {
        [XmlAttribute("Action")]
        public PartyValueActionEnum Action { get; set; }
    }
    /// <summary>
    /// A CaseInfo task with an optional Layout; each override runs the base behaviour first and
    /// then adds the layout's part.
    /// </summary>
    public class CaseInfoTaskDefinition : TaskDefinition
    {
        public LayoutDefinition Layout { get; set; }

        /// <summary>
        /// Not read from XML; it is filled by GenerateLayoutXml.
        /// </summary>
        [XmlIgnore]
        public XmlDBDetails LayoutXml { get; set; }
        public override void ParseLayouts(ParseLayoutArgs args)
        {
            base.ParseLayouts(args);
            if (Layout != null)
            {
                // The outer context description is saved so that the layout's own description is
                // used only while the layout is parsed and is put back afterwards.
                var currentCtxDesc = args.ContextDescription;
                args.ContextDescription =
                    $"Layout in CaseInfo task '{Title}'";
                Layout.ParseLayouts(args);
                args.ContextDescription = currentCtxDesc;
            }
        }

        public override void GenerateLayoutXml()
        {
            base.GenerateLayoutXml();
            // Runs after the base generation and replaces LayoutXml each time it is called.
            this.LayoutXml = Helpers.LayoutHelper.GetLayoutDetails(Layout);
        }

        public override void GetReferencedFields(ITaskGuideEnvironment env, HashSet<FieldReference> fields)
        {
            base.GetReferencedFields(env, fields);
            // With no layout or no content, nothing is added beyond the base references.
            Layout?.Content?.GetReferencedFields(fields);
        }

        public override IEnumerable<Tuple<IEnumerable<RecordTypeDefinition>, string>> GetDisplayVarReferences(GetDisplayVarReferencesArgs args)
        {
            // The base references come first, followed by those of the layout when there is one.
            var result = base.GetDisplayVarReferences(args);
            if (Layout != null)
                result = result.Concat(Layout.GetDisplayVarReferences(args));
            return result;
        }

        public override void Check(CheckArgs args)
        {
            base.Check(args);

            // A separate set holds only the layout's field references, so they can be checked
            // apart from the fields of the rest of the task.
            var fieldRefs = new HashSet<FieldReference>();
            Layout?.Content?.GetReferencedFields(fieldRefs);
            foreach (var fieldRef in fieldRefs)
            {
                // Only global data field references are looked up in the declared fields; other
                // kinds of reference are not checked in this loop.
                if (fieldRef.Type == FieldReference.ReferenceType.GlobalDataField)
                {
                    // When FieldLookup is null, every global data field reference is reported as
                    // undeclared.
                    if (args.FieldDefinitions?.FieldLookup == null || !args.FieldDefinitions.FieldLookup.ContainsKey(fieldRef.Name))
                    {
                        // The placeholders are numbered differently from the argument order: {2}
                        // is the field reference and {3} is the guide key.
                        args.Errors.Add(new CheckError("CaseInfo task '{0}' on process '{1}' in guide '{3}' refers to field '{2}' which is not declared in any *.fields.xml file", Title, args.ProcessTitle, fieldRef, args.GuideKey));
                    }
                }
            }
            var errorMsgs = new List<string>();
            // Layout problems are gathered as strings in errorMsgs and then copied into
            // args.Errors by AddErrors.
            Layout?.Check(CheckHelper.CreateCheckLayoutArgs(args, false, true, $"Layout in CaseInfo task '{Title}'", errorMsgs));
            CheckError.AddErrors(args.Errors, errorMsgs);
        }

        protected override void CheckExecuteOnAttributes(CheckArgs args)
        {
            // Passes this task's description and its flags to the shared base implementation.
            CheckExecuteOnAttributes(args, $"CaseInfo task with ItemKey '{ItemKey}'", true, false);
        }
    }
    /// <summary>
    /// Copies case parties of chosen party types from another case into the current dossier or case
    /// environment.
    /// </summary>
    public class CasePartiesActionDefinition : ScriptActionDefinitionBase
    {
        /// <summary>
        /// The validator is resolved from the container each time the property is read; it is not
        /// stored.
        /// </summary>
        private static ITaskGuideDBValidator TaskGuideDBValidator => ObjectContainer.PrivaViaInstance.Resolve<ITaskGuideDBValidator>();

        [XmlElement("Copy")]
        public List<CasePartiesActionCopyDefinition> PartyTypes { get; set; }
        public override void Check(CheckArgs args, string taskTitle, string hereItIs, bool isDossierContext)
        {

            //We check for missing or wrong party types
            foreach (var pType in PartyTypes.Select(t => t.PartyType))
            {
                // Every listed occurrence is looked up, so an undefined type listed twice is
                // reported twice.
                var enumType = TaskGuideDBValidator.GetPartyType(pType);
                if (enumType == null)
                    args.Errors.Add(new CheckError($"CaseParties in Task '{taskTitle}' in guide '{args.GuideKey}' uses the undefined party type '{pType}' in {hereItIs}"));

            }
            //do not allow the same party type to be declared more than once since it would result in double copying. 

            var doubleDeclaredPartyTypes = PartyTypes.GroupBy(t => t.PartyType).Where(g => g.Count() > 1 && !string.IsNullOrWhiteSpace(g.Key)).Select(g => g.Key);
            // Grouping by PartyType finds repeats while skipping blank and null keys; for the list
            // A, B, A one error is raised, for A.
            foreach (var faultyPartyType in doubleDeclaredPartyTypes)
            {
                args.Errors.Add(new CheckError($"CaseParties in Task '{taskTitle}' in guide '{args.GuideKey}' have declared the '{faultyPartyType}', for copying, more than once in {hereItIs}"));
            }
        }
        /// <summary>
        /// We copy the CaseParties of the case node given by <paramref name="caseNodeId"/> whose party types are listed in PartyTypes.
        /// The copied CaseParties are assigned to the CaseParties of the dossier or case environment.
        /// </summary>
        /// <param name="caseNodeId"></param>
        /// <param name="environment"></param>
        public override ScriptActionResult Execute(long caseNodeId, ScriptActionEnvironment environment)
        {
            // Fetches and filters the parties, then stores them on the environment only if there
            // were no errors.
            var errorMessages = new List<string>();
            // GetParties adds to errorMessages through ref instead of throwing.
            var copiedParties = GetParties(caseNodeId,ref errorMessages);

            // A null or empty result leaves the environment's parties as they were, yet the action
            // can still report success.
            if(copiedParties != null && copiedParties.Count >0 && errorMessages.Count == 0)
            {
                // The dossier environment is tried first; an environment of neither type gets
                // nothing assigned.
                var isDossierContext = environment as DossierScriptActionEnvironment;
                if (isDossierContext != null)
                {
                    isDossierContext.CaseParties = copiedParties;
                }
                else
                {
                    var isCaseContext = environment as CaseScriptActionEnvironment;
                    if (isCaseContext is not null)
                    {
                        isCaseContext.CaseParties = copiedParties;
                    }
                }
            }

            // Any error collected while loading parties makes the result a failure carrying those
            // messages.
            if (errorMessages.Count > 0)
                return new ScriptActionResult{ Success = false, ErrorMsgs = errorMessages };

            return new ScriptActionResult { Success = true, ErrorMsgs = new List<string>() };
        }

        /// <summary>
        /// Logs one warning and returns one message for each configured party type, repeats
        /// included.
        /// </summary>
        public override List<string> GetAndLogErrorMsgs()
        {
            var result = new List<string>();
            var msg = "Copy parties with type '{0}'.";

            foreach (var pType in PartyTypes.Select(t => t.PartyType))
            {
                Logger.WarnFormat(msg, pType);
                result.Add(_(msg, new object[] { pType }));
            }
            return result;
        }

        /// <summary>
        /// Returns null if loading fails, otherwise the parties whose type matches a listed type,
        /// which may be an empty list.
        /// </summary>
        public List<EsdhParty> GetParties(long oldCaseNodeId, ref List<string> errorMessages)
        {
            // Parties are loaded on behalf of the current user taken from the container.
            var user = ObjectContainer.Instance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;
            List<EsdhParty> aggregatedParties = null;
            try
            {
                //get all parties from oldCasenode
                aggregatedParties = EsdhPartyHandler.GetInvolvedParties(oldCaseNodeId, user);
            }
            catch (Exception ex)
            {
                // The exception is turned into an error message, and aggregatedParties stays null
                // so the method returns below.
                errorMessages.Add(ex.Message);
            }
            if (aggregatedParties == null)
                return aggregatedParties;

            var resultList = new List<EsdhParty>();
            //filter out the parties that we don't want
            foreach (var pType in PartyTypes.Select(t => t.PartyType))
            {
                // Undefined types are skipped here without an error; Check is where they are
                // reported.
                var enumType = TaskGuideDBValidator.GetPartyType(pType);

                if(enumType == null)
                    continue;

                // Parties with no DossierPartyTypeId never match and so are never copied.
                var parties = aggregatedParties.Where(p => p.DossierPartyTypeId.HasValue && p.DossierPartyTypeId.Value == enumType.Id).ToList();
                if (!parties.Any())
                    Logger.Warn($"Taskmanagement tried to copy all parties with party type '{pType}' from case with node id '{oldCaseNodeId}', but no parties with that type was found.");

                // Union drops repeats, so a party object picked up by two listed types appears
                // once.
                resultList = resultList.Union(parties).ToList();

            }
            return resultList;

        }
    }
    public class CasePartiesActionCopyDefinition
    {
        [XmlAttribute("PartyType")]
        public string PartyType { get; set; }
    }
    /// <summary>
    /// A task that works on case parties, using the data source given in its List element.
    /// </summary>
    public class CasePartyTaskDefinition : PartyBaseTaskDefinition
    {
        public string PartyType { get; set; }
        public CasePartyRelationEnum CasePartyRelation { get; set; }
        public RegisterPartyMissingActionEnum RegisterPartyMissingAction { get; set; }
        public DetailsActionEnum DetailsAction { get; set; }
        public CasePartyTaskListDefinition List { get; set; }
        public bool ReplaceParty { get; set; }

        /// <summary>
        /// Taken from the List element; it is null when the task has no List.
        /// </summary>
        public override DataSourceDefinition DataSource => List?.DataSourceDeserialized;

        public override void Check(CheckArgs args)
        {
            // The data source's record type becomes the check scope for both the base check and
            // the list check, and it is popped afterwards to restore the outer scope.
            args.PushCheckScope(DataSource?.RecordType);
            base.Check(args);
            List?.Check(args, " in List in task '" + Title + "'");
            args.PopCheckScope();
        }

        protected override void CheckExecuteOnAttributes(CheckArgs args)
        {
            // The editable flag depends on whether a header layout exists and is editable.
            CheckExecuteOnAttributes(args, $"CaseParty task with ItemKey '{ItemKey}'", HeaderLayout != null && HeaderLayout.Editable, true);
        }
    }
    public class CasePartyTaskListDefinition
    {
        [XmlElement("DataSource")]
        public DataSourceDefinition DataSourceDeserialized { get; set; }
        public DualOrSingleStateButtonDefinition UpdateOneButton { get; set; }

        public void Check(CheckArgs args, string hereItIs)
        {
            UpdateOneButton?.Check(args);
            // A List must contain a DataSource element, because DataSourceDeserialized is used
            // here with no null check.
            args.CheckExprBaseIdentifierIsSearchTemplate(DataSourceDeserialized.Value, " in DataSource" + hereItIs);
        }
    }

    /// <summary>
    /// Describes a matter created by a task: its text, sender, receivers, responsible party,
    /// delivery and either a document or a form.
    /// </summary>
    public class CreatedMatterDefinition
    {
        public string Title { get; set; }
        public TextContentDefinition Content { get; set; }
        public SenderPartyDefinition Sender { get; set; }

        /// <summary>
        /// Each receiver element name maps to its own class, so Receivers holds a mix of types that
        /// are later picked out with OfType.
        /// </summary>
        [XmlArray("Receivers")]
        [XmlArrayItem("RegisterReceiver", Type = typeof(MailRegisterReceiverDefinition))]
        [XmlArrayItem("EmailReceiver", Type = typeof(MailEmailReceiverDefinition))]
        [XmlArrayItem("CaseInfoReceiver", Type = typeof(MailCaseInfoReceiverDefinition))]
        [XmlArrayItem("CasePartyReceiver", Type = typeof(MailCasePartyReceiverDefinition))]
        public List<object> Receivers { get; set; }

        public PartyDefinition Responsible { get; set; }
        public SendViaDefinition SendVia { get; set; }
        public ItemActivationType? Activation { get; set; }

        public DocumentDefinition Document { get; set; }
        public CreatedMatterFormDefinition Form { get; set; }
        public ApprovalProcessDefinition ApprovalProcess { get; set; }

        public CreatedMatterDefinition()
        {
            // Starts as an empty list so code that enumerates Receivers works when no Receivers
            // element is given.
            Receivers = new List<object>();
        }

        public void Check(CheckArgs args)
        {
            SendVia?.Check(args);
            this.Form?.Check(args);
            // Document and Form cannot both be given, and a Form also needs an Activation value.
            if (Document != null && this.Form != null)
                args.Errors.Add(new CheckError("CreatedMatter: Ambiguous value: Cannot have elements 'Document' and 'Form' at the same time. Only one may be specified."));
            if (this.Form != null && !Activation.HasValue)
                args.Errors.Add(new CheckError("CreatedMatter: Cannot have element 'Form' without element 'Activation'. Please specify an activation action."));
        }

        /// <summary>
        /// Among the receivers, only register receivers add display variable references here.
        /// </summary>
        public IEnumerable<Tuple<IEnumerable<RecordTypeDefinition>, string>> GetDisplayVarReferences(GetDisplayVarReferencesArgs args)
        {
            var result = Enumerable.Empty<Tuple<IEnumerable<RecordTypeDefinition>, string>>();
            if (SendVia != null)
                result = result.ConcatDefaultEmpty(SendVia.GetDisplayVarReferences(args));
            if (this.Form != null)
                result = result.ConcatDefaultEmpty(this.Form.GetDisplayVarReferences(args));
            if (Sender != null)
                result = result.ConcatDefaultEmpty(Sender.GetDisplayVarReferences(args));
            if(Responsible != null)
                result = result.ConcatDefaultEmpty(Responsible.GetDisplayVarReferences(args));
            foreach (var receiver in Receivers.OfType<MailRegisterReceiverDefinition>())
                result = result.ConcatDefaultEmpty(receiver.GetDisplayVarReferences(args));

            return result;
        }

        public void GetReferencedFields(ITaskGuideEnvironment env, DataSourceDefinition dataSource, HashSet<FieldReference> fields)
        {
            if (Receivers != null)
            {
                // Case info and register receivers add field references; email and case party
                // receivers add none here.
                foreach (var receiver in Receivers.OfType<MailCaseInfoReceiverDefinition>())
                    receiver.GetReferencedFields(env, dataSource, fields);
                foreach (var receiver in Receivers.OfType<MailRegisterReceiverDefinition>())
                    receiver.GetReferencedFields(env, dataSource, fields);
            }
            Responsible?.GetReferencedFields(env, dataSource, fields);

            Sender?.GetReferencedFields(env, dataSource, fields);

            // Each call passes a new caching VarUtil.
            SendVia?.GetReferencedFields(env, dataSource, VarUtil.CachingVarUtil(), fields);

            ApprovalProcess?.GetReferencedFields(env, dataSource, VarUtil.CachingVarUtil(), fields);
        }

    }
    /// <summary>
    /// Names a form either through the Expr attribute or as inner text; exactly one of the two is
    /// expected.
    /// </summary>
    public class CreatedMatterFormDefinition
    {
        [XmlAttribute("Expr")]
        public string Expr { get; set; }
        [XmlText]
        public string InnerText { get; set; }

        /// <summary>
        /// Expr wins over the inner text when both are present.
        /// </summary>
        public string Value => Expr ?? InnerText;

        public void Check(CheckArgs args)
        {
            var prefix = "Form";
            var infos = new List<string>();
            if (InnerText == null && Expr == null)
                infos.Add($"{prefix}: Missing value: Use Expr attributes or write the value directly as inner text.");
            if (InnerText != null && Expr != null)
                infos.Add($"{prefix}: Ambiguous value: Cannot have inner text and Expr attribute at the same time. Inner text: '{InnerText.Trim()}'. Expr: '{Expr}'.");

            // The expression check runs on Value even when the checks above already failed, so its
            // messages are added to the same list.
            args.VarUtil.CheckTaskManagementDisplayVar(Value, CheckVarArgs.StandardVarNamer, false, true, "Form", "FormType", args.DistinctNamedVars, args.RecordTypes, args.Variables, args.Variants?.DynamicIdentifiers, args.GuideKey, args.FieldDefinitions, args.RecordScope != null ? new List<string> { args.RecordScope.Name } : new List<string>(), infos);
            CheckError.AddErrors(args.Errors, infos);
        }

        public IEnumerable<Tuple<IEnumerable<RecordTypeDefinition>, string>> GetDisplayVarReferences(GetDisplayVarReferencesArgs args)
        {
            var result = Enumerable.Empty<Tuple<IEnumerable<RecordTypeDefinition>, string>>();
            // When neither Expr nor inner text is set, no reference is returned.
            if (Value != null)
                result = new[] { args.CreateDisplayPair(Value) };
            return result;
        }
    }
    /// <summary>
    /// Recursive is false when the attribute is absent.
    /// </summary>
    public class CreatorDefinition : NumberPartyDefinition
    {
        [XmlAttribute("Recursive")]
        public bool Recursive { get; set; }
    }
}
