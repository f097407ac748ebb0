
/*
 * Carries a CPR value, optional document and parent organization ids, and the filter applied when
 * loading the party.
 */
namespace PrivaVia.Product.F2.Common.CPR;

public class GetDataFromCPRArgs
{
    public int? DocId { get; set; }
    public string CPR { get; set; }
    public int? ParentOrganizationId { get; set; }

    /// <summary>
    /// Filter for loading party.
    /// </summary>
    public EsdhPartySearchArguments.ActiveFilterType ActiveFilter { get; set; }
}
