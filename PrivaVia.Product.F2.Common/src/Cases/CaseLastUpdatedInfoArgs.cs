/*
 * Asks for the last update times of one case node.
 */
namespace PrivaVia.Product.F2.Common.Cases
{
    public class CaseLastUpdatedInfoArgs
    {
        public long CaseNodeId { get; set; }
    }
}
