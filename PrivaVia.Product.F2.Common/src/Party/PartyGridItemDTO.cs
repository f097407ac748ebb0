/*
 * Defines the grid row model for a party and a mapping from its type flags to a PartyCategory. A
 * row is built either from raw values or from an EsdhParty, and ConvertToEsdhParty turns it back
 * into an EsdhParty. When the current user has restricted access, Id and the phone and address
 * fields are left out on the raw-value path and on the way back. Equality compares the data fields
 * plus the search template values. The hash and the identifier rest only on DocId, MembershipId
 * and those template values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.F2.CSearch.Common;
using PrivaVia.Product.F2.Common.SearchTemplates.DTOs;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.Party
{
    public static class PartyGridItemDTOExtensions
    {
        /// <summary>
        /// Checks the flags in a fixed order and returns the first one set, so a party that is both
        /// private and external counts as Private; with no flag set it is a User.
        /// </summary>
        public static PartyCategory ToPartyCategory(this PartyGridItemDTO dto)
        {
            if (dto.IsPrivate)
                return PartyCategory.Private;
            if (dto.IsExternal)
                return PartyCategory.External;
            if (dto.IsDistributionList)
                return PartyCategory.DistributionList;
            if (dto.IsTeam)
                return PartyCategory.Team;
            if (dto.IsOrganization)
                return PartyCategory.Unit;
            return PartyCategory.User;
        }
    }

    [Serializable]
    public class PartyGridItemDTO : GenericBase, ICollectionViewItemIdentifier
    {
        /// <summary>
        /// Localizer delegate used by the EsdhParty constructor to turn a trust name into a
        /// localized role text.
        /// </summary>
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        public int? DocId { get; set; }
        public string Name { get; set; }
        public int? Id { get; set; }
        public bool HasCPR { get; set; }
        public string EMail { get; set; }
        public string Phone { get; set; }
        public string MobilePhone { get; set; }
        public string Address1 { get; set; }
        public bool IsExternal { get; set; }
        public bool IsPrivate { get; set; }
        public bool IsActive { get; set; }
        public bool IsOrganization { get; set; }
        public bool IsDistributionList { get; set; }
        public bool IsTeam { get; set; }
        public int? TopPartyId { get; set; }
        public string SynchronizationKey { get; set; }
        public int? MembershipId { get; set; }
        public string ParentOrganizationName { get; set; }
        public string Role { get; set; }
        public bool CurrentUserHasRestrictedAccessToParty  { get; set; }
        public string MembershipOrganizationTitle { get; set; }
        public string SpecificPartyName { get; set; }
        public string SpecificPartyEmail { get; set; }
        public string SentByName { get; set; }
        public string SentByEmailAdress { get; set; }

        public bool ProtectedAddress { get; set; }

        public string CPRStatusCode { get; set; }

        public string Telefax { get; set; }
        public string Web { get; set; }

        /// <summary>
        /// Used in SD to determine then a partys last dossier change has been seen by the user of the current DocEditor.
        /// </summary>
        public DateTime? DossierSeenDate { get; set; }

        public string ContactPerson { get; set; } //Offentlig kontakt-person (Relevant for add dialog)

        public string DisplayTitle { get; set; }

        /// <summary>
        /// These values take part in Equals, GetHashCode and GetIdentifier; in Equals a null list
        /// counts the same as an empty one.
        /// </summary>
        public List<SearchTemplateSearchValue> SearchTemplateValues { get; set; }

        /// <summary>
        /// Hash of DocId and MembershipId, computed on the first call to GetHashCode or
        /// GetIdentifier and reused after that, so later changes to those two properties are not
        /// reflected.
        /// </summary>
        private int? _hashCode = null;

        /// <summary>
        /// The full party-object this DTO is based upon (if not null).
        ///
        /// This property is ONLY used in the raffinatorion process (or after) - not in client/server communication
        /// </summary>
        public EsdhParty ExistingParty { get; set; }

        #region Construction

        public PartyGridItemDTO() { }

        /// <summary>
        /// When currentUserHasRestrictedAccessToParty is true, Id, HasCPR, Phone, MobilePhone and
        /// Address1 keep their defaults (null or false), while name, e-mail and all flags are still
        /// filled in.
        /// </summary>
        public PartyGridItemDTO(int? docId, string name, int? id, bool hasCvrCpr,
            string eMail, string phone, string mobilePhone, string address1, bool isExternal, bool isPrivate, bool isActive, bool isOrganization,
            bool isDistributionList, bool isTeam, int? topPartyId, string synchronizationKey, int? membershipId, string parentOrganizationName, string role,
            bool currentUserHasRestrictedAccessToParty, string membershipOrganizationTitle, string specificPartyName, string specificPartyEmail,
            string sentByName, string sentByEmailAdress, bool protectedAddress, string cprStatusCode, string telefax, string web, string contactPerson)
        {
            //Assing these properties if the GridItem is NOT supposed to be hidden to users with role -> RoleImportance.Restricted.
            if (!currentUserHasRestrictedAccessToParty)
            {
                Id = id;
                HasCPR = hasCvrCpr;
                Phone = phone;
                MobilePhone = mobilePhone;
                Address1 = address1;
            }

            Name = name;
            EMail = eMail;
            DocId = docId;
            TopPartyId = topPartyId;
            IsExternal = isExternal;
            IsPrivate = isPrivate;
            IsActive = isActive;
            IsOrganization = isOrganization;
            IsDistributionList = isDistributionList;
            IsTeam = isTeam;
            SynchronizationKey = synchronizationKey;
            MembershipId = membershipId;
            ParentOrganizationName = parentOrganizationName;
            Role = role;
            CurrentUserHasRestrictedAccessToParty = currentUserHasRestrictedAccessToParty;
            MembershipOrganizationTitle = membershipOrganizationTitle;
            SpecificPartyName = specificPartyName;
            SpecificPartyEmail = specificPartyEmail;
            SentByName = sentByName;
            SentByEmailAdress = sentByEmailAdress;
            ProtectedAddress = protectedAddress;
            CPRStatusCode = cprStatusCode;
            Telefax = telefax;
            Web = web;
            ContactPerson = contactPerson;

            // DisplayTitle is derived from the properties set above, not from the raw parameters,
            // so it must stay after those assignments.
            DisplayTitle = EsdhParty.CreateDisplayTitle(IsDistributionList, IsPrivate, Name, IsOrganization,
                MembershipOrganizationTitle, EMail, Role, SpecificPartyName, SpecificPartyEmail, SentByEmailAdress,
                SentByName, ProtectedAddress, CPRStatusCode, Telefax, Web, ContactPerson);
        }

        /// <summary>
        /// HasCPR is true exactly when the party's CVRCPR is non-empty. Phone and address fields
        /// are copied without any access check.
        /// </summary>
        public PartyGridItemDTO(EsdhParty party)
        {
            Address1 = party.Address1;
            HasCPR = !String.IsNullOrEmpty(party.CVRCPR);
            DocId = party.DocId;
            EMail = party.EMail;
            IsActive = party.PartyActive;
            IsExternal = party.IsExternal;
            IsPrivate = party.IsPrivate;
            IsOrganization = party.IsOrganization;
            IsDistributionList = party.IsDistributionList;
            TopPartyId = party.TopPartyId;
            MobilePhone = party.MobilePhone;
            Name = party.Name;
            Phone = party.Phone;
            SynchronizationKey = party.SynchronizationKey;
            MembershipId = party.MembershipId;
            ParentOrganizationName = party.ParentOrganizationName;
            // Role is not taken from party.Role; it is the localized text for the key formed by
            // appending "#Role{noext}" to TrustName.
            Role = _(party.TrustName + "#Role{noext}");
            MembershipOrganizationTitle = party.MembershipOrganizationTitle;
            SpecificPartyName = party.SpecificPartyName;
            SpecificPartyEmail = party.SpecificPartyEmail;
            SentByName = party.SentByName;
            SentByEmailAdress = party.SentByEmailAdress;
            ProtectedAddress = party.ProtectedAddress;
            CPRStatusCode = party.CPRStatusCode;
            Telefax = party.Telefax;
            Web = party.Web;
            ContactPerson = party.ContactPerson;

            DisplayTitle = EsdhParty.CreateDisplayTitle(IsDistributionList, IsPrivate, Name, IsOrganization,
                MembershipOrganizationTitle, EMail, Role, SpecificPartyName, SpecificPartyEmail, SentByEmailAdress,
                SentByName, ProtectedAddress, CPRStatusCode, Telefax, Web, ContactPerson);

            DossierSeenDate = party.DossierSeenDate;

            ExistingParty = party; //Only used in context of raffinator. The roleimportance is determined through the party-model.
        }

        /// <summary>
        /// The flag is set after all fields are copied, so the row still holds the contact data;
        /// the flag then governs ConvertToEsdhParty and takes part in equality.
        /// </summary>
        public PartyGridItemDTO(EsdhParty party, bool currentUserHasRestrictedAccessToParty) : this(party)
        {
            CurrentUserHasRestrictedAccessToParty = currentUserHasRestrictedAccessToParty;
        }

        #endregion Construction

        /// <summary>
        /// Builds an EsdhParty from the row. Address1, Id, MobilePhone and Phone are set only when
        /// the current user has no restricted access. HasCPR and SearchTemplateValues are not set
        /// on the result.
        /// </summary>
        public EsdhParty ConvertToEsdhParty()
        {
            var esdhParty = new EsdhParty
            {
                DocId = DocId,
                TopPartyId = TopPartyId,
                IsExternal = IsExternal,
                IsPrivate = IsPrivate,
                Name = Name,
                EMail = EMail,
                PartyActive = IsActive,
                SynchronizationKey = SynchronizationKey,
                MembershipId = MembershipId,
                ParentOrganizationName = ParentOrganizationName,
                Role = Role,
                IsOrganization = IsOrganization,
                IsDistributionList = IsDistributionList,
                MembershipOrganizationTitle = MembershipOrganizationTitle,
                SpecificPartyName = SpecificPartyName,
                SpecificPartyEmail = SpecificPartyEmail,
                SentByName = SentByName,
                SentByEmailAdress = SentByEmailAdress,
                ProtectedAddress = ProtectedAddress,
                CPRStatusCode = CPRStatusCode,
                Telefax = Telefax,
                Web = Web,
                ContactPerson = ContactPerson,
                DossierSeenDate = DossierSeenDate
            };

            //Assign these values only if the current user has NO restricted access to the party here.
            if (!CurrentUserHasRestrictedAccessToParty)
            {
                esdhParty.Address1 = Address1;
                // Id is widened from int? to the long? used by EsdhParty.
                esdhParty.Id = (long?)Id;
                esdhParty.MobilePhone = MobilePhone;
                esdhParty.Phone = Phone;
            }

            return esdhParty;
        }

        /// <summary>
        /// Compares every data property, including the restriction flag and DossierSeenDate, then
        /// the search template values element by element in order. ExistingParty, DisplayTitle and
        /// IsTeam are not compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            var item = obj as PartyGridItemDTO;
            if (item == null)
                return false;

            var baseEquals =
                DocId == item.DocId &&
                Name == item.Name &&
                Id == item.Id &&
                TopPartyId == item.TopPartyId &&
                HasCPR == item.HasCPR &&
                EMail == item.EMail &&
                Phone == item.Phone &&
                MobilePhone == item.MobilePhone &&
                Address1 == item.Address1 &&
                IsExternal == item.IsExternal &&
                IsPrivate == item.IsPrivate &&
                IsActive == item.IsActive &&
                IsOrganization == item.IsOrganization &&
                IsDistributionList == item.IsDistributionList &&
                SynchronizationKey == item.SynchronizationKey &&
                MembershipId == item.MembershipId &&
                CurrentUserHasRestrictedAccessToParty == item.CurrentUserHasRestrictedAccessToParty &&
                ParentOrganizationName == item.ParentOrganizationName &&
                Role == item.Role &&
                MembershipOrganizationTitle == item.MembershipOrganizationTitle &&
                SpecificPartyName == item.SpecificPartyName &&
                SpecificPartyEmail == item.SpecificPartyEmail &&
                SentByName == item.SentByName &&
                SentByEmailAdress == item.SentByEmailAdress &&
                ProtectedAddress == item.ProtectedAddress &&
                CPRStatusCode == item.CPRStatusCode &&
                Telefax == item.Telefax &&
                Web == item.Web &&
                ContactPerson == item.ContactPerson &&
                DossierSeenDate == item.DossierSeenDate;

            //Then determine template search match
            return baseEquals && (SearchTemplateValues ?? new List<SearchTemplateSearchValue>()).SequenceEqual(item.SearchTemplateValues ?? new List<SearchTemplateSearchValue>());
        }

        /// <summary>
        /// The hash uses only DocId and MembershipId, plus the template values when there are any,
        /// so rows that are Equal get equal hashes. Example: DocId 5 with a null MembershipId
        /// hashes the string "5_".
        /// </summary>
        public override int GetHashCode()
        {
            if (!_hashCode.HasValue)
                _hashCode = $"{DocId}_{MembershipId}".GetHashCode();

            return SearchTemplateValues == null || SearchTemplateValues.Count <= 0
                ? _hashCode.Value
                : HashCodeHelper.CalculateHash(_hashCode.Value, SearchTemplateValues);
        }

        /// <summary>
        /// Returns the same value as GetHashCode and shares its cache; it is virtual so
        /// RelatedPartiesGridItemDTO can add its Type.
        /// </summary>
        public virtual int GetIdentifier()
        {
            if (!_hashCode.HasValue)
                _hashCode = $"{DocId}_{MembershipId}".GetHashCode();

            return SearchTemplateValues == null || SearchTemplateValues.Count <= 0
                ? _hashCode.Value
                : HashCodeHelper.CalculateHash(_hashCode.Value, SearchTemplateValues);
        }

        /// <summary>
        /// Delegates to Equals, so the other item must be a PartyGridItemDTO to compare equal.
        /// </summary>
        public bool AreEqual(ICollectionViewItemIdentifier obj)
        {
            return Equals(obj);
        }
    }
}
