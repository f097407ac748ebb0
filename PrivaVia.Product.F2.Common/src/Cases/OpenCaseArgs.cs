/*
 * Opens a single case; the parameterless constructor leaves CaseNodeId at zero.
 */
namespace PrivaVia.Product.F2.Common.Cases
{
    public class OpenCaseArgs : BaseCaseArgs
    {
        public OpenCaseArgs()
        {
            
        }

        public OpenCaseArgs(long nodeId)
        {
            this.CaseNodeId = nodeId;
        }
    }
}
