/*
 * Assigns a progress code to a case environment by resolving a configured string against the
 * progress codes the current user's handler can find. The string is first tried as an external id
 * and, failing that, as a code, which must then match exactly one entry. A miss or an ambiguous
 * match returns a failed result with a logged and localized message, and the environment's
 * progress code is left unchanged.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using PrivaVia.Castle;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.Cabinet.Server.Server.ProgressCodes;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    /// <summary>
    /// Assigns a progress code to a case.
    /// </summary>
    public class ProgressCodeDefinition : ScriptActionDefinitionBase
    {
        [XmlAttribute("Value")]
        public string Value { get; set; }

        public override ScriptActionResult Execute(long caseNodeId, ScriptActionEnvironment environment)
        {
            // The user is resolved from the container and the handler is built before the
            // environment type is checked. This runs for every environment, including ones that
            // are then ignored.
            var user = ObjectContainer.Instance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;
            var progressCodeHandler = new ProgressCodeHandler(user);

            var result = new ScriptActionResult { Success = true, ErrorMsgs = new List<string>() };

            var caseEnvironment = environment as CaseScriptActionEnvironment;
            if (caseEnvironment != null)
            {
                // Try to find a progress code by external id first
                var code = progressCodeHandler.GetByExternalID(Value, false);
                if (code != null)
                {
                    caseEnvironment.ProgressCode = code;
                    return result;
                }

                // If nothing is found with an external id (this handles some old codes that only have a code attached and no external id)
                var codes = progressCodeHandler.GetByCode(Value, false);

                // A null list and an empty list are both treated as no match.
                if (codes == null || codes.Count == 0)
                {
                    const string errorMsg = "No active progress code found for the string '{0}'. No progress code was added to the case '{1}' ({2}).";
                    Logger.WarnFormat(errorMsg, Value, caseEnvironment.Case.Title, caseEnvironment.Case.F2CaseNumber);
                    var msg = _(errorMsg, Value, caseEnvironment.Case.Title, caseEnvironment.Case.F2CaseNumber);
                    return new ScriptActionResult { Success = false, ErrorMsgs = new List<string> { msg } };
                }

                // Example: a Value matching two codes fails here rather than picking the first
                // one, so the task guide must use a unique code or an external id.
                if (codes.Count > 1)
                {
                    const string errorMsg = "More than one progress code was found for the string '{0}'. No progress code was added to the case '{1}' ({2}).";
                    Logger.WarnFormat(errorMsg, Value, caseEnvironment.Case.Title, caseEnvironment.Case.F2CaseNumber);
                    var msg = _(errorMsg, Value, caseEnvironment.Case.Title, caseEnvironment.Case.F2CaseNumber);
                    return new ScriptActionResult { Success = false, ErrorMsgs = new List<string> { msg } };
                }

                caseEnvironment.ProgressCode = codes[0];
            }

            // Reached with success when exactly one code matched, or when the environment is not a
            // case environment.
            return result;
        }

        public override List<string> GetAndLogErrorMsgs()
        {
            const string msg = "Assign progress code '{0}'.";
            Logger.WarnFormat(msg, Value);
            return new List<string> { _(msg, Value) };
        }

        public override void Check(CheckArgs args, string taskTitle, string hereItIs, bool isDossierContext)
        {
        }
    }
}
