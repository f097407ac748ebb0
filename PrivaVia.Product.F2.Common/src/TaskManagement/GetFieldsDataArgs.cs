/*
 * Request arguments naming the case node whose fields data is wanted.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class GetFieldsDataArgs
    {
        public long CaseNodeId { get; set; }
    }
}
