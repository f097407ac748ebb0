/*
 * Identifies a meeting and its case when fetching tab header data.
 */
namespace PrivaVia.Product.F2.Common.F2Manager
{
    public class GetF2ManagerTabHeaderDataArgs
    {
        public long MeetingId { get; set; }
        public long CaseNodeId { get; set; }
    }
}
