/*
 * Auto-navigation target: none, the first active item, or the first active uncompleted item.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public enum AutoNavigateEnum
    {
        None,
        FirstActive,
        FirstActiveUncompleted
    }
}
