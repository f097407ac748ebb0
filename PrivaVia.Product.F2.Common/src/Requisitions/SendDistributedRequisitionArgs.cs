/*
 * Decides whether a distributed requisition may be sent, returning the first failing rule as a
 * localized CanResult failure, or CanResult.Success when every check passes.
 */
using System.Diagnostics;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.Requisitions
{
    [DebuggerDisplay("Send Distributed Requisition [{" + nameof(RequisitionId) + "}]")]
    public class SendDistributedRequisitionArgs : SendRequisitionBaseArgs
    {
        public SendUpdateDistributedRequisitionArgs SendUpdateArgs { get; set; }
        public string ReceiverAuthorityName { get; set; }

        /// <summary>
        /// Checks run in a fixed order (locked dossier, closed, creating unit, receiver) and return
        /// at the first failure, so a locked dossier with no receiver reports only the lock.
        /// </summary>
        public CanResult CanSend(IDistributedRequisition req, bool dossierIsSent, bool dossierIsLocked)
        {
            if (dossierIsLocked)
                return CanResult.Failure(_("The requisition cannot be sent because the dossier is locked."));
            
            if (req.Assessed)
                return CanResult.Failure(_("The requisition cannot be sent because it has already been closed."));

            // The unit check applies only once the requisition exists; a requisition not yet
            // created can be sent by anyone who passes the other checks.
            if (req.Created)
            {
                // CreatedByUnitDocId is nullable here, and .Value is read only after Created is
                // true.
                if (!RequisitionSharedHelper.IsInUnit(req.CreatedByUnitDocId.Value))
                    return CanResult.Failure(_("You cannot send this requisition because you are not in the creating unit - only users in {0} can send the requisition", req.CreatedByUnitName));
            }

            // The receiver check runs after the unit check, so a user outside the creating unit
            // gets the unit message even when no receiver is set.
            if (!req.HasReceiver)
                return CanResult.Failure(_("The requisition cannot be sent because it does not have a receiver."));
            
            return CanResult.Success;
        }        
    }   
}
