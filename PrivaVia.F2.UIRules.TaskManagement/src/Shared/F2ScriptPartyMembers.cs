/*
 * Seventeen string constants for party members, from identity fields such as CPR, CVRP and PartyNo
 * to contact and address fields. Each value equals its own identifier, so a renamed field keeps
 * that match only if its value changes too.
 */
namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.Shared
{
    public static class F2ScriptPartyMembers
    {
        public const string Name = "Name";
        public const string PartyNo = "PartyNo";
        public const string CPR = "CPR";
        /// <summary>
        /// CVRP is a different string from the CVR constant in the party reference factory set.
        /// </summary>
        public const string CVRP = "CVRP";
        public const string Email = "Email";
        public const string Address1 = "Address1";
        public const string Address2 = "Address2";
        public const string PostalCode = "PostalCode";
        public const string City = "City";
        public const string CountryCode = "CountryCode";
        public const string MobilePhone = "MobilePhone";
        public const string Phone = "Phone";
        public const string LocalNumber = "LocalNumber";
        public const string Telefax = "Telefax";
        public const string CPRStatus = "CPRStatus";
        public const string ProtectedAddress = "ProtectedAddress";
        public const string PartyType = "PartyType";
    }
}
