/*
 * Request arguments pairing a task id with a case node id for matter task dossiers.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class GetMatterTaskDossiersArgs
    {
        public long TaskId { get; set; }
        public long CaseNodeId { get; set; }
    }
}
