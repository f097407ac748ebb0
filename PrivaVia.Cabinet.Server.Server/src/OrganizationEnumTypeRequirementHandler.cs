/*
 * Stores and reads links between an organization and enum type items through a generic database
 * handler, and builds SQL fragments that limit enum type items by those links. GetTempTable
 * returns SQL that declares and fills a table variable with the items reached from each linked
 * item. GetWhereClauseForAllRequirements returns a condition that reads that table variable, so
 * the temp-table text must come before any query that uses the clause. Both fragments use
 * @organizationId, and the clause also uses @typeId.
 */
namespace PrivaVia.Cabinet.Server.Server
{
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using PrivaVia.Database;
  using PrivaVia.Database.Generic;
  using PrivaVia.Product.F2.Common;

  public class OrganizationEnumTypeRequirementHandler
  {
    private GenericHandler<OrganizationEnumTypeRequirement> Handler { get; set; }


    public OrganizationEnumTypeRequirementHandler()
    {
      this.Handler = new GenericHandler<OrganizationEnumTypeRequirement>();
    }


    public void CreateRequirement(OrganizationEnumTypeRequirement args)
    {
      var parameters = new Dictionary<string, object>();
      parameters["@OrganizationId"] = args.OrganizationId;
      parameters["@EnumTypeId"] = args.EnumTypeId;
      // A row is created only when the existence check returns 0 for this organization and enum
      // type pair, so calling twice with the same pair leaves one row.
      if (this.Handler.ExistsWhere("OrganizationId=@OrganizationId and EnumTypeId=@EnumTypeId", parameters) == 0)
      {
        this.Handler.Create(args);
      }
    }

    public void DeleteRequirement(long organizationId, long enumTypeId)
    {
      // The two positional arguments fill @param1 and @param2 in order, and rows are removed only
      // when both ids match.
      this.Handler.Delete("OrganizationId=@param1 and EnumTypeId=@param2", organizationId, enumTypeId);
    }

    public void UpdateRequirement(OrganizationEnumTypeRequirement args)
    {
      this.Handler.Update(args);
    }

    public List<OrganizationEnumTypeRequirement> GetRequirements()
    {
      return this.Handler.ReadAll();
    }

    public List<OrganizationEnumTypeRequirement> GetFromEnumTypeItemIds(List<long> enumTypeItemIds)
    {
      // The given ids are matched against the EnumTypeId column, not the requirement's own id.
      return this.Handler.ReadFromIds(enumTypeItemIds, "EnumTypeId");
    }

    public OrganizationEnumTypeRequirement GetFromEnumTypeItemId(long enumTypeItemId)
    {
      // Only the first matching requirement is returned, or null when none exists, even if several
      // organizations link the same item.
      return this.Handler.Read("EnumTypeId = @param1", enumTypeItemId).FirstOrDefault();
    }

    public string GetTempTable()
    {
      var sql = @"
          declare @EnumTypeItemsTheUserCanUse table (id int primary key)";
      // For each item linked to the organization, the cross apply adds every id that
      // dbo.PathToEnumTypeItem returns for it, and distinct keeps repeated ids from breaking the
      // table variable's primary key.
      sql += @"insert into @EnumTypeItemsTheUserCanUse 
		    select distinct subtree.id
		    from EnumTypeItems
		    cross apply ( select id from dbo.PathToEnumTypeItem(EnumTypeItems.id, 1) ) subtree
		    where EnumTypeItems.id in
		    (
		      select EnumTypeId 
			    from OrganizationEnumTypeRequirement 
		       where OrganizationId = @organizationId
		    )";
      return sql;
    }

    public string GetWhereClauseForAllRequirements(long organizationId, Dictionary<string, object> parameters)
    {
      string sql;
      // The first branch admits items in @EnumTypeItemsTheUserCanUse when the organization has any
      // requirement. The second admits every item when none of the organization's requirements
      // point at an item of type @typeId. Example: an organization whose requirements all point at
      // items of type 5 sees every item when @typeId is 7, but only table-variable items when
      // @typeId is 5.
      sql = @"((EXISTS 
		                        ( 
			                        select id from OrganizationEnumTypeRequirement 
			                        where OrganizationId = @organizationId
		                        )
		                        and
		                        EnumTypeItems.id in (select id from @EnumTypeItemsTheUserCanUse)
                              )
	                          or
	                          (
	                          not EXISTS 
	                          ( 
		                          select req.id
		                          from OrganizationEnumTypeRequirement req
		                            join EnumTypeItems item
		                              on req.EnumTypeId = item.Id
		                                and item.typeId=@typeId
		                          where OrganizationId = @organizationId
	                          )
                      ))";

      // Only the organization id is added here, so the caller must put @typeId into parameters
      // before running the clause.
      parameters["@organizationId"] = organizationId;

      return sql;
    }
  }
}
