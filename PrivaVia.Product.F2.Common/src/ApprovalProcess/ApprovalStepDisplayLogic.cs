/*
 * Turns approval process and approver state into localized status texts and date texts for
 * display. Each date-text method first asks its matching date method whether a date should be
 * shown. It then formats the date as a weekday plus day, month and time in the current culture and
 * upper-cases the first letter. Status texts come either from localized literals or from the
 * ApprovalStatus enum description.
 */
using System;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.ApprovalProcess
{
    public class ApprovalStepDisplayLogic
    {
        /// <summary>
        /// Bound once to the default localizer. As the impersonation case shows, it also accepts
        /// format arguments the way string.Format does.
        /// </summary>
        private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        public static string GetResponsibleStatusText(ApprovalProcessDTO processDTO, ApprovalActorDTO responsibleDTO)
        {
            // A process without a StartDate reads as not started, even when responsibleDTO is
            // null. A null processDTO skips this check.
            if (processDTO != null && !processDTO.StartDate.HasValue)
                return _("Approval process has not yet been started");

            // A null responsible gives null. Every status except Revising gives the generic
            // started text, and Revising shows the enum description instead.
            return responsibleDTO == null ? null : responsibleDTO.ApprovalStatus != ApprovalStatus.Revising ? _("Approval process started") :
                StringUtility.Utility.ToUpperFirst(EnumLocalizer.GetEnumDescription(typeof(ApprovalStatus), responsibleDTO.ApprovalStatus));
        }

        public static string GetResponsibleStatusDateText(ApprovalProcessDTO processDTO, ApprovalActorDTO responsibleDTO)
        {
            var date = GetResponsibleStatusDate(processDTO, responsibleDTO);
            return date != null ? StringUtility.Utility.ToUpperFirst(string.Format("{0:dddd}, {0:d MMM H:mm}", date)) : null;
        }

        public static DateTime? GetResponsibleStatusDate(ApprovalProcessDTO processDTO, ApprovalActorDTO responsibleDTO)
        {
            // Unlike the status text, this reads responsibleDTO without a null check, so callers
            // must pass a responsible. A null process yields null through the ?. operator.
            return responsibleDTO.ApprovalStatus != ApprovalStatus.Revising ? processDTO?.StartDate : null;
        }

        public static string GetStatusText(bool isCurrentStep, bool stepIsStarted, ApprovalStatus approverStatus, string approver, string impersonatingName)
        {
            // A step that has not started shows no status at all, whatever the approver's state.
            if (!stepIsStarted) return null;

            switch (approverStatus)
            {
                // The three waiting states read as "Current approver" only on the current step. On
                // other steps they fall through to the enum description.
                case ApprovalStatus.None when isCurrentStep:
                case ApprovalStatus.PendingReview when isCurrentStep:
                case ApprovalStatus.ApprovalSuspended when isCurrentStep:
                    return _("Current approver");
                // Impersonated approval. For example, Approved with approver A and
                // impersonatingName B gives the Approved description followed by "by B on behalf
                // of A".
                case ApprovalStatus.Approved when approver != null && impersonatingName != null:
                    return _("{0} by {1} on behalf of {2}", StringUtility.Utility.ToUpperFirst(EnumLocalizer.GetEnumDescription(typeof(ApprovalStatus), approverStatus)), impersonatingName, approver);
                default:
                    return StringUtility.Utility.ToUpperFirst(EnumLocalizer.GetEnumDescription(typeof(ApprovalStatus), approverStatus));
            }
        }

        public static string GetStatusDateText(bool isCurrentStep, bool stepIsStarted, ApprovalStatus approverStatus, DateTime? approverDecisionDate)
        {
            var date = GetStatusDate(isCurrentStep, stepIsStarted, approverStatus, approverDecisionDate);
            // A non-null result from GetStatusDate is always approverDecisionDate itself, so
            // formatting approverDecisionDate directly shows the same value.
            return date != null ? StringUtility.Utility.ToUpperFirst(string.Format("{0:dddd}, {0:d MMM H:mm}", approverDecisionDate)) : null;
        }

        public static DateTime? GetStatusDate(bool isCurrentStep, bool stepIsStarted, ApprovalStatus approverStatus, DateTime? approverDecisionDate)
        {
            // Hides the date in the same cases where GetStatusText shows "Current approver" or
            // nothing: waiting states on the current step, and steps that have not started.
            return ((approverStatus == ApprovalStatus.None ||
                    approverStatus == ApprovalStatus.PendingReview ||
                    approverStatus == ApprovalStatus.ApprovalSuspended) && isCurrentStep)
                    || stepIsStarted == false
                    ? null
                    : approverDecisionDate;
        }

        public static string GetCommentText(string approverCommentText)
        {
            // Text longer than 9600 characters is cut to its first 9600. Null and shorter strings
            // are returned unchanged.
            return approverCommentText != null && approverCommentText.Length > 9600
                ? approverCommentText.Substring(0, 9600)
                : approverCommentText;
        }
    }
}
