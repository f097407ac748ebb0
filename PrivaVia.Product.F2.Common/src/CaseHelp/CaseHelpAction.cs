/*
 * Pairs a case-help action type with the changes to apply, created through Skip or ExecuteChanges;
 * Skip leaves Changes null.
 */
using System;

namespace PrivaVia.Product.F2.Common.CaseHelp
{
    public class CaseHelpAction
    {
        public CasehelpActionType ActionType { get; set; }

        public AppliedCaseHelpChanges Changes { get; set; }

        /// <summary>
        /// A new instance on every read, so callers never share one object.
        /// </summary>
        public static CaseHelpAction Skip => new CaseHelpAction(CasehelpActionType.Skip);

        public static CaseHelpAction ExecuteChanges(AppliedCaseHelpChanges changes) =>
            new CaseHelpAction(changes);

        [Obsolete("For serialization only")]
        public CaseHelpAction()
        {
        }

        private CaseHelpAction(CasehelpActionType actionType)
        {
            ActionType = actionType;
        }

        private CaseHelpAction(AppliedCaseHelpChanges changes) : this(CasehelpActionType.Execute) => Changes = changes;
    }
}
