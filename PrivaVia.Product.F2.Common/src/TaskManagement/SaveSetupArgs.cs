
/*
 * Requests a setup save: active states per group for one guide, with a lock key and a case node.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class SaveSetupArgs
    {
        public long GuideId { get; set; }
        public SaveGroupArgs[] Groups { get; set; }
        public string LockKey { get; set; }

        public long CaseNodeId { get; set; }
    }

}
