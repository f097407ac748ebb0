/*
 * Stores one criterion of a distribution list, pointing to a criteria document by id. Flags on the
 * criterion widen or narrow who is included.
 */
namespace PrivaVia.Product.F2.Common
{ 
  using PrivaVia.Database.Generic;

  /// <summary>
  /// This class corresponds to database table DistributionListCriteria.
  /// </summary>
  [Relation("DistributionListCriteria")]
  public class DistributionListCriteria : GenericBase
  {
    /// <summary>
    /// Auto-incremented primary key mapped to column "Id". It is marked so that it is not shown as
    /// a UI property.
    /// </summary>
    [PrivaVia.Utility.NonUIProperty]
    [Mapping(Field.PrimaryKey, ColumnName = "Id", PrimaryKeyAutoIncrement = true)]
    public int Id { get; set; }

    public int DistributionListId { get; set; }
    
    public int CriteriaDocId { get; set; }
    
    public bool IncludeEmployees { get; set; }

    public bool IncludeSubOrganizations { get; set; }

    public bool ExcludeSubOrganizationMailBoxes { get; set; }

    /// <summary>
    /// Nullable, so a criterion can exist without a role type.
    /// </summary>
    public int? RoleType { get; set; }

    #region === Constructors ===

    public DistributionListCriteria()
    {
    }

    /// <summary>
    /// Copy constructor. The field copying is left to CopyAll from the GenericBase base class.
    /// </summary>
    public DistributionListCriteria(DistributionListCriteria copyFrom)
    {
      this.CopyAll(copyFrom);
    }

    #endregion Constructors
  }
}
