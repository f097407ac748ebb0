/*
 * Defines the XML-serialized parts of a task guide's case actions and approval processes, and
 * validates them. Each Check method adds CheckError entries to args.Errors instead of throwing, so
 * one pass can report every problem. It then hands each optional child that is present its own
 * check. ApprovalProcessDefinition also collects expression texts so GetReferencedFieldsHelper can
 * resolve the fields they use. CaseActionDefinition exposes computed script properties that prefer
 * F2Script over Script whenever both are set.
 */
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Expressions;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    /// <summary>
    /// Describes an approval process in one of two ways: by Template, or inline through Steps,
    /// Deadline, Urgent and ApprovalType. AutoStart may be combined with either form.
    /// </summary>
    public class ApprovalProcessDefinition
    {
        [XmlElement]
        public ExpressionDefinition Deadline { get; set; }

        [XmlElement]
        public ApprovalProcessTemplateDefinition Template { get; set; }

        [XmlElement]
        public ExpressionDefinition Urgent { get; set; } // bool expression

        [XmlElement]
        public ExpressionDefinition ApprovalType { get; set; } // string expression

        [XmlElement]
        public ExpressionDefinition AutoStart { get; set; } // bool expression

        [XmlArray("Steps")]
        [XmlArrayItem("Step")]
        public List<ApprovalProcessStepDefinition> Steps { get; set; }

        /// <summary>
        /// Every conflict with Template is reported as its own error. Checking then goes on, so a
        /// process with both a template and a deadline gets a conflict error and also has its
        /// deadline type-checked. AutoStart is absent from the conflict list, so it may sit beside
        /// a template.
        /// </summary>
        public void Check(CheckArgs args, string whereIsThis)
        {
            if (Template != null)
            {
                if (Steps != null && Steps.Any())
                {
                    args.Errors.Add(new CheckError($"ApprovalProcess in {whereIsThis} is defined with both a template and steps. Only one of them can be used."));
                }
                if (Deadline != null)
                {
                    args.Errors.Add(new CheckError($"ApprovalProcess in {whereIsThis} is defined with both a template and deadline. Only one of them can be used."));
                }
                if (Urgent != null)
                {
                    args.Errors.Add(new CheckError($"ApprovalProcess in {whereIsThis} is defined with both a template and urgent. Only one of them can be used."));
                }
                if (ApprovalType != null)
                {
                    args.Errors.Add(new CheckError($"ApprovalProcess in {whereIsThis} is defined with both a template and approval type. Only one of them can be used."));
                }
            }

            // Each step gets the same location text as the process, so step errors name the
            // process but not which step they came from.
            Steps?.ForEach(s => s.Check(args, whereIsThis));

            if (Deadline != null)
            {
                args.CheckExpression(Deadline, "DateTime", $"Deadline in ApprovalProcess in {whereIsThis}");
            }

            if (Urgent != null)
            {
                args.CheckExpression(Urgent, "bool", $"Urgent in ApprovalProcess in {whereIsThis}");
            }

            if (Template != null)
            {
                // Template.Check reports plain strings, which are wrapped into CheckError here so
                // they join the other errors in args.
                List<string> templateErrors = new List<string>();
                Template.Check($"Template in ApprovalProcess in {whereIsThis}", templateErrors);
                args.Errors.AddRange(templateErrors.Select(e => new CheckError(e)));

                // The template's expression must type-check as long, while ExternalId must
                // type-check as a string expression. Their conflict with each other is caught
                // inside Template.Check.
                if (!string.IsNullOrEmpty(Template.GetExpression()))
                {
                    args.CheckExpression(Template.GetExpression(), "long", $"Template.Expr in ApprovalProcess in {whereIsThis}");
                }

                if (!string.IsNullOrEmpty(Template.ExternalId))
                {
                    args.CheckExpression(Template.ExternalId, "string", $"Template.ExternalId in ApprovalProcess in {whereIsThis}");
                }
            }

            if (ApprovalType != null)
            {
                args.CheckExpression(ApprovalType, "string", $"ApprovalType in ApprovalProcess in {whereIsThis}");
            }

            if (AutoStart != null)
            {
                args.CheckExpression(AutoStart, "bool", $"AutoStart in ApprovalProcess in {whereIsThis}");
            }
        }

        /// <summary>
        /// Gathers the expression texts of the five expressions, plus the template's ExternalId,
        /// and passes them all to the helper in one call. Template is included in the array because
        /// it derives from ExpressionDefinition. Null entries and empty texts are skipped.
        /// </summary>
        public void GetReferencedFields(ITaskGuideEnvironment env, DataSourceDefinition dataSource, VarUtil varUtil, HashSet<FieldReference> fields)
        {
            List<string> expressions;
            try
            {
                expressions = new ExpressionDefinition[] { Deadline, Urgent, Template, ApprovalType, AutoStart }
                              .Where(exprDef => exprDef != null && !string.IsNullOrEmpty(exprDef.GetExpression()))
                              .Select(exprDef => exprDef.GetExpression())
                              .ToList();
                // ExternalId is treated as a further expression text, because Check also
                // type-checks it as an expression.
                if (!string.IsNullOrEmpty(Template?.ExternalId))
                    expressions.Add(Template?.ExternalId);
            }
            catch
            {
                // If anything in the gathering throws, all texts collected so far are dropped and
                // the helper receives an empty list. The steps below are still visited either way.
                expressions = new List<string>();
            }
            GetReferencedFieldsHelper.GetReferencedFields(expressions, env, dataSource, varUtil, fields, false);

            if (Steps != null)
            {
                foreach (ApprovalProcessStepDefinition step in Steps)
                    step.GetReferencedFields(env, dataSource, varUtil, fields);
            }
        }
    }

    /// <summary>
    /// Each flag is presence-only. EmptyElement has no content, so a non-null property means the
    /// element appeared in the XML.
    /// </summary>
    public class ApprovalProcessSubscribedToActionsDefinition
    {
        [XmlElement("NoExtraNotifications")]
        public EmptyElement NoExtraNotifications { get; set; }

        [XmlElement("WhenRevisitingAfterReturning")]
        public EmptyElement WhenRevisitingAfterReturning { get; set; }

        [XmlElement("WhenStepChanges")]
        public EmptyElement WhenStepChanges { get; set; }

        [XmlElement("WhenFinallyApproved")]
        public EmptyElement WhenFinallyApproved { get; set; }

        [XmlElement("WhenCommentIsAdded")]
        public EmptyElement WhenCommentIsAdded { get; set; }

        public class EmptyElement
        { }
    }

    /// <summary>
    /// A template reference that uses either its inherited expression (a database id, checked as
    /// long) or an ExternalId attribute, but not both.
    /// </summary>
    public class ApprovalProcessTemplateDefinition : ExpressionDefinition
    {
        [XmlAttribute]
        public string ExternalId { get; set; }

        public void Check(string contextDescription, List<string> errors)
        {
            // The base check runs first, so its errors come before the both-forms conflict message
            // in the list.
            base.Check(contextDescription, errors, true);

            if (!string.IsNullOrEmpty(ExternalId) && !string.IsNullOrEmpty(GetExpression()))
                errors.Add($"{contextDescription}: Template should either use expression (database id) or ExternalId, not both.");
        }
    }

    public class AssignButtonDefinition : SingleStateButtonDefinition
    {
        [XmlAttribute]
        public AssignAsEnum AssignAs { get; set; }
    }

    /// <summary>
    /// One action run on the trigger given by ExecuteOn. Every child element is optional and is
    /// checked only when present.
    /// </summary>
    public class CaseActionDefinition
    {
        [XmlAttribute("ExecuteOn")]
        public ExecuteOnActions ExecuteOn { get; set; }

        [XmlElement("ProgressCode")]
        public ProgressCodeDefinition ProgressCode { get; set; }

        [XmlElement("Status")]
        public StatusDefinition Status { get; set; }

        [XmlElement("Deadline")]
        public DeadlineDefinition Deadline { get; set; }

        [XmlElement("Keywords")]
        public KeywordsDefinition Keywords { get; set; }

        [XmlElement("Responsible")]
        public PartyDefinition Responsible { get; set; }

        [XmlElement("Script")]
        public ActionScriptDefinition Script { get; set; }

        [XmlElement("F2Script")]
        public ActionF2ScriptDefinition F2Script { get; set; }

        [XmlElement("TaskGuideScript")]
        public TaskGuideScriptScriptDefinition TaskGuideScript { get; set; }

        /// <summary>
        /// When both are set, F2Script wins; Script's source is used only when F2Script is null.
        /// </summary>
        [XmlIgnore]
        public string ScriptSource => F2Script?.SourceCode ?? Script?.Source;

        /// <summary>
        /// Examples: only Script set gives Ruby; only F2Script gives F2; both set gives F2; neither
        /// set also falls back to F2.
        /// </summary>
        [XmlIgnore]
        public ScriptLanguageType ScriptLanguage => F2Script != null ? ScriptLanguageType.F2 : Script != null ? ScriptLanguageType.Ruby : ScriptLanguageType.F2;

        /// <summary>
        /// Falls through to Script's flag only when F2Script is null, and is false when neither is
        /// set.
        /// </summary>
        [XmlIgnore]
        public bool ScriptIncludePartyDetails => F2Script?.IncludePartyDetails ?? Script?.IncludePartyDetails ?? false;

        /// <summary>
        /// If F2Script is present, this is always false, even when Script asks for identity
        /// references.
        /// </summary>
        [XmlIgnore]
        public bool ScriptIncludeIdentityReferences => F2Script != null ? false : Script?.IncludeIdentityReferences ?? false;

        [XmlIgnore]
        public IEnumerable<ScriptImport> ScriptImports
        {
            get
            {
                // The import source is chosen by the same F2Script-first priority, and each import
                // is wrapped in a ScriptImport.
                if (F2Script != null)
                    return F2Script.Imports.DefaultEmpty().Select(i => new ScriptImport(i));
                else if (Script != null)
                    return Script.Imports.DefaultEmpty().Select(i => new ScriptImport(i));
                else
                    return Enumerable.Empty<ScriptImport>();
            }
        }

        /// <summary>
        /// Children that are present are checked in a fixed order, so errors appear in that order.
        /// Script and F2Script are both checked when both are set, even though the computed script
        /// properties read only F2Script in that case.
        /// </summary>
        public void Check(CheckArgs args, string taskTitle, string hereItIs)
        {
            ProgressCode?.Check(args, taskTitle, hereItIs, false);
            Status?.Check(args, taskTitle, hereItIs, false);
            Deadline?.Check(args, taskTitle, hereItIs, false);
            Keywords?.Check(args, taskTitle, hereItIs, false);
            // Responsible gets its location prefixed with "Responsible in", so its errors point at
            // the party rather than the whole action.
            Responsible?.Check(args, $"Responsible in {hereItIs}", false, true);
            Script?.Check(args, taskTitle, hereItIs);
            F2Script?.Check(args, taskTitle, hereItIs, false);
            TaskGuideScript?.Check(args, taskTitle, hereItIs, false);
        }

        /// <summary>
        /// Static form that forwards to the instance Check. cad is dereferenced directly, so a null
        /// cad throws.
        /// </summary>
        public static void Check(CaseActionDefinition cad, CheckArgs args, string taskTitle, string hereItIs)
        {
            cad.Check(args, taskTitle, hereItIs);
        }

        /// <summary>
        /// Only the two script kinds add fields here; TaskGuideScript and the other children are
        /// not scanned by this method.
        /// </summary>
        public void GetUsedFieldsInExpressions(HashSet<IdentifierReference> fields, ITaskGuideEnvironment env)
        {
            Script?.GetUsedFieldsInExpressions(fields, env);
            F2Script?.GetUsedFieldsInExpressions(fields, env);
        }
    }
}
