namespace PrivaVia.Product.F2.Common.TaskManagement;

/// <summary>
/// The documents held by the document field DataFieldName.
/// </summary>
public class DataFieldTaskDocumentDTO : TaskDocumentDTO
{
    public string DataFieldName { get; set; }
}
