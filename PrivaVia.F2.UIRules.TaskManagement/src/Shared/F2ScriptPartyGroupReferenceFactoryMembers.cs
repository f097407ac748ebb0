/*
 * Seven string constants, each valued as its own identifier; only SecurityGroup is absent from the
 * party reference factory constants.
 */
namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.Shared;

public static class F2ScriptPartyGroupReferenceFactoryMembers
{
    public const string Me = "Me";
    public const string MyUnit = "MyUnit";
    public const string SecurityGroup = "SecurityGroup";
    public const string PartyNumber = "PartyNumber";
    public const string User = "User";
    public const string Organization = "Organization";
    public const string Party = "Party";
}
