/*
 * Pairs a field-data save result with a setup snapshot.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class SaveGroupTaskResult
    {
        public SaveFieldDataAndExecuteResult FieldsResult { get; set; }
        public SetupDTO SetupResult { get; set; }
    }
}
