/*
 * Contract returning a party together with its relations for the given args.
 */
namespace PrivaVia.Product.F2.Common.Party {
    public interface IPartyRelationsService {
        PartyRelationsDTO GetPartyWithRelations(GetPartyRelationsArgs args);
    }
}
