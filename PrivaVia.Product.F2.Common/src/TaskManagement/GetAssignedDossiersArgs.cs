/*
 * Request arguments pairing a task id with a case node id for assigned dossiers.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class GetAssignedDossiersArgs
    {
        public long TaskId { get; set; }
        public long CaseNodeId { get; set; }
    }
}
