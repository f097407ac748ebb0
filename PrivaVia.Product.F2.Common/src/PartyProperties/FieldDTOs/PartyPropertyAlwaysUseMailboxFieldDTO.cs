/*
 * Boolean field described by the always-use-mailbox key; its Value mirrors the party's
 * AlwaysUseMailBox flag whenever it is built from a party or reloaded.
 */
using PrivaVia.Product.F2.Common.PartyProperties.Interfaces;

namespace PrivaVia.Product.F2.Common.PartyProperties.FieldDTOs;

public class PartyPropertyAlwaysUseMailboxFieldDTO : PartyPropertyBoolFieldDTO
{
    public PartyPropertyAlwaysUseMailboxFieldDTO() => Description = "Always use mailbox" + PartyPropertiesUtil.TranslationPostFix;

    public PartyPropertyAlwaysUseMailboxFieldDTO(EsdhParty party) : this() => LoadValues(party);

    public override void LoadValues(EsdhParty party) => Value = party.AlwaysUseMailBox;

    public override void ToViewModel(IPartyPropertiesFieldVMBuilder builder) => builder.ToViewModel(this);
}
