/*
 * Nine string constants, each valued as its own identifier; it adds DistributionList, CPR and CVR
 * to the party group factory names but lacks SecurityGroup.
 */
namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.Shared;

public static class F2ScriptPartyReferenceFactoryMembers
{
    public const string Me = "Me";
    public const string MyUnit = "MyUnit";
    public const string PartyNumber = "PartyNumber";
    public const string User = "User";
    public const string Organization = "Organization";
    public const string DistributionList = "DistributionList";
    public const string CPR = "CPR";
    public const string CVR = "CVR";
    public const string Party = "Party";
}
