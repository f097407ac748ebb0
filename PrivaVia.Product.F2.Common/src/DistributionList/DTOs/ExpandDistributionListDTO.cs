/*
 * Result of expanding one list into an array of parties; the Obsolete parameterless constructor
 * exists for serializers.
 */
using System;
namespace PrivaVia.Product.F2.Common.DistributionList.DTOs;
[Serializable]
public class ExpandDistributionListDTO
{
    public EsdhParty[] ExpandedDistributionList { get; set; }

    [Obsolete("For serialization only")]
    public ExpandDistributionListDTO() { /* serialization only */ }

    public ExpandDistributionListDTO(EsdhParty[] expandedDistributionList) => ExpandedDistributionList = expandedDistributionList;
}
