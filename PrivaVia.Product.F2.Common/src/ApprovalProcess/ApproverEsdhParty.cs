/*
 * An EsdhParty tied to an approver id and, optionally, an approver template id. It is built either
 * empty or from an existing party.
 */
using System;

namespace PrivaVia.Product.F2.Common.ApprovalProcess
{
    [Serializable]
    public class ApproverEsdhParty : EsdhParty
    {
        public long? ApproverTemplateId { get; set; }

        public long ApproverId { get; set; }

        public ApproverEsdhParty()
        {
            
        }

        public ApproverEsdhParty(EsdhParty esdhparty) : base(esdhparty)
        {
        }
    }
}
