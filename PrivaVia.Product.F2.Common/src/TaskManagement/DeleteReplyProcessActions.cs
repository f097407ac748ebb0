/*
 * Mode for deleting a reply process: the Default action or DeleteOne.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public enum DeleteReplyProcessActions
    {
        Default,
        DeleteOne,
    }
}
