/*
 * Action taken when an item is activated: open a document or matter, do nothing, or send.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public enum ItemActivationType
    {
        OpenDocument,
        OpenMatter,
        None,
        Send,
    }
}
