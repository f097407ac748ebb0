/*
 * Execution choice for a matter: the Default path or ExecuteOne.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public enum ExecuteMatterActions
    {
        Default,
        ExecuteOne
    }
}
