/*
 * Two record shapes over the same CaseTemplateUnit table. The plain one links a case template to a
 * unit reference. The conversion one also reads UnitDocId, which ToCaseTemplateUnit drops when it
 * copies the row.
 */
using PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server.CaseTemplates;

[Relation("CaseTemplateUnit")]
public class CaseTemplateUnit
{
    [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
    public int Id { get; set; }
    public int CaseTemplateId { get; set; }
    public string Reference { get; set; }
}

[Relation("CaseTemplateUnit")]
public class CaseTemplateUnitForConversion
{
    [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
    public int Id { get; set; }
    public int CaseTemplateId { get; set; }
    public int UnitDocId { get; set; }
    public string Reference { get; set; }

    public CaseTemplateUnit ToCaseTemplateUnit() =>
        new()
        {
            Id = Id,
            CaseTemplateId = CaseTemplateId,
            Reference = Reference
        };
}
