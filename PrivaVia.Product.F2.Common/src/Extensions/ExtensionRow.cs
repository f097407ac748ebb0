using System;
using System.Linq;

namespace PrivaVia.Product.F2.Common.Extensions;

/// <summary>
/// A row of an extension list: a record with its own id, the list's name and its position in it.
/// </summary>
public class ExtensionRow : ExtensionRecord
{
    public Guid Id { get; set; }

    public string Name { get; set; }

    public int Position { get; set; }

    public DateTime LastUpdated { get; set; }

    public ExtensionRow()
    {
    }

    public ExtensionRow(Guid id)
    {
        Id = id;
    }

    public ExtensionRow(ExtensionRowXmlModel xmlModel, DateTime lastUpdated, int position, string name) : base(xmlModel)
    {
        Id = xmlModel.Id;
        LastUpdated = lastUpdated;
        Position = position;
        Name = name;
    }

    public new ExtensionRowXmlModel GetXmlModel()
    {
        return new ExtensionRowXmlModel(GetFields().ToList(), GetLists().ToList(), Id);
    }

    /// <summary>
    /// An empty row with the same id, list name and position.
    /// </summary>
    public new ExtensionRow ShallowCopy()
    {
        return new ExtensionRow(Id) { Name = Name, Position = Position, LastUpdated = LastUpdated };
    }

    public new ExtensionRow FullCopy()
    {
        var result = ShallowCopy();
        result.Fields = GetFields().Select(f => new ExtensionField(f)).ToList();
        result.Lists = GetLists().ToList();
        return result;
    }

    /// <summary>
    /// A full copy under a new id, as a row of the named list.
    /// </summary>
    public ExtensionRow CopyForList(string listName)
    {
        var result = FullCopy();
        result.Id = Guid.NewGuid();
        result.Name = listName;
        return result;
    }
}
