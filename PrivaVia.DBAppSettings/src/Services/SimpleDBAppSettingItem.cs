/*
 * Maps rows of the DBAppSettingItem relation so that SelectSetting can pick one by TargetKey.
 */
using PrivaVia.Database.Generic;

namespace PrivaVia.DBAppSettings.Services;

[Relation("DBAppSettingItem")]
public class SimpleDBAppSettingItem : IGotTargetKey
{
    [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
    public int Id { get; set; }
    public string Name { get; set; }
    public string Value { get; set; }
    /// <summary>
    /// Null marks a universal setting, chosen only when no more specific key matches.
    /// </summary>
    public string? TargetKey { get; set; }

    public override string ToString() => Name;
}
