/*
 * Request arguments naming a guide, a case node and the group keys to fetch setup for.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class GetSetupGroupsArgs
    {
        public long GuideId { get; set; }
        public long CaseNodeId { get; set; }
        public string[] GroupKeys { get; set; }
    }
}
