/*
 * Binds a script import element from the task guide XML. It names the field a script reads or
 * writes, the mode, and an optional data source that supplies the value. Check validates the data
 * source first, then validates the field name inside that data source's record scope.
 * GetUsedFieldsInExpressions reports either the data source's identifiers or the bare field name.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using PrivaVia.F2.UIRules.TaskManagement;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.Product.F2.Common.TaskManagement.Utility;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public class ScriptImportDefinition : IScriptImportDefinition
    {
        public enum ImportType
        {
            Read,
            Write
        }
        [XmlAttribute("FieldName")]
        public string FieldName { get; set; }

        [XmlAttribute("ScriptName")]
        public string ScriptName { get; set; }

        [XmlAttribute("Mode")]
        public ImportType Mode { get; set; }

        [XmlIgnore]
        public bool IsWritable => Mode == ImportType.Write;

        [XmlElement("DataSource")]
        public DataSourceDefinition DataSource { get; set; }

        /// <summary>
        /// False both when DataSource is absent and when its Value is null or empty.
        /// </summary>
        [XmlIgnore] 
        public bool HasDataSource => !string.IsNullOrEmpty(this.DataSource?.Value);

        [XmlIgnore]
        public bool ImportForType => false;

        [XmlIgnore]
        string IScriptImportDefinition.DataSource => DataSource?.Value;

        public void Check(CheckArgs args, string taskTitle, string hereItIs)
        {
            DataSource?.CheckAsField(args);

            // The record type passed is null when DataSource is absent; FieldName must resolve to
            // the case reference type.
            args.CheckInRecordScope(a => FieldRefDefinition.CheckIsFieldWithExpectedType(FieldName,
                a, hereItIs, TaskManagementReferenceTypes.CaseReferenceType), DataSource?.RecordType);
        }

        public void GetUsedFieldsInExpressions(HashSet<IdentifierReference> fields, ITaskGuideEnvironment env)
        {
            // The two sources are exclusive: a data source keeps FieldName out of the used-field
            // set.
            if (DataSource != null)
                DataSource.GetReferencedIdentifiers(fields, env);
            else
                fields.Add(new IdentifierReference(FieldName));
        }
    }
}
