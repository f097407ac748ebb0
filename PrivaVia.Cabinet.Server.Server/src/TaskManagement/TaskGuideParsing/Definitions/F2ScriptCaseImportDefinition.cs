using System.Collections.Generic;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Utility;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.TaskManagement;
#if !SILVERLIGHT && !NG
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
#else
using PrivaVia.F2.UIRules.TaskManagement;
#endif
namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public class F2ScriptCaseImportDefinition : IScriptImportDefinition
    {
        [System.Xml.Serialization.XmlAttribute("FieldName")]
        public string FieldName { get; set; }

        [System.Xml.Serialization.XmlAttribute("ScriptName")]
        public string ScriptName { get; set; }

        [System.Xml.Serialization.XmlAttribute("Mode")]
        public ScriptImportDefinition.ImportType Mode { get; set; } = ScriptImportDefinition.ImportType.Read;

        [System.Xml.Serialization.XmlIgnore]
        public bool IsWritable { get => Mode == ScriptImportDefinition.ImportType.Write; }





        [System.Xml.Serialization.XmlAttribute("RecordType")]
        public string RecordType { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public bool HasDataSource { get => !string.IsNullOrEmpty(this.RecordType); }

        [System.Xml.Serialization.XmlIgnore]
        public bool ImportForType { get => true; }

        [System.Xml.Serialization.XmlIgnore]
        string IScriptImportDefinition.DataSource { get => RecordType; }

        public void Check(CheckArgs args, string taskTitle, string hereItIs)
        {
            if (!string.IsNullOrEmpty(this.RecordType))
            {
                var recordType = args.FieldDefinitions.GetRecordType(this.RecordType);
                if (recordType == null)
                    args.Errors.Add(new CheckError($"'{this.RecordType}' in '{hereItIs}' was not a known record type."));
                args.CheckInRecordScope(args => FieldRefDefinition.CheckIsFieldWithExpectedType(this.FieldName, args, hereItIs, TaskManagementReferenceTypes.CaseReferenceType, true, false, true), recordType);
            }
        }



        public void GetUsedFieldsInExpressions(HashSet<IdentifierReference> fields, ITaskGuideEnvironment env)
        {
            if (!HasDataSource)
                fields.Add(new IdentifierReference(this.FieldName));
        }
    }




}
