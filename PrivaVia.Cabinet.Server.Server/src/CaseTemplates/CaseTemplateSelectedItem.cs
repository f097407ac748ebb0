/*
 * Entity mapped to CaseTemplateSelectedItem: one reference string chosen for a template item,
 * joined by CaseTemplateItemId. GetValidCaseTemplateTitles matches Reference against
 * IdentityReference.
 */
using PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server.CaseTemplates;

[Relation("CaseTemplateSelectedItem")]
public class CaseTemplateSelectedItem
{
    [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
    public int Id { get; set; }
    
    public int CaseTemplateItemId { get; set; }
    
    public string Reference { get; set; }
}
