/*
 * Holds three string constants, Name, PartyNo and Kind, each equal to its identifier.
 */
namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.Shared
{
    public static class F2ScriptPartyGroupMembers
    {
        public const string Name = "Name";
        public const string PartyNo = "PartyNo";
        public const string Kind = "Kind";
    }
}
