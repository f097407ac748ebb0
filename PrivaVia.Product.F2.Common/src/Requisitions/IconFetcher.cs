/*
 * Turns a requisition's status and deadlines into an icon state, an icon resource path and a
 * tooltip text. FetchRequisitionIcon checks finished statuses first and then places the deadline
 * in a band relative to now, preferring the internal deadline. The short
 * FetchRequisitionIconFileName overload computes that icon and passes it to the full overload,
 * which builds the path. RequisitionToolTip uses the same deadline preference and seven-day
 * window, and resolves a date humanizer from the container to format the deadline.
 */
using PrivaVia.Castle;
using PrivaVia.StringUtility;
using PrivaVia.Utility;
using System;

namespace PrivaVia.Product.F2.Common.Requisitions
{
    public static class IconFetcher
    {
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        /// <summary>
        /// Retracted wins over all others, then Assessed or Approved, Executed and Rejected; only
        /// open statuses reach the deadline bands.
        /// </summary>
        public static RequisitionIcon FetchRequisitionIcon(RequisitionStatusTypes status, DateTime? deadline,
           DateTime? internalDeadline,
           DateTime now)
        {
            // When an internal deadline is set it replaces the regular one for every band check
            // below.
            deadline = internalDeadline ?? deadline;

            if (status == RequisitionStatusTypes.Retracted)
                return RequisitionIcon.Retracted;
            //We're using every possible way to say it's done here
            if (status == RequisitionStatusTypes.Assessed || status == RequisitionStatusTypes.Approved)
                return RequisitionIcon.Assessed;
            if (status == RequisitionStatusTypes.Executed)
                return RequisitionIcon.Executed;
            if (status == RequisitionStatusTypes.Rejected)
                return RequisitionIcon.Rejected;

            // No deadline counts as on time. A deadline exactly seven days after now is not later
            // than now.AddDays(7), so it is Urgent; one minute later makes it OnTime.
            if (!deadline.HasValue || deadline.Value > now.AddDays(7))
                return status == RequisitionStatusTypes.EditedAfterSent ? RequisitionIcon.OnTimeEdited : RequisitionIcon.OnTime;
            // A deadline equal to now is not later than now, so it falls through to overdue.
            if (deadline.Value > now)
                return status == RequisitionStatusTypes.EditedAfterSent ? RequisitionIcon.UrgentEdited : RequisitionIcon.Urgent;

            return status == RequisitionStatusTypes.EditedAfterSent ? RequisitionIcon.OverdueEdited : RequisitionIcon.Overdue;
        }

        /// <summary>
        /// Builds the tooltip from the creator, the effective deadline band, the receiver and the
        /// description converted to plain text.
        /// </summary>
        public static string RequisitionToolTip(IHandleRequisitionTooltip args, DateTime now)
        {
            string str;
            var deadline = args.RequisitionInternalDeadline ?? args.RequisitionDeadline;
            // Records whether the internal deadline is the one in use, which only changes the
            // wording of the message.
            var internalDeadline = args.RequisitionInternalDeadline != null;

            var humanizer = ObjectContainer.PrivaViaInstance.Resolve<IClientDateTimeHumanizer>();
            var deadlineString = humanizer.ToDefaultDateAndTime(deadline, false);

            // Lifted comparisons with a null deadline return false, so a missing deadline skips
            // the first three branches and reaches the no-deadline text.
            if (deadline > now.AddDays(7))
                str = internalDeadline 
                    ? _("The dossier has a requistion created by '{0}' with an internal deadline at {1}.", args.RequisitionCreatedByName, deadlineString) 
                    : _("The dossier has a requistion created by '{0}' with a deadline at {1}.", args.RequisitionCreatedByName, deadlineString);
            else if (deadline > now)
                str = internalDeadline ? _("The dossier has a requistion created by '{0}' with an internal deadline expiring within the next week. The requisition expires at {1}.", args.RequisitionCreatedByName, deadlineString) :
                   _("The dossier has a requistion created by '{0}' with a deadline expiring within the next week. The requisition expires at {1}.", args.RequisitionCreatedByName, deadlineString);
            else if (deadline != null)
                str = internalDeadline ? _("The dossier has a requistion created by '{0}' with an internal deadline that expired at {1}.", args.RequisitionCreatedByName, deadlineString) : _("The dossier has a requistion created by '{0}' with a deadline that expired at {1}.", args.RequisitionCreatedByName, deadlineString);
            else
                str = _("The dossier has a requistion created by '{0}' without a deadline.", args.RequisitionCreatedByName);


            // The receiver sentence is added after a space only when a receiver name is present.
            if (!string.IsNullOrEmpty(args.RequisitionReceiverName))
                str += " "+_("The receiver is '{0}'.", args.RequisitionReceiverName);

            // The description goes on a new line after its HTML is converted to text.
            if (!string.IsNullOrEmpty(args.RequisitionDescription))
                str += "\n" + HtmlTagCleaner.ConvertHTML2Text(args.RequisitionDescription);
            return str;
        }

        /// <summary>
        /// Convenience overload: computes the icon itself, with a default size of 16.
        /// </summary>
        public static string FetchRequisitionIconFileName(RequisitionStatusTypes status,
            DateTime? deadline, DateTime? internalDeadline, DateTime now, int size = 16)
        {
            return FetchRequisitionIconFileName(
                status, FetchRequisitionIcon(status, deadline, internalDeadline, now),
                deadline, internalDeadline, now, size);
        }

        public static string FetchRequisitionIconFileName(RequisitionStatusTypes status, RequisitionIcon requisitionIcon,
            DateTime? deadline, DateTime? internalDeadline, DateTime now, int size)
        {
            var name = "Icons/";
            // States without a case, such as Rejected, fall to the default and get the red prefix.
            switch (requisitionIcon)
            {
                case RequisitionIcon.Retracted:
                    name += "RequisitionCancelled_";
                    break;
                case RequisitionIcon.Assessed:
                    name += "RequisitionFinal_";
                    break;
                case RequisitionIcon.Executed:
                    name += "RequisitionDone_";
                    break;
                case RequisitionIcon.Overdue:
                    name += "RequisitionRed_";
                    break;
                case RequisitionIcon.OverdueEdited:
                    name += "RequisitionChangesRed_";
                    break;
                case RequisitionIcon.Urgent:
                    name += "RequisitionYellow_";
                    break;
                case RequisitionIcon.UrgentEdited:
                    name += "RequisitionChangesYellow_";
                    break;
                case RequisitionIcon.OnTime:
                    name += "RequisitionGreen_";
                    break;
                case RequisitionIcon.OnTimeEdited:
                    name += "RequisitionChangesGreen_";
                    break;
                default:
                    name += "RequisitionRed_";
                    break;
            }

            // Only sizes 48 and 16 use the state prefix, so OnTimeEdited at 48 gives
            // "Icons/RequisitionChangesGreen_48x48.png". Sizes 32 and 24 return one fixed
            // requisition resource for every state, and any other size gets the 16x16 file.
            switch (size)
            {
                case 48:
                    return name + "48x48.png";
                case 32:
                    return "Icons.Requisition.Requisition_32x32.png";
                case 24:
                    return "Icons.Requisition.Requisition_24x24.png";
                default:
                    return name + "16x16.png";
            }
        }
    }
}
