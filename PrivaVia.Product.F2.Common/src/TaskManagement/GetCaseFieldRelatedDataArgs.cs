/*
 * Request arguments naming a case node, plus a flag that asks for lists too.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class GetCaseFieldRelatedDataArgs
    {
        public long CaseNodeId { get; set; }
        public bool IncludeLists { get; set; }
    }
}
