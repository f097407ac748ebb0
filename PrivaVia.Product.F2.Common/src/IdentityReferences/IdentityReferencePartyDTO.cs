namespace PrivaVia.Product.F2.Common.IdentityReferences;

public class IdentityReferencePartyDTO : IdentityReferenceDTO
{
    public int PartyNumber { get; set; }
    /// <summary>The party the number points at, filled in by the server's fetcher.</summary>
    public EsdhParty Party { get; set; }

    public int GetPartyNumber()
    {
        return PartyNumber;
    }
}
