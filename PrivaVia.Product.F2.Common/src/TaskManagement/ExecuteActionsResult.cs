/*
 * Result types for one action within a step: one holds a plain list of error messages, the other
 * wraps the TaskActionResult of running an action inside a task. In both, ActionFailed is derived
 * from the stored data and IsOk is true when the instance ignores errors or the action did not
 * fail. GetErrors builds fresh message objects that carry an ignored flag, and callers pass a flag
 * that can only add to the instance's own. ExecuteDeleteReplyLinkResult reuses the message-list
 * behaviour unchanged.
 */
using System.Xml.Serialization;
using PrivaVia.Database;


namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class BaseExecuteStepActionResultWithErrorMessages : ExecuteStepActionResult
    {
        public List<MessageWithIgnored> Errors { get; set; } = new List<MessageWithIgnored>();

        public override bool IsOk => IgnoreErrors || !ActionFailed;

        /// <summary>
        /// GetErrors keeps every entry and only changes its flag, so any entry, even one already
        /// marked ignored, makes the action count as failed; IgnoreErrors only changes the outcome
        /// through IsOk.
        /// </summary>
        public override bool ActionFailed => GetErrors(IgnoreErrors).Any();

        #region GetErrors()

        /// <summary>
        /// Returns new copies and leaves Errors unchanged; a copy is ignored when the argument is
        /// true or the stored message was already ignored.
        /// </summary>
        public override List<MessageWithIgnored> GetErrors(bool ignoreErrors)
        {
            return Errors.Select(e =>
                new MessageWithIgnored(e.Message, ignoreErrors || e.Ignored)).ToList();
        }

        #endregion

        #region GetPendingTaskGuideScripts()

        public override List<PendingTaskGuideScript> GetPendingTaskGuideScripts()
        {
            return new List<PendingTaskGuideScript>();
        }

        #endregion
    }

    public class ExecuteActionTaskActionResult : ExecuteStepActionResult
    {
        public TaskActionResult? Result { get; set; }

        public string? Name { get; set; }

        public override bool IsOk => IgnoreErrors || !ActionFailed;

        /// <summary>
        /// Fails when Result is null or Success is false, or when related-item errors exist. For
        /// example, Success true with one related error entry still fails.
        /// </summary>
        public override bool ActionFailed => Result is not { Success: true } ||
                                             !IsNullOrEmpty(Result.RelatedItemActionsResult?.Errors);

        #region GetErrors()

        public override List<MessageWithIgnored> GetErrors(bool ignoreErrors)
        {
            List<MessageWithIgnored> res = new List<MessageWithIgnored>();

            // With no result at all, a single aborted message is reported that names the action
            // and the task.
            if (Result == null) {
                res.Add(new MessageWithIgnored(
                    _("Execution of action (internal name '{0}') in task (internal name '{1}') was aborted", Name,
                        ItemKey),
                    ignoreErrors || IgnoreErrors));
            } else {
                // A failed result whose Message is null adds no line of its own here.
                if (!Result.Success && Result.Message != null) {
                    res.Add(new MessageWithIgnored(
                        _(
                            "Execution of action (internal name '{0}') in task (internal name '{1}') produced following message: {2}",
                            Name,
                            ItemKey, Result.Message),
                        ignoreErrors || IgnoreErrors));
                }

                if (Result.RelatedItemActionsResult?.Errors != null) {
                    // Each message of each related error entry becomes a separate line, so one
                    // entry with three messages yields three lines.
                    foreach (string msg in Result.RelatedItemActionsResult.Errors.SelectMany(r => r.Messages)) {
                        res.Add(new MessageWithIgnored(
                            _(
                                "Execution of action (internal name '{0}') in task (internal name '{1}') produced following message: {2}",
                                Name, ItemKey, msg),
                            ignoreErrors || IgnoreErrors));
                    }
                }
            }


            return res;
        }

        #endregion

        #region GetPendingTaskGuideScripts()

        public override List<PendingTaskGuideScript> GetPendingTaskGuideScripts()
        {
            return GetPendingTaskGuideScriptsHelper(Result);
        }

        #endregion
    }

    /// <summary>
    /// Has no members of its own and behaves exactly like the error-list base.
    /// </summary>
    public class
        ExecuteDeleteReplyLinkResult : BaseExecuteStepActionResultWithErrorMessages
    {
    }
}
