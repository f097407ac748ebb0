/*
 * Request arguments naming a case node by CaseNodeId, which defaults to zero.
 */
namespace PrivaVia.Product.F2.Common.Navigation
{
    public class GetNavigationCaseArgs
    {
        public long CaseNodeId { get; set; }

        public GetNavigationCaseArgs()
        {

        }

    }
}
