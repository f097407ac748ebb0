/*
 * Boolean access-limited field whose value is fixed at construction, since LoadValues leaves it
 * untouched; it hands itself to the builder.
 */
using PrivaVia.Product.F2.Common.PartyProperties.Interfaces;

namespace PrivaVia.Product.F2.Common.PartyProperties.FieldDTOs;

public class PartyPropertyAccessLimitedFieldDTO : PartyPropertyBoolFieldDTO
{
    public PartyPropertyAccessLimitedFieldDTO() => Description = "Access limited" + PartyPropertiesUtil.TranslationPostFix;

    /// <summary>
    /// Chains to the parameterless constructor first, so the description key is set before Value.
    /// </summary>
    public PartyPropertyAccessLimitedFieldDTO(bool accessIsLimited) : this() => Value = accessIsLimited;

    public override void LoadValues(EsdhParty party)
    {
        // Do Nothing, class uses the default constructor
    }

    public override void ToViewModel(IPartyPropertiesFieldVMBuilder builder) => builder.ToViewModel(this);
}
