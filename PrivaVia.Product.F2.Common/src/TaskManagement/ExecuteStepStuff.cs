/*
 * Action result types for the different kinds of step action: running a task, completing or
 * uncompleting a task, and an exception thrown during a step. Each subclass decides ActionFailed
 * from its own data, and IsOk lets ignored errors pass except where noted. GetErrors turns the
 * outcome into localized messages through the shared _ delegate. Each message is marked ignored
 * when the caller's flag or the instance's IgnoreErrors is set. GetPendingTaskGuideScripts passes
 * on scripts from the wrapped result, returning an empty list when there is nothing to pass on.
 */
using System.Xml.Serialization;
using PrivaVia.Database;
using PrivaVia.ErrorHandling;
using PrivaVia.Log;
using PrivaVia.Utility;
using Castle.Core.Internal;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    /// <summary>
    /// The common base that ExecuteStepResult and ExecuteTaskGuideScriptResult iterate over;
    /// ItemKey names the task an action ran on.
    /// </summary>
    public abstract class ExecuteStepActionResult
    {
        public abstract bool IsOk { get; }

        public abstract bool ActionFailed { get; }

        public string ItemKey { get; set; }
        public bool IgnoreErrors { get; set; }

        #region GetErrors()

        public abstract List<MessageWithIgnored> GetErrors(bool ignoreErrors);

        #endregion

        #region GetPendingTaskGuideScripts()

        public abstract List<PendingTaskGuideScript> GetPendingTaskGuideScripts();

        /// <summary>
        /// Returns an empty list rather than null when the source is null or returns null, so
        /// callers can chain SelectMany directly.
        /// </summary>
        protected List<PendingTaskGuideScript> GetPendingTaskGuideScriptsHelper(IHavePendingTaskGuideScripts? i)
        {
            List<PendingTaskGuideScript>? res = null;

            if (i != null) {
                res = i.GetPendingTaskGuideScripts();
            }

            return res ?? new List<PendingTaskGuideScript>();
        }

        #endregion

        /// <summary>
        /// Null and zero-element lists are both treated as "no errors".
        /// </summary>
        protected bool IsNullOrEmpty<T>(List<T>? a) => a == null || !a.Any();

        /// <summary>
        /// A format-and-localize delegate shared by all subclasses, called like a string.Format
        /// with the text followed by its arguments.
        /// </summary>
        protected static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
    }

    public class ExecuteExecuteTaskActionResult : ExecuteStepActionResult
    {
        public ExecuteTaskResult? Result { get; set; }

        public override bool IsOk => IgnoreErrors || !ActionFailed;

        /// <summary>
        /// Any status other than Ok counts as failed, including PartialOk. A null Result also
        /// fails.
        /// </summary>
        public override bool ActionFailed => Result is not { Status: ExecuteTaskResult.StatusType.Ok } ||
                                             !IsNullOrEmpty(Result.RelatedItemActionsResult?.Errors);

        #region GetErrors()

        public override List<MessageWithIgnored> GetErrors(bool ignoreErrors)
        {
            List<MessageWithIgnored> res = new List<MessageWithIgnored>();

            if (Result == null) {
                res.Add(new MessageWithIgnored(
                    _("Execution of task (internal name '{0}') was aborted", ItemKey),
                    ignoreErrors || IgnoreErrors));
            } else {
                // Only RequireMoreInfo adds a status message, with AdditionalInfo as its text;
                // other non-Ok statuses contribute only related-item messages.
                if (Result.Status == ExecuteTaskResult.StatusType.RequireMoreInfo)
                    res.Add(new MessageWithIgnored(
                        _("Execution of task (internal name '{0}') produced following message: {1}", ItemKey,
                            Result.AdditionalInfo),
                        ignoreErrors || IgnoreErrors));

                if (Result.RelatedItemActionsResult?.Errors != null) {
                    foreach (string msg in Result.RelatedItemActionsResult.Errors.SelectMany(r => r.Messages)) {
                        res.Add(new MessageWithIgnored(
                            _("Execution of task (internal name '{0}') produced following message: {1}", ItemKey, msg),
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

    public class ExecuteCompleteTaskActionResult : ExecuteStepActionResult
    {
        public CompleteTaskResult? Result { get; set; }

        /// <summary>
        /// Defaults to true, so messages say "Completing" unless a caller sets IsComplete to false
        /// for an uncomplete.
        /// </summary>
        private bool isComplete = true;

        public override bool IsOk => IgnoreErrors || !ActionFailed;

        /// <summary>
        /// Unlike task execution, no status is checked here: only a missing result or related-item
        /// errors count as failure.
        /// </summary>
        public override bool ActionFailed => Result == null ||
                                             !IsNullOrEmpty(Result.RelatedItemActionsResult?.Errors);

        public bool IsComplete { get => isComplete; set => isComplete = value; }

        #region GetErrors()

        public override List<MessageWithIgnored> GetErrors(bool ignoreErrors)
        {
            List<MessageWithIgnored> res = new List<MessageWithIgnored>();

            if (Result == null) {
                if (IsComplete) {
                    res.Add(new MessageWithIgnored(
                        _("Completing task (internal name '{0}') was aborted", ItemKey),
                        ignoreErrors || IgnoreErrors));
                } else {
                    res.Add(new MessageWithIgnored(
                        _("Uncompleting task (internal name '{0}') was aborted", ItemKey),
                        ignoreErrors || IgnoreErrors));
                }
            } else {
                if (Result.RelatedItemActionsResult?.Errors != null) {
                    foreach (string msg in Result.RelatedItemActionsResult.Errors.SelectMany(r => r.Messages)) {
                        if (IsComplete) {
                            res.Add(new MessageWithIgnored(
                                _("Completing task (internal name '{0}') produced following message: {1}", ItemKey,
                                    msg),
                                ignoreErrors || IgnoreErrors));
                        } else {
                            res.Add(new MessageWithIgnored(
                                _("Uncompleting task (internal name '{0}') produced following message: {1}", ItemKey,
                                    msg),
                                ignoreErrors || IgnoreErrors));
                        }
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

    public class ExceptionStepActionResult : ExecuteStepActionResult
    {
        public Exception? Exception;

        /// <summary>
        /// Requires IgnoreErrors and no hard error, so a hard error is never OK even when errors
        /// are ignored.
        /// </summary>
        public override bool IsOk => IgnoreErrors && !this.IsHardError();

        /// <summary>
        /// An exception result always counts as a failed action.
        /// </summary>
        public override bool ActionFailed => true;

        #region GetErrors()

        public override List<MessageWithIgnored> GetErrors(bool ignoreErrors)
        {
            List<MessageWithIgnored> res = new List<MessageWithIgnored>();

            // A single message is always produced; when Exception is null, the localized "<empty>"
            // text stands in for its message.
            res.Add(new MessageWithIgnored(
                _("Execution of task (internal name '{0}') produced following message: {1}", ItemKey,
                    (Exception == null ? _("<empty>") : Exception.Message)),
                ignoreErrors || IgnoreErrors));

            return res;
        }

        #endregion

        #region GetPendingTaskGuideScripts()

        public override List<PendingTaskGuideScript> GetPendingTaskGuideScripts()
        {
            return new List<PendingTaskGuideScript>();
        }

        #endregion

        public bool IsHardError() => IsHardError(this.Exception);

        /// <summary>
        /// A hard error is whatever ExceptionHasType reports for SqlDeadlockException on the given
        /// exception.
        /// </summary>
        public static bool IsHardError(Exception? ex) => ex.ExceptionHasType<SqlDeadlockException>();
    }
}
