/*
 * An abstract step contract with approvers, info recipients, a visibility profile and a sequence
 * number. It also provides a computed check that every approver slot is filled.
 */
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Database.Generic;

namespace PrivaVia.Product.F2.Common.ApprovalProcess
{
    [System.Serializable]
    public abstract class IApprovalStep
    {
        public abstract List<IApprover> StepApprovers { get; }

        public abstract List<IApprovalInfoRecipient> StepRecipients { get; }

        public abstract VisibilityProfile VisibilityProfile { get; set; }

        public abstract int SequenceNumber { get; set; }

        [Mapping(Field.Ignored)]
        public bool AllStepApproversHaveApprover
        {
            get
            {
                // An empty list gives false. Otherwise every entry must be non-null and report
                // HasApprover. For example, two entries where one is null gives false.
                return StepApprovers.Count > 0 && StepApprovers.All(a => a != null && a.HasApprover());
            }
        }
    }
}
