/*
 * Turns request arguments that carry one organization and many enum type ids into one handler call
 * per pair. It also regroups the stored requirements by organization for returning. The handler
 * instance is created in the constructor and used by every method.
 */
namespace PrivaVia.Cabinet.Server.Server
{
  using System.Collections.Generic;
  using System.Linq;
  using PrivaVia.Database;
  using PrivaVia.Product.F2.Common;

  public class OrganizationEnumTypeRequirementService
  {
    private OrganizationEnumTypeRequirementHandler Handler { get; set; }

    public OrganizationEnumTypeRequirementService()
    {
      this.Handler = new OrganizationEnumTypeRequirementHandler();
    }


    public void CreateRequirement(CreateOrganizationEnumTypeRequirementArgs args)
    {
      // Because the handler checks for an existing pair before each insert, duplicate ids in
      // EnumTypeIds still produce a single row.
      foreach (var enumTypeId in args.EnumTypeIds)
      {
        this.Handler.CreateRequirement(new OrganizationEnumTypeRequirement
        {
          OrganizationId = args.OrganizationId,
          EnumTypeId = enumTypeId
        });
      }
    }

    public void DeleteRequirement(DeleteOrganizationEnumTypeRequirementArgs args)
    {
      foreach (var enumTypeId in args.EnumTypeIds)
      {
        this.Handler.DeleteRequirement(args.OrganizationId, enumTypeId);
      }
    }

    public SelectedOrganizationEnumTypeRequirementDTO GetSelectedOrganizationEnumTypeRequirement()
    {
      var result = new SelectedOrganizationEnumTypeRequirementDTO();
      // Every stored requirement is grouped by organization. For example, rows (1,10), (1,11) and
      // (2,10) become organization 1 with [10,11] and organization 2 with [10]. Organizations with
      // no rows are left out.
      var groupedEnumTypeRequirement = this.Handler.GetRequirements().GroupBy(r => r.OrganizationId);

      foreach (var item in groupedEnumTypeRequirement)
      {
        result.SelectedEnumTypes.Add(new OrganizationEnumTypeRequirementDTO
        {
          OrganizationId = item.Key,
          EnumTypeIds = item.Select(r => r.EnumTypeId).ToList()
        });
      }

      return result;
    }

    public List<OrganizationEnumTypeRequirement> GetFromEnumTypeItemIds(List<long> enumTypeItemIds)
    {
      return this.Handler.GetFromEnumTypeItemIds(enumTypeItemIds);
    }

    public OrganizationEnumTypeRequirement GetFromEnumTypeItemId(long enumTypeItemId)
    {
      return this.Handler.GetFromEnumTypeItemId(enumTypeItemId);
    }
  }
}
