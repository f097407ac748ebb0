/*
 * A distribution list with its content items and metadata. Equality needs the same DocId and
 * EditedDate and the same Content regardless of order. The hash uses only DocId, so lists that are
 * equal by this rule share a hash.
 */
using System.Xml.Serialization;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.DistributionList.DTOs;

//DTO
public class DistributionListDTONew : DistributionListItemBaseDTO
{
    public List<DistributionListSubItemBaseDTO> Content { get; set; }

    public string? SyncronizationKey { get; set; }
    public bool IsPrivate { get; set; }
    public DateTime? CreatedDate { get; set; }
    public DateTime? EditedDate { get; set; }

    public override bool Equals(object? obj)
    {
        return obj is DistributionListDTONew item && item.DocId == DocId && item.EditedDate == EditedDate && Content.UnorderedEquals(item.Content);
    }

    public override int GetHashCode()
    {
        return $"{nameof(DistributionListDTONew)}-{DocId}".GetHashCode();
    }
}
