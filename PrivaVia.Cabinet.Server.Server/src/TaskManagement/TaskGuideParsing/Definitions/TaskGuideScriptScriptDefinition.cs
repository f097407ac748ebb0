/*
 * References a named task guide script from task guide XML. Check requires the name to be
 * non-empty and to match a script in args.Scripts. Execute does not run the script. Instead it
 * returns a PendingTaskGuideScript carrying the case node, the name and the alert settings.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using PrivaVia.Cabinet.Server.Server.TaskManagement.Helpers;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common.TaskManagement;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public class TaskGuideScriptScriptDefinition : ScriptActionDefinitionBase
    {
        [XmlText ()]
        public string Name { get; set; }

        public override void Check(CheckArgs args, string taskTitle, string hereItIs, bool isDossierContext)
        {
            // Ends with a space when a title exists, so each message reads "in task '...' in ..."
            // and still reads correctly when there is no title.
            var forTaskTitle = taskTitle is not null ? $"in task '{taskTitle}' " : "";

            if (string.IsNullOrEmpty(Name))
                args.Errors.Add(new CheckError($"Guide '{args.GuideKey}' contains empty TaskGuideScript element {forTaskTitle}in {hereItIs}"));
            else
            {
                // A null Scripts container or list counts as no match and gives the unknown-script
                // error.
                var scriptExists = args.Scripts?.Scripts?.Any(s => s.Name == Name) == true;
                if (!scriptExists)
                    args.Errors.Add(new CheckError($"Guide '{args.GuideKey}' contains TaskGuideScript element that refers to unknown script '{Name}' {forTaskTitle}in {hereItIs}"));
            }
        }

        public override ScriptActionResult Execute(long caseNodeId, ScriptActionEnvironment environment)
        {
            var result = new ScriptActionResult
            {
                Success = true,
                ErrorMsgs = [],
                TaskGuideScriptAction = new PendingTaskGuideScript(caseNodeId, Name, environment.AlertAndLogArgs.Caller, environment.AlertAndLogArgs.SuppressAlerts)
            };
            return result;
        }

        public override List<string> GetAndLogErrorMsgs()
        {
            // Logs a warning with the script name before returning the localized message.
            Logger.WarnFormat("Exexcute task guide script '{0}'", Name);
            return new List<string> { _("Exexcute task guide script.") };
        }
    }
}
