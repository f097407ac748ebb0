/*
 * Party row on a node. A nested SpecificParty can hold a second party, and the two read-only
 * properties expose that party's name and email.
 */
namespace PrivaVia.Product.F2.Common.Party
{
    public class ListNodeParty
    {
        public int Id { get; set; }

        public int? DocId { get; set; }

        public int? MembershipId { get; set; }

        public string Name { get; set; }

        public string Email { get; set; }

        public string DisplayTitle { get; set; }

        public bool? RegistryPartyActive { get; set; }

        public bool IsDistributionList { get; set; }

        public bool IsPrivate { get; set; }

        public bool IsPrivateForMe { get; set; }

        public bool IsOrganization { get; set; }

        public ListNodeParty SpecificParty { get; set; }

        /// <summary>
        /// Null when SpecificParty is null, so readers need no null check of their own.
        /// </summary>
        public string SpecificPartyName => SpecificParty?.Name;

        public string SpecificPartyEmail => SpecificParty?.Email;
    }
}
