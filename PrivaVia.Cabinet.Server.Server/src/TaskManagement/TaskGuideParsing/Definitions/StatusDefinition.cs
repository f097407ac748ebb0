/*
 * Maps a Value of "Complete" or "InProgress" to a status and writes it to a dossier or case
 * environment. For dossiers the status is set without any check. For cases, the case is first
 * asked whether it may be closed or reopened, and a refusal fails the action with the message the
 * case supplied. Any other Value changes nothing and still reports success.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.Product.F2.Common;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    /// <summary>
    /// Status definition, "Complete" completes a dossier or closes a case, "InProgress" sets a dossier in progress or reopens a case.
    /// </summary>
    public class StatusDefinition : ScriptActionDefinitionBase
    {
        [XmlAttribute("Value")]
        public string Value { get; set; }

        public override ScriptActionResult Execute(long caseNodeId, ScriptActionEnvironment environment)
        {
            var result = new ScriptActionResult { Success = true, ErrorMsgs = new List<string>() };

            var dossierEnvironment = environment as DossierScriptActionEnvironment;
            if (dossierEnvironment != null)
            {
                // Comparisons are exact and case-sensitive, so "complete" matches neither branch.
                if (Value == "Complete")
                    dossierEnvironment.Status = DossierStatusTypes.Closed;

                if (Value == "InProgress")
                    dossierEnvironment.Status = DossierStatusTypes.InProgress;
            }
            else
            {
                var caseEnvironment = environment as CaseScriptActionEnvironment;
                if (caseEnvironment != null)
                {
                    CanResult verificationResult = null;

                    if (Value == "Complete")
                    {
                        verificationResult = caseEnvironment.Case.CanCloseCaseWithResult();
                        if (verificationResult.Can)
                            caseEnvironment.Status = CaseBase.CaseStatus.Closed;
                    }

                    if (Value == "InProgress")
                    {
                        verificationResult = caseEnvironment.Case.CanReopenCaseWithResult();
                        if (verificationResult.Can)
                            caseEnvironment.Status = CaseBase.CaseStatus.Open;
                    }

                    // verificationResult is only set when Value matched one of the two strings, so
                    // null means no status was requested. The message is added as returned,
                    // without passing through the localizer.
                    if (verificationResult != null && !verificationResult.Can)
                    {
                        result.Success = false;
                        result.ErrorMsgs.Add(verificationResult.Message);
                    }
                }
            }

            return result;
        }

        public override List<string> GetAndLogErrorMsgs()
        {
            var msg = "Assign status '{0}'.";
            // Any Value other than "Complete", including an unrecognized one, is described as the
            // open case status. The case status description is used for dossiers as well.
            var statusStr = EnumLocalizer.GetEnumDescription(typeof(CaseBase.CaseStatus), Value == "Complete" ? CaseBase.CaseStatus.Closed : CaseBase.CaseStatus.Open, true);
            Logger.WarnFormat(msg, _(statusStr));
            return new List<string> { _(msg, _(statusStr)) };
        }

        public override void Check(CheckArgs args, string taskTitle, string hereItIs, bool isDossierContext)
        {
        }
    }
}
