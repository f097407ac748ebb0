/*
 * Compares a requisition's deadline with the moment its answer was sent, it was executed, or its
 * answer approval was approved. Each public pair shares one protected difference (deadline minus
 * event time, null when either is missing) and either renders it as localized text or reports
 * whether the deadline was kept. All text goes through a localizer delegate set once in the static
 * constructor.
 */
using System;
using PrivaVia.Product.F2.Common.SharedServices;
using PrivaVia.Product.F2.Common.Requisitions;
using PrivaVia.Utility;
using PrivaVia.Product.F2.Common.ExternalMessage;
using PrivaVia.Product.F2.Common.Localization;
using PrivaVia.StringUtility;

namespace PrivaVia.Product.F2.Common.Requisitions
{
    public abstract class RequisitionSharedBusinessLogicBase
    {
        /// <summary>
        /// Shared by all instances and subclasses; FormatTimeSpan depends on it being assigned
        /// before its first call.
        /// </summary>
        protected static LocalizeFormatDelegate _;

        static RequisitionSharedBusinessLogicBase()
        {
            _ = FileLocalizer.Default.Localize;
        }

       public string  AnswerSentDeadlineDiff(IRequisitionDTO requisition)
        {
            return FormatTimeSpan(AnswerSentDeadlineDiffTimeSpan(requisition));
        }


        public bool AnswerSentDeadlineKept(IRequisitionDTO requisition)
        {
            return DeadlineKept(AnswerSentDeadlineDiffTimeSpan(requisition));
        }
        public string ExecutedDeadlineDiff(IRequisitionDTO requisition)
        {
            return FormatTimeSpan(ExecutedDeadlineDiffTimeSpan(requisition));
        }

        public bool ExecutedDeadlineKept(IRequisitionDTO requisition)
        {
            return DeadlineKept(ExecutedDeadlineDiffTimeSpan(requisition));
        }

        public string ApprovalApprovedDeadlineDiff(IRequisitionDTO requisition)
        {
            return FormatTimeSpan(ApprovalApprovedDeadlineDiffTimeSpan(requisition));
        }

        public bool ApprovalApprovedDeadlineKept(IRequisitionDTO requisition)
        {
            return DeadlineKept(ApprovalApprovedDeadlineDiffTimeSpan(requisition));
        }
        
        private bool DeadlineKept(TimeSpan? diff)
        { 
            // A zero difference, the event exactly at the deadline, counts as kept; a missing
            // deadline or event date counts as not kept.
            return diff != null && diff >= TimeSpan.Zero;
        }


        protected TimeSpan? AnswerSentDeadlineDiffTimeSpan(IRequisitionDTO requisition)
        {  
            if(!requisition.Deadline.HasValue || !requisition.AnswerSentDateTime.HasValue)
                return null;
            // Positive means the event came before the deadline. Example: deadline 10:00 and
            // answer sent 09:30 give +30 minutes.
            return requisition.Deadline.Value - requisition.AnswerSentDateTime.Value;
           
        }

        protected  TimeSpan? ExecutedDeadlineDiffTimeSpan(IRequisitionDTO requisition)
        {  
            if(!requisition.Deadline.HasValue || !requisition.ExecutedDate.HasValue)
                return null;
            return requisition.Deadline.Value - requisition.ExecutedDate.Value;
        }
        protected  TimeSpan? ApprovalApprovedDeadlineDiffTimeSpan(IRequisitionDTO requisition)
        {  
            if(!requisition.Deadline.HasValue || !requisition.ApprovalApprovedDateTime.HasValue)
                return null;
            return requisition.Deadline.Value - requisition.ApprovalApprovedDateTime.Value;
        }

        public static string FormatTimeSpan(TimeSpan? timeSpan)
        {
            if(!timeSpan.HasValue)
                return null;
            TimeSpan t = timeSpan.Value;

            // Exactly zero is labelled after deadline here, even though DeadlineKept treats zero
            // as kept.
            string status =  t.TotalSeconds>0?_("before deadline") :_("after deadline");

            // A negative TimeSpan has negative components, hence Math.Abs. Example: minus 1 day 2
            // hours 5 minutes gives Days -1, Hours -2, Minutes -5, printed as 1d 2h 5m after
            // deadline. Seconds are dropped, so under a minute prints 0m.
            if( (t.Days!=0)) return _("{0}d {1}h {2}m {3}", Math.Abs(t.Days), Math.Abs(t.Hours),  Math.Abs(t.Minutes), status);
            if( (t.Hours != 0)) return _("{0}h {1}m {2}", Math.Abs(t.Hours),  Math.Abs(t.Minutes), status);
            return _("{0}m {1}",  Math.Abs(t.Minutes), status);
        }

        public static string GetDefaultAnswerDossierTitle(string dossierTitle)
        {
            return PrivaVia.StringUtility.Utility.GenerateReplyMailSubject(dossierTitle, null); 
        }
    }
}
