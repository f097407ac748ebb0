namespace PrivaVia.Product.F2.Common.TaskManagement;

/// <summary>
/// The documents of the matter that the task with ItemKey created.
/// </summary>
public class ItemKeyTaskDocumentDTO : TaskDocumentDTO
{
    public string ItemKey { get; set; }
}
