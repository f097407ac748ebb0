/*
 * Execution choice for self-service: the Default path or ExecuteOne.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public enum ExecuteSelfServiceActions
    {
        Default,
        ExecuteOne
    }
}
