/*
 * Read-only bundle of field schema: arrays of enumerations, sets, records, lists, case references
 * and field declarations, all of them nested FieldsDataDTO types, plus one ExtensionRecordDTO
 * holding data.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public interface IFieldDefinitions
    {
        FieldsDataDTO.Enumeration[] Enumerations { get; }

        FieldsDataDTO.Set[] Sets { get; }

        FieldsDataDTO.Record[] Records { get; }

        FieldsDataDTO.List[] Lists { get; }

        FieldsDataDTO.CaseReferenceInfo[] CaseReferences { get; }

        FieldsDataDTO.FieldDeclaration[] FieldDeclarations { get; }

        PrivaVia.Product.F2.Common.Extensions.ExtensionRecordDTO Data { get; }
    }
}
