/*
 * Maps one script import row to the TaskGuideScriptImport table, copying field, script, mode and
 * data source from either of two import definition kinds, then linking it to its owning item
 * action.
 */
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions;
using PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    [Relation("TaskGuideScriptImport")]
    public class ScriptImport
    {
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public long Id { get; set; }

        public long ItemAction_Id { get; set; }
        public string FieldName { get; protected set; }
        public string ScriptName { get; protected set; }
        public ScriptImportDefinition.ImportType Mode { get; set; }
        public string DataSourceValue { get; protected set; }

        public ScriptImport()
        {
        }

        public ScriptImport(ScriptImportDefinition importDef)
        {
            FieldName = importDef.FieldName;
            ScriptName = importDef.ScriptName;
            Mode = importDef.Mode;
            // A definition without a data source leaves DataSourceValue null rather than throwing.
            DataSourceValue = importDef.DataSource?.Value;
        }

        public ScriptImport(F2ScriptCaseImportDefinition importDef)
        {
            FieldName = importDef.FieldName;
            ScriptName = importDef.ScriptName;
            Mode = importDef.Mode;
            // The F2 case import stores its record type in the same DataSourceValue column.
            DataSourceValue = importDef.RecordType;
        }

        /// <summary>
        /// Constructors leave ItemAction_Id at 0, so this must run before saving the row.
        /// </summary>
        public void RegisterForeignKeys(long itemAction_Id)
        {
            ItemAction_Id = itemAction_Id;
        }
    }
}
