/*
 * Request arguments pairing a guide id with a case node id for setup.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class GetSetupArgs
    {
        public long GuideId { get; set; }
        public long CaseNodeId { get; set; }
    }
}
