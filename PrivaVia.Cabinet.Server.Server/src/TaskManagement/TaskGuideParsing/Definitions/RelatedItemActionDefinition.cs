/*
 * Holds one related-item action read from task guide XML. It says how to target another item (by
 * ItemKey or by a FindDossierWhere expression), which properties to set on that item, and an
 * optional script. Read-only helpers choose between the F2Script and Script elements and prefer
 * F2Script whenever it is present. Check runs each present child's own check, then the
 * attribute-conflict rules, the expression parse and the ItemKey lookup. It adds each problem to
 * args.Errors, so one pass can report several problems. GetUsedFieldsInExpressions gathers field
 * references from the condition, the scripts and the created case into a set the caller owns.
 */
using System;
using System.Collections.Generic;
using PrivaVia.Cabinet.Server.Server.TaskManagement.Helpers;
using System.Linq;
using System.Xml.Serialization;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Expressions;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules.Utility.Methods;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using ScriptType = PrivaVia.Product.F2.Common.TaskManagement.ScriptLanguageType;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public class RelatedItemActionDefinition
    {
        /// <summary>
        /// Item key of a task in the same guide. Check requires it to name a Matter task and
        /// forbids combining it with FindDossierWhere or LockOnFoundDossier.
        /// </summary>
        [XmlAttribute("ItemKey")]
        public string ItemKey { get; set; }
        /// <summary>
        /// Condition text parsed with the task guide expression settings; null means no search
        /// condition was given.
        /// </summary>
        [XmlAttribute("FindDossierWhere")]
        public string FindDossierWhere { get; set; }
        [XmlAttribute("LockOnFoundDossier")]
        public bool LockOnFoundDossier { get; set; }
        /// <summary>
        /// Follows the XmlSerializer Specified convention: it is true when the LockOnFoundDossier
        /// attribute appeared in the XML, whatever its value, and the conflict check tests this
        /// flag.
        /// </summary>
        [XmlIgnore]
        public bool LockOnFoundDossierSpecified { get; set; }
        [XmlAttribute("ExecuteOn")]
        public ExecuteOnActions ExecuteOn { get; set; }
        [XmlElement("Keywords")]
        public KeywordsDefinition Keywords { get; set; }
        [XmlElement("Deadline")]
        public DeadlineDefinition Deadline { get; set; }
        [XmlElement("Status")]
        public StatusDefinition Status { get; set; }
        [XmlElement("Navigation")]
        public NavigationDefinition Navigation { get; set; }
        [XmlElement("Responsible")]
        public PartyDefinition Responsible { get; set; }
        [XmlIgnore()]
        public ResponsibleScriptAction ResponsibleScriptAction { get; set; }

        [XmlElement("Access")]
        public AccessDefinition Access { get; set; }
        [XmlElement("Journalized")]
        public JournalizedDefinition Journalized { get; set; }
        [XmlElement("SecurityGroups")]
        public SecurityGroupsDefinition SecurityGroups { get; set; }
        [XmlElement("ExtensionDataList")]
        public ExtensionDataListDefinition ExtensionDataList { get; set; }
        [XmlElement("CreatedCase")]
        public CaseDefinition CreatedCase { get; set; }

        [XmlElement("Script")]                  // definition of the javascript script
        public ScriptScriptDefinition Script { get; set; }

        [XmlElement("F2Script")]              // definition of an F2Script script
        public ScriptF2ScriptDefinition F2Script { get; set; }

        [XmlIgnore()]
        public string ScriptSource
        {
            // F2Script wins when both elements exist; the result is null when neither exists.
            get { return F2Script?.SourceCode  ?? Script?.Source; }
        }

        [XmlIgnore()]
        public ScriptType ScriptLanguage
        {
            // With neither script present the language still reads as F2.
            get { return F2Script != null ? ScriptType.F2 : Script != null ? ScriptType.Ruby : ScriptType.F2; }
        }


        [XmlElement("CaseParties")]
        public CasePartiesActionDefinition CaseParties { get; set; }
 
        [XmlElement("Send")]
        public SendDossierDefinition SendDossier { get; set; }
        [XmlElement("SendVia")]
        public SendViaRelatedItemActionDefintion SendVia { get; set; }

        [XmlIgnore()]
        public bool ScriptIncludePartyDetails
        {
            // When F2Script exists, its flag is used even if false. For example, F2Script with
            // false and Script with true yields false; Script is consulted only when F2Script is
            // absent.
            get { return F2Script?.IncludePartyDetails ?? Script?.IncludePartyDetails ?? false; }
        }

        [XmlIgnore()]
        public bool ScriptIncludeIdentityReferences
        {
            // Any F2Script makes this false, so the Script flag counts only when Script is the
            // sole script element.
            get { return F2Script == null ? Script?.IncludeIdentityReferences ?? false : false; }
        }

        [XmlIgnore()]
        public IEnumerable<ScriptImport> ScriptImports
        {
            get
            {
                // Imports come from the same element the other script helpers choose, each wrapped
                // in a new ScriptImport; with no script the sequence is empty.
                if (F2Script != null)
                    return F2Script.Imports.DefaultEmpty().Select(i => new ScriptImport(i));
                else if (Script != null)
                    return Script.Imports.DefaultEmpty().Select(i => new ScriptImport(i));
                else
                    return Enumerable.Empty<ScriptImport>();
            }
        }

        /// <summary>
        /// Validates the action and appends problems to args.Errors rather than stopping at the
        /// first one.
        /// </summary>
        public void Check(CheckArgs args, string taskTitle, string hereItIs, bool isDossierContext)
        {           
            // Each child check runs only if its element was present. Responsible gets its own
            // location label and receives neither taskTitle nor isDossierContext.
            ExtensionDataList?.Check(args, taskTitle, hereItIs, isDossierContext);
            CaseParties?.Check(args, taskTitle, hereItIs, isDossierContext);
            CreatedCase?.Check(args, taskTitle, hereItIs, isDossierContext);
            Responsible?.Check(args, "Responsible in " + hereItIs, false, true);         
            Script?.Check(args, taskTitle, hereItIs, isDossierContext);
            F2Script?.Check(args, taskTitle, hereItIs, isDossierContext);
            SendDossier?.Check(args, taskTitle, hereItIs, isDossierContext);
            SendVia?.Check(args, taskTitle, hereItIs, isDossierContext);
            CheckExclusiveAttributes(args, taskTitle, hereItIs);

            if (FindDossierWhere != null)
            {
                // Parsing and reduction share one try, so a failure in either step becomes a
                // single CheckError that carries the exception message.
                try
                {
                    var xpr = ExpressionParser.ParseAndConvert(FindDossierWhere, TaskGuideExpressionConversion.TaskGuideExpressionConverterSettings);
                    // The reducer is given the error list, a location label and
                    // args.FieldAndVariableNames, and Reduce applies it to the parsed expression.
                    var reducer = new CheckIdentifierNamesForFindDossierWhereReducer(args.Errors, "FindDossierWhere expression in " + hereItIs, args.FieldAndVariableNames);
                    xpr.Reduce(reducer);
                }
                catch (Exception ex)
                {
                    args.Errors.Add(new CheckError("Error in FindDossierWhere expression in " + hereItIs + ": " + ex.Message));
                }
            }

            if (ItemKey != null)
            {
                // Only the first task with a matching ItemKey is examined, so duplicate keys are
                // not detected here. A missing task and a non-Matter task produce different
                // messages.
                var targetTask = args.Tasks.FirstOrDefault(task => task.ItemKey == ItemKey);
                if (targetTask == null)
                    args.Errors.Add(new CheckError($"Invalid task referenced by item key '{ItemKey}' in {hereItIs}. Could not locate task with ItemKey = '{ItemKey}'."));
                else if (targetTask is not MatterTaskDefinition)
                    args.Errors.Add(new CheckError($"Invalid task referenced by item key '{ItemKey}' in {hereItIs}. ItemKey target should be Matter."));

            }
        }

        /// <summary>
        /// Reports attribute combinations that cannot go together, and both can fire for one
        /// action. For example, ItemKey together with FindDossierWhere and LockOnFoundDossier
        /// yields two errors.
        /// </summary>
        private void CheckExclusiveAttributes(CheckArgs args, string taskTitle, string hereItIs)
        {
            if (ItemKey != null && FindDossierWhere != null)
                args.Errors.Add(new CheckError($"Task '{taskTitle}' in guide '{args.GuideKey}' contains both ItemKey and FindDossierWhere attributes in {hereItIs}"));
            // Uses the Specified flag, so LockOnFoundDossier="false" alongside ItemKey is still an
            // error.
            if (ItemKey != null && LockOnFoundDossierSpecified)
                args.Errors.Add(new CheckError($"Task '{taskTitle}' in guide '{args.GuideKey}' contains both ItemKey and LockOnFoundDossier attributes in {hereItIs}"));
        }


        /// <summary>
        /// Performs check of this RelatedItemActionDefinition.
        /// </summary>
        public static void Check(RelatedItemActionDefinition riad, CheckArgs args, string taskTitle, string hereItIs, bool isDossierContext)
        {            
            // Forwards to the instance Check, so callers can pass the definition as an argument.
            riad.Check(args, taskTitle, hereItIs, isDossierContext);
        }

        /// <summary>
        /// Adds references into the caller's set, so repeated references collapse. The helper scans
        /// FindDossierWhere as text, the scripts use the guide environment, and the created case
        /// adds its own references.
        /// </summary>
        public void GetUsedFieldsInExpressions(HashSet<IdentifierReference> fields, ITaskGuideEnvironment env)
        {
            if (FindDossierWhere != null)
                TaskManagement.Helpers.RelatedItemActionsHelper.GetFieldNamesFromCondition(FindDossierWhere, fields);
            Script?.GetUsedFieldsInExpressions(fields, env);
            F2Script?.GetUsedFieldsInExpressions(fields, env);
            CreatedCase?.GetReferencedFields(fields);
        }
    }
}
