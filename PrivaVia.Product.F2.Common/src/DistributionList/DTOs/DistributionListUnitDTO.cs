/*
 * Content item for a unit, with flags for unit mailboxes, users and sub-units. The copy
 * constructor passes name, id and parent id to the base and copies the three flags. Equality and
 * hash use only DocId and parent id, so neither Name nor the flags affect either.
 */
namespace PrivaVia.Product.F2.Common.DistributionList.DTOs;
public class DistributionListUnitDTO : DistributionListSubItemBaseDTO
{
    public bool IncludeUnitMailBoxes { get; set; }
    public bool IncludeUsers { get; set; }
    public bool IncludeSubUnits { get; set; }

    public DistributionListUnitDTO()
    {

    }

    public DistributionListUnitDTO(DistributionListUnitDTO distributionListUnitDTO) : base(distributionListUnitDTO.Name, distributionListUnitDTO.DocId, distributionListUnitDTO.ParentDistributionListDocId)
    {
        IncludeUnitMailBoxes = distributionListUnitDTO.IncludeUnitMailBoxes;
        IncludeUsers = distributionListUnitDTO.IncludeUsers;
        IncludeSubUnits = distributionListUnitDTO.IncludeSubUnits;
    }




    public override bool Equals(object? obj)
    {
        return obj is DistributionListUnitDTO item && item.DocId == DocId && item.ParentDistributionListDocId == ParentDistributionListDocId;
    }

    public override int GetHashCode()
    {
        return $"{nameof(DistributionListUnitDTO)}-{DocId}-{ParentDistributionListDocId}".GetHashCode();
    }
}
