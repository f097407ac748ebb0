/*
 * Describes one script import: its field and script names, flags for writability and type import,
 * and an optional data source.
 */
namespace PrivaVia.F2.UIRules.TaskManagement;

public interface IScriptImportDefinition
{
    string FieldName { get; }
    string ScriptName { get; }
    bool IsWritable { get; }
    bool ImportForType { get; }
    bool HasDataSource { get; }
    string DataSource { get; }
}
