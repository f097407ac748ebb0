/*
 * Represents a script-level reference to a party, tagged by Kind. The private constructor forces
 * every instance through the static factories, and each factory fills Kind plus only the fields
 * that kind uses. The type reported to scripts is always F2ScriptTypes.PartyReference.
 */
using PrivaVia.Cabinet.Server.Scripting.F2Script.Values.Enum;
using PrivaVia.F2.Scripting.Interface;
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types;
using PrivaVia.F2.UIRules.Utility.Calculation.Values.Interfaces;
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.Cabinet.Server.Scripting.F2Script.Values;

public class F2ScriptPartyReference : F2ScriptBasePartyReference, IValue, IPartyReferenceResult
{
    public F2ScriptPartyReferenceType Type => F2ScriptTypes.PartyReference;

    ExpressionType IValue.Type => Type;

    /// <summary>
    /// This property is settable after construction. OfParty fills it from the party's type code,
    /// and the other factories leave it null.
    /// </summary>
    public F2ScriptEnumReference PartyType { get; set; }

    /// <summary>
    /// Kept private so that callers can only obtain instances from the factories below.
    /// </summary>
    private F2ScriptPartyReference()
    {
    }

    /// <summary>
    /// Each read of this expression-bodied property creates a new instance. Setting PartyType on
    /// one result therefore does not change later reads of Me or MyUnit.
    /// </summary>
    public static F2ScriptPartyReference Me => new() { Kind = ReferenceKind.Me };

    public static F2ScriptPartyReference MyUnit => new() { Kind = ReferenceKind.MyUnit };

    public static F2ScriptPartyReference OfPartyNumberAndOrganizationNumber(int partyNo,
        int organizationNo) => new()
        {
            Kind = ReferenceKind.PartyNumber, PartyNo = partyNo, OrganizationNo = organizationNo
        };

    public static F2ScriptPartyReference OfPartyNumber(int partyNo) => new()
        { Kind = ReferenceKind.PartyNumber, PartyNo = partyNo };

    public static F2ScriptPartyReference OfUser(string user) => new()
        { Kind = ReferenceKind.User, UserName = user };

    public static F2ScriptPartyReference
        OfUserAndOrganizationNumber(string user, int organizationNo) => new()
        {
            Kind = ReferenceKind.User, UserName = user, OrganizationNo = organizationNo
        };

    public static F2ScriptPartyReference OfOrganization(string organization) => new()
        { Kind = ReferenceKind.Organization, OrganizationName = organization };

    public static F2ScriptPartyReference OfDistributionList(string distributionList) => new()
        { Kind = ReferenceKind.DistributionList, DistributionListName = distributionList };

    public static F2ScriptPartyReference OfCPR(string cpr) => new()
        { Kind = ReferenceKind.CPR, CPR = cpr };

    public static F2ScriptPartyReference OfCVR(string cvr, string cvrp) => new()
        { Kind = ReferenceKind.CPR, CPR = cvr, CVRP = cvrp };

    /// <summary>
    /// A null party, a null PartyType or a null Code all leave PartyType null. Party is still
    /// assigned the given argument, even when that argument is null.
    /// </summary>
    public static F2ScriptPartyReference OfParty(F2ScriptParty party)
    {
        F2ScriptEnumReference partyType = null;
        if (party?.PartyType?.Code != null) partyType = new F2ScriptEnumReference(party.PartyType.Code);
        return new F2ScriptPartyReference { Kind = ReferenceKind.Party, Party = party, PartyType = partyType };
    }

    /// <summary>
    /// This explicit implementation exposes the same PartyType object to the scripting interface as
    /// an IEnumReferenceResult.
    /// </summary>
    IEnumReferenceResult IPartyReferenceResult.PartyType => PartyType;
}
