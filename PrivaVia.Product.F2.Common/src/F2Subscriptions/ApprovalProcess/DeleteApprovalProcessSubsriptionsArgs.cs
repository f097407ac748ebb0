/*
 * Carries the ids of the approval-process subscriptions to delete in one request.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.F2Subscriptions.ApprovalProcess
{
    public class DeleteApprovalProcessSubsriptionsArgs
    {
        public List<long> Ids { get; set; }
    }
}
