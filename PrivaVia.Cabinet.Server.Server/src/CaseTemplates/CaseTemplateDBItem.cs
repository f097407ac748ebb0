/*
 * Entity mapped to CaseTemplateItem: one field of a case template, linked by CaseTemplateId, with
 * flags and a position. SelectedItems is derived, so it is not a column of this table and the
 * constructor leaves it unset.
 */
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.CaseTemplates;

namespace PrivaVia.Cabinet.Server.Server.CaseTemplates;

[Relation("CaseTemplateItem")]
public class CaseTemplateDBItem
{
    [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
    public int Id { get; set; }
    
    public int CaseTemplateId { get; set; }
    
    public DataTemplateItem Type { get; set; }
    
    public bool IsMandatory { get; set; }
    
    public bool IsReadOnly { get; set; }
    
    public bool IsHidden { get; set; }
    
    public int FieldIndex { get; set; }
    
    [Mapping(Field.Derived)]
    public List<string> SelectedItems { get; set; }

    public CaseTemplateDBItem() {}

    public CaseTemplateDBItem(int caseTemplateId, CaseTemplateDesignItemArgs itemArgs)
    {
        CaseTemplateId = caseTemplateId;
        // The design-side type is converted to the stored DataTemplateItem through
        // ToCaseTemplateItem.
        Type = itemArgs.Type.ToCaseTemplateItem();
        IsMandatory = itemArgs.IsMandatory;
        IsReadOnly = itemArgs.IsReadOnly;
        IsHidden = itemArgs.IsHidden;
        FieldIndex = itemArgs.FieldIndex;
    }
}
