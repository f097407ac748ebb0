/*
 * Sets the responsible party on a single case. The two-argument constructor fills both the node id
 * and the party, while the parameterless one leaves both unset.
 */
namespace PrivaVia.Product.F2.Common.Cases
{
    public class UpdateResponsibleArgs : BaseCaseArgs
    {
        public EsdhParty Responsible { get; set; }

        public UpdateResponsibleArgs()
        {

        }
        public UpdateResponsibleArgs(long nodeId, EsdhParty responsible)
        {
            this.CaseNodeId = nodeId;
            Responsible = responsible;
        }
    }
}
