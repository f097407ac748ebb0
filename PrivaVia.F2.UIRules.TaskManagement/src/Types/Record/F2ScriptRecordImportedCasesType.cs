/*
 * Exposes the cases imported into a record type as members. A member name must match an import
 * definition's script name in the environment's table for this record type. Its type is an
 * imported case type whose writability follows that import.
 */
using System.Linq;
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.TypeConstruction;
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.Record
{
    public class F2ScriptRecordImportedCasesType : Utility.Types.ExpressionType, ITypeMemberAccess
    {
        public string Name => "ImportedCases";
        public RecordType RecordType { get; }
        public F2ScriptTypeEnvironment TypeEnvironment { get; }

        public F2ScriptRecordImportedCasesType(RecordType recordType, F2ScriptTypeEnvironment typeEnvironment) : base(TypeId.Reference)
        {
            RecordType = recordType;
            TypeEnvironment = typeEnvironment;
        }

        /// <summary>
        /// The environment's table is indexed by record name; FirstOrDefault returns the first
        /// import with a matching script name, so a duplicate name resolves to the earlier entry,
        /// and it returns null if none matches.
        /// </summary>
        private IScriptImportDefinition GetImport(string member) =>
            TypeEnvironment.RecordTypeImportedCases[RecordType.Name]
                .FirstOrDefault(i => i.ScriptName == member);

        public bool MemberAccessible(string member)
        {
            return GetImport(member) != null;
        }

        public ExpressionType MemberType(string member)
        {
            // For an unknown member the import is null, so this still returns a read-only imported
            // case type rather than failing.
            return ExtendableTypeFactory.Value.Case(TypeEnvironment, GetImport(member)?.IsWritable ?? false, true);
        }
    }
}
