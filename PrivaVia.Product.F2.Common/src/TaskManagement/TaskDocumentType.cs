/*
 * Source kind of a task document: data field, template or item key.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public enum TaskDocumentType
    {
        DataField,
        Template,
        ItemKey
    }
}
