/*
 * Names the case, by node id, whose parties are requested.
 */
namespace PrivaVia.Product.F2.Common.Cases
{
    public class GetCaseAndDossierPartiesArgs
    {
        public long CaseNodeId { get; set; }
    }
}
