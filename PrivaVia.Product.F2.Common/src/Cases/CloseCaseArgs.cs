/*
 * Closes a single case; the parameterless constructor leaves CaseNodeId at zero.
 */
namespace PrivaVia.Product.F2.Common.Cases
{
    public class CloseCaseArgs : BaseCaseArgs
    {
        public CloseCaseArgs()
        {
            
        }

        public CloseCaseArgs(long nodeId)
        {
            this.CaseNodeId = nodeId;
        }
    }
}
