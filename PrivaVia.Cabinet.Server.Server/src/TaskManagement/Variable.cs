/*
 * Represents one task guide variable stored in the TaskGuideVariable relation: its name, type,
 * value, title, optional record type, and anonymous and saved flags.
 */
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.Product.F2.Common.Variants;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Cabinet.Server.Server.Variants;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement;

[Relation("TaskGuideVariable")]
public class Variable
{
    /// <summary>
    /// Marked in the mapping as an auto-incremented primary key, and no constructor sets it.
    /// </summary>
    [Mapping(PrimaryKeyAutoIncrement = true)]
    public long Id { get; protected set; }

    public long TaskGuide_Id { get; protected set; }

    public string Name { get; protected set; }

    public string Type { get; protected set; }

    public string Value { get; protected set; }

    public string Title { get; protected set; }

    public string RecordType { get; protected set; }

    public bool IsAnonymous { get; protected set; }

    public bool Saved { get; protected set; }

    public Variable()
    {
        
    }

    /// <summary>
    /// Delegates to the full constructor with a null RecordType.
    /// </summary>
    public Variable(string name, string type, string value, string title, bool isAnonymous, bool saved)
        : this(name, type, value, title, null, isAnonymous, saved)
    {
        
    }

    public Variable(string name, string type, string value, string title, string? recordType, bool isAnonymous, bool saved)
    {
        Name = name;
        Type = type;
        Value = value;
        Title = title;
        RecordType = recordType;
        IsAnonymous = isAnonymous;
        Saved = saved;
    }

    /// <summary>
    /// The constructors leave TaskGuide_Id at 0, and this method assigns the owning task guide's
    /// id.
    /// </summary>
    public void RegisterForeignKeys(long taskGuideId)
    {
        TaskGuide_Id = taskGuideId;
    }
}
