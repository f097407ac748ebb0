/*
 * Text field for a party's CPR/CVR number that also records when the number was last refreshed
 * from CPR and whether the party is a CPR subscriber.
 */
using PrivaVia.Product.F2.Common.PartyProperties.Interfaces;
using PrivaVia.Utility;
using System;

namespace PrivaVia.Product.F2.Common.PartyProperties.FieldDTOs;

public class PartyPropertyCPRCVRFieldDTO : PartyPropertyTextFieldDTO
{
    public DateTime? LastUpdated { get; set; }
    public bool IsInCPRSubscription { get; set; }    
    
    public PartyPropertyCPRCVRFieldDTO() => Label = "CprCvrNumber" + PartyPropertiesUtil.TranslationPostFix;

    public PartyPropertyCPRCVRFieldDTO(EsdhParty party) : this() => LoadValues(party);

    public override void ToViewModel(IPartyPropertiesFieldVMBuilder builder) => builder.ToViewModel(this);
    
    public override void LoadValues(EsdhParty party)
    {
        Value = party.CVRCPR;
        // Merges the direct CPR timestamp and the subscription timestamp into one LastUpdated
        // value through GetLatestDate, so only one date is shown.
        LastUpdated = DateTimeUtility.GetLatestDate(party.LastUpdatedFromCPR, party.LastUpdatedFromCPRAbonnement);
        IsInCPRSubscription = party.IsCPRSubscriber;
    }
}
