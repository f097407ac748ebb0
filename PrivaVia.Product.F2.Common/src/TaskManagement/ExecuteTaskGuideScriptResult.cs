/*
 * Aggregates the results of running a task guide script, as a list of steps that each hold action
 * results. It also provides the message and ignore-flag types and the pending-script record used
 * by all the result classes. IsOk and LastActionFailed reduce the nested results to a verdict, and
 * GetErrors flattens them into messages. An action's messages count as ignored if the script, its
 * step or the action itself ignores errors. GetDirtyTasks and GetPendingTaskGuideScripts walk the
 * same nesting to gather touched task keys and scripts still to run.
 */
using System.Xml.Serialization;
using PrivaVia.Database;
using PrivaVia.Utility;
using Castle.Core.Internal;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class ExecuteTaskGuideScriptResult
    {
        protected static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        public string? Name { get; set; }
        public bool IgnoreErrors { get; set; }
        public List<ExecuteStepResult>? Results;
        public Exception? Exception { get; set; }

        /// <summary>
        /// The checks run in order: a null Name fails even when errors are ignored, and
        /// IgnoreErrors then overrides an exception or failing steps. A null Results with no
        /// exception counts as OK.
        /// </summary>
        public bool IsOk {
            get {
                if (this.Name == null)
                    return false;

                if (IgnoreErrors)
                    return true;

                if (this.Exception != null)
                    return false;

                if (this.Results == null)
                    return true;

                foreach (ExecuteStepResult r in this.Results) {
                    if (!r.IsOk) {
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// True when there are no steps or when the last step's last action failed or is missing.
        /// </summary>
        public bool LastActionFailed => this.Results?.LastOrDefault()?.LastActionFailed ?? true;

        #region GetErrors()

        public List<MessageWithIgnored> GetErrors()
        {
            List<MessageWithIgnored> res = new List<MessageWithIgnored>();

            // With no steps and no exception, one aborted message is added; with an exception,
            // only the exception message added at the end appears.
            if (this.Results == null) {
                if (this.Exception == null)
                    res.Add(new MessageWithIgnored(_("Execution of script was aborted"), this.IgnoreErrors));
            } else {
                foreach (ExecuteStepResult stepResult in this.Results) {
                    // A null step, or a step without results, gives one aborted message and the
                    // remaining steps are still processed.
                    if (stepResult == null || stepResult.Results == null) {
                        res.Add(new MessageWithIgnored(_("Execution was aborted"), this.IgnoreErrors));
                        continue;
                    }

                    foreach (ExecuteStepActionResult stepActionResult in stepResult.Results) {
                        if (stepActionResult == null) {
                            res.Add(new MessageWithIgnored(_("Execution was aborted"),
                                this.IgnoreErrors || stepResult.IgnoreErrors));
                        } else {
                            // The three flags are combined, so for example a script with
                            // IgnoreErrors false and a step with IgnoreErrors true marks all of
                            // that step's messages ignored.
                            res.AddRange(stepActionResult.GetErrors(this.IgnoreErrors || stepResult.IgnoreErrors ||
                                                                    stepActionResult.IgnoreErrors));
                        }
                    }
                }
            }

            // Appended after all step messages, so it is always last when present.
            if (this.Exception != null)
                res.Add(new MessageWithIgnored(_("Execution produced following message: {0}", this.Exception.Message),
                    this.IgnoreErrors));

            return res;
        }

        #endregion

        #region GetDirtyTasks()

        public HashSet<string> GetDirtyTasks()
        {
            // The dirty tasks are the distinct ItemKeys of every action that ran, whatever its
            // outcome. Null steps, null step results and null action results are skipped.
            return Results?.Where(stepResult => stepResult?.Results != null).SelectMany(stepResult => stepResult.Results!
                .Where(stepActionResult => stepActionResult != null).SelectMany(stepActionResult => new string[1] {
                stepActionResult.ItemKey
            })).ToHashSet() ?? new HashSet<string>();
        }

        #endregion


        #region GetPendingTaskGuideScripts()

        public List<PendingTaskGuideScript> GetPendingTaskGuideScripts()
        {
            // Steps whose Results is null contribute nothing, and the scripts keep step and action
            // order.
            return (Results != null
                ? Results.SelectMany(esr => esr.Results != null ? esr.Results : new List<ExecuteStepActionResult>())
                    .SelectMany(esar => esar.GetPendingTaskGuideScripts()).ToList()
                : new List<PendingTaskGuideScript>())!;
        }

        #endregion
    }

    /// <summary>
    /// An error text with a flag telling callers whether the error is ignored; the flag only tells,
    /// it does not remove the message.
    /// </summary>
    public class MessageWithIgnored
    {
        public string Message { get; set; } = null!;
        public bool Ignored { get; set; }

        public MessageWithIgnored(string message, bool ignored)
        {
            this.Message = message;
            this.Ignored = ignored;
        }
    }

    /// <summary>
    /// A script still to be run for a case node, with the task that issued it and whether its
    /// context suppresses alerts.
    /// </summary>
    public class PendingTaskGuideScript
    {
        public long CaseNodeId { get; set; }
        public string ScriptName { get; set; } = null!;
        public string? IssuingTaskItemKey { get; set; }
        public bool IssuingContextSuppressesAlerts { get; set; }

        public PendingTaskGuideScript()
        {
        }

        public PendingTaskGuideScript(long caseNodeId, string scriptName, string? issuingTaskItemKey,
            bool issuingContextSuppressesAlerts)
        {
            CaseNodeId = caseNodeId;
            ScriptName = scriptName;
            IssuingTaskItemKey = issuingTaskItemKey;
            IssuingContextSuppressesAlerts = issuingContextSuppressesAlerts;
        }
    }
}
