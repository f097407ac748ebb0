/*
 * Carries a unit doc id, a flag for including sub-units and a template id as one request argument;
 * the public constructor copies all three unchecked.
 */
using System;

namespace PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval
{
    public sealed class AddAdministratorApprovalTemplateForUnitArgs
    {
        public int UnitDocId { get; set; }
        public bool IncludeSubUnits { get; set; }
        public long ApprovalProcessTemplateId { get; set; }

        /// <summary>
        /// Leaves both ids at zero and IncludeSubUnits false until a serializer sets them.
        /// </summary>
        [Obsolete("For serialization only!")]
        public AddAdministratorApprovalTemplateForUnitArgs() { }

        public AddAdministratorApprovalTemplateForUnitArgs(int unitDocId, bool includeSubUnits, long approvalProcessTemplateId)
        {
            UnitDocId = unitDocId;
            IncludeSubUnits = includeSubUnits;
            ApprovalProcessTemplateId = approvalProcessTemplateId;
        }
    }
}
