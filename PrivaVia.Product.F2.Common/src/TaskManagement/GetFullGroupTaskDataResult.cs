/*
 * Result combining a fields data object and a setup object in one reply.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class GetFullGroupTaskDataResult
    {
        public FieldsDataDTO FieldsResult { get; set; }
        public SetupDTO SetupResult { get; set; }
    }
}
