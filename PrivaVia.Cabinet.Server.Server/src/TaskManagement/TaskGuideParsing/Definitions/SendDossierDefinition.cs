/*
 * Handles the Send element of a related-item action. Check rejects the element outside a dossier
 * context. Execute only sets the SendDossier flag on a dossier environment and always reports
 * success.
 */
using System.Collections.Generic;
using PrivaVia.Cabinet.Server.Server.TaskManagement.Helpers;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common.TaskManagement;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public class SendDossierDefinition : ScriptActionDefinitionBase
    {
        public override void Check(CheckArgs args, string taskTitle, string hereItIs, bool isDossierContext)
        {
            if (!isDossierContext)
            {
                args.Errors.Add(new CheckError("Related item actions with element <Send/> can only be done on dossiers. Location: " + hereItIs + "."));
            }
        }

        public override ScriptActionResult Execute(long caseNodeId, ScriptActionEnvironment environment)
        {
            // In any other environment nothing is set, yet the result still reports success with
            // no messages.
            if (environment is DossierScriptActionEnvironment dEnv)
            {
                dEnv.SendDossier = true;
            }

            return new ScriptActionResult
                       {
                            Success = true,
                            ErrorMsgs = []
                       };
        }
 
        public override List<string> GetAndLogErrorMsgs()
        {
            // Returns one localized message as a single-item list.
            return _("Unable to send dossier.").AsSingleton().ToList();
        }
    }
}
