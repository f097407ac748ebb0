/*
 * Carries the case node id for which a task guide has been loaded.
 */
using PrivaVia.Database;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class ExecuteOnTaskGuideLoadedArgs
    {
        public long CaseNodeId { get; set; }

        public ExecuteOnTaskGuideLoadedArgs()
        {
        }
    }
}
