/*
 * Returns the sent requisition, the outcome for parties without access and the external e-mail
 * addresses of the receiver and contributors; the constructor makes the address list empty rather
 * than null.
 */
using System.Collections.Generic;
using PrivaVia.Product.F2.Common.DossierOperations;

namespace PrivaVia.Product.F2.Common.Requisitions
{
    public class SendRequisitionResult : IHasPartiesWithoutAccessResult
    {
        public RequisitionDTO RequisitionDTO { get; set; }        
        public PartiesWithoutAccessResult PartiesWithoutAccessResult { get; set; }

        public List<string> ReceiverAndContributorsExternalEmails { get; set; }

        public SendRequisitionResult()
        {
            ReceiverAndContributorsExternalEmails = new List<string>();
        }
    }
}
