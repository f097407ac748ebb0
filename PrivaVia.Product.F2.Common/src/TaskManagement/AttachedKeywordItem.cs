/*
 * Holds two abbreviations, a task guide key and a flag marking the item as a keyword.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement;

public class AttachedKeywordItem
{
    public string Abbreviation1 { get; set; }
    public string Abbreviation2 { get; set; }
    public string TaskGuideKey { get; set; }
    public bool IsKeyword { get; set; }
}
