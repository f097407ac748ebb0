/*
 * Entity mapped to the CaseTemplate table, holding a template's title and audit stamps. The
 * creator and last editor are stored as staff ids, and their display names are read through SQL
 * subselects on [User] by StaffId. CaseTemplateHandler fills the audit fields, so the constructor
 * from design args sets none of them.
 */
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.CaseTemplates;

namespace PrivaVia.Cabinet.Server.Server.CaseTemplates;

[Relation("CaseTemplate")]
public class CaseTemplate
{
    [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
    public int Id { get; set; }
    
    public string? Title { get; set; }
    
    public DateTime Created { get; set; }
    
    public int CreatedBy { get; set; }
    
    [Mapping(Field.Derived, Sql = "select [User].docTitle from [User] where [User].StaffId = CaseTemplate.CreatedBy")]
    public string? CreatedByName { get; set; }
    
    public DateTime LastUpdated { get; set; }

    [Mapping(Field.Derived, Sql = "select [User].docTitle from [User] where [User].StaffId = CaseTemplate.LastUpdatedBy")]
    public string? LastUpdatedByName { get; set; }
    
    public int LastUpdatedBy { get; set; }

    public CaseTemplate() {}

    /// <summary>
    /// Id is copied only when the args carry one, so a new template keeps 0 and the auto-increment
    /// key is assigned on insert.
    /// </summary>
    public CaseTemplate(CaseTemplateDesignArgs args)
    {
        if (args.Id.HasValue) Id = args.Id.Value;
        Title = args.Title;
    }
}
