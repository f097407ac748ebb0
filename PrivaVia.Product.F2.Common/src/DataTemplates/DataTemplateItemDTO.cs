namespace PrivaVia.Product.F2.Common.DataTemplates;

/// <summary>
/// Returns a data template field's index and flags, plus whether its label is hidden.
/// </summary>
public class DataTemplateItemDTO
{
    public bool IsMandatory { get; set; }

    public bool IsReadOnly { get; set; }

    public bool IsHidden { get; set; }

    public int FieldIndex { get; set; }

    public bool HideLabel { get; set; }
}
