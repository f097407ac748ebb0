/*
 * Transfer object for a variable. A null or empty Name counts as unnamed, and anonymous-unnamed
 * needs both the IsAnonymous flag and no name.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement;

public class VarDTO
{
    public bool IsVariant { get; set; }

    public string Name { get; set; }

    public string Type { get; set; }

    public string Value { get; set; }

    public string Title { get; set; }

    public string RecordType { get; set; }

    public bool IsAnonymous { get; set; }

    public bool Saved { get; set; }

    public bool IsUnnamed() => string.IsNullOrEmpty(Name);

    public bool IsAnonymousUnnamed() => IsAnonymous && IsUnnamed();
}
