/*
 * Identifies one case in a mass operation, together with the last-updated time the caller read for
 * that case.
 */
using System;

namespace PrivaVia.Product.F2.Common.Cases
{
    public class MassCaseOperationArgs : BaseCaseArgs
    {
        public DateTime PreviousVersionLastUpdated { get; set; }

        public MassCaseOperationArgs()
        {
            
        }

        public MassCaseOperationArgs(long nodeId, DateTime previousVersionLastUpdated)
        {
            this.CaseNodeId = nodeId;
            this.PreviousVersionLastUpdated = previousVersionLastUpdated;
        }
    }
}
