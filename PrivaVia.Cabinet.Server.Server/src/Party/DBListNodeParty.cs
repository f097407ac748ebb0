/*
 * Turns a party record into a ListNodeParty for listing. GetNodeParty copies the identity and flag
 * properties across, attaches the caller's specific party unchanged, and builds DisplayTitle
 * through GetDisplayTitle. GetDisplayTitle hands the remaining text and address properties, with a
 * localized role label, to EsdhParty.CreateDisplayTitle.
 */
using PrivaVia.Cabinet.Server.Server.Party;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Party;
using PrivaVia.Castle;
using PrivaVia.Utility;
using log4net;

namespace PrivaVia.Cabinet.Server.Server.Party
{
    public class DBListNodeParty
    {
        /// <summary>
        /// Localizes the role label. TrustName plus a fixed suffix forms the key, and a null
        /// TrustName leaves only the suffix, because string concatenation treats null as empty.
        /// </summary>
        private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        public int Id { get; set; }
        public int? DocId { get; set; }
        public int? MembershipId { get; set; }
        public bool IsOrganization { get; set; }
        public string MembershipOrganizationTitle { get; set; }
        public string Name { get; set; }
        public string Role { get; set; }
        public string TrustName { get; set; }
        public string EMail { get; set; }
        public PartyType PartyType { get; set; }
        public string SentByEmailAdress { get; set; }
        public string SentByName { get; set; }
        public bool IsDistributionList { get; set; }
        public bool? RegistryPartyActive { get; set; }
        public long? SpecificPartyId { get; set; }
        /// <summary>
        /// SpecificPartyName and SpecificPartyEmail are not copied onto the result; they only shape
        /// the display title text.
        /// </summary>
        public string SpecificPartyName { get; set; }
        public string SpecificPartyEmail { get; set; }
        public bool ProtectedAddress { get; set; }
        public string CPRStatusCode { get; set; }
        public string TeleFax { get; set; }
        public string Web { get; set; }
        public string ContactPerson { get; set; }
        public bool IsPrivate { get; set; }
        public bool IsPrivateForMe { get; set; }

        /// <summary>
        /// The specific party passed in is attached as given; no lookup happens here.
        /// </summary>
        public ListNodeParty GetNodeParty(ListNodeParty specificParty)
        {
            // The title is worked out once from this instance's current properties, so changing
            // any of them after this call does not alter the returned title.
            string displayTitle = GetDisplayTitle();

            // ProtectedAddress, CPRStatusCode, MembershipOrganizationTitle and the contact fields
            // affect only DisplayTitle. None of them is carried onto the ListNodeParty as its own
            // property.
            return new ListNodeParty
            {
                Id = Id,
                DocId = DocId,
                MembershipId = MembershipId,
                Name = Name,
                Email = EMail,
                DisplayTitle = displayTitle,
                IsDistributionList = IsDistributionList,
                IsPrivate = IsPrivate,
                IsPrivateForMe = IsPrivateForMe,
                IsOrganization = IsOrganization,
                RegistryPartyActive = RegistryPartyActive,
                SpecificParty = specificParty,
            };
        }

        /// <summary>
        /// Creates the display title for a ListNodeParty
        /// </summary>
        /// <returns></returns>
        private string GetDisplayTitle() =>
            EsdhParty.CreateDisplayTitle(IsDistributionList, IsPrivate, Name, IsOrganization, MembershipOrganizationTitle, EMail,
                _(TrustName + "#Role{noext}"),
                SpecificPartyName, SpecificPartyEmail, SentByEmailAdress, SentByName, ProtectedAddress, CPRStatusCode, TeleFax, Web, ContactPerson);
    }
}
