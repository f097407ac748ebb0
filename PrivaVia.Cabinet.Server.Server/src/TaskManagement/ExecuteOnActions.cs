/*
 * Execute is an alias of FormCreation, so both are 1; TaskComplete is 2 and TaskUncomplete is 5.
 */
namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    public enum ExecuteOnActions
    {
        None,
        FormCreation,
        Execute = FormCreation,
        TaskComplete,
        Save,
        WebPushAction,
        TaskUncomplete
    }
}
