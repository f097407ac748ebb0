namespace PrivaVia.Product.F2.Common.DataTemplates;

/// <summary>
/// Carries a data template field's index and its mandatory, read-only and hidden flags.
/// </summary>
public class DataTemplateItemArgs
{
    public bool IsMandatory { get; set; }

    public bool IsReadOnly { get; set; }

    public bool IsHidden { get; set; }

    public int FieldIndex { get; set; }
}
