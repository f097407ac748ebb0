/*
 * Holds one party record (user, organizational unit, external contact, team, private party or
 * distribution list) as a flat set of properties carried by protobuf tags and XML serialization.
 * Derived members such as PartyCategory, LongName and DisplayTitle build labels from those flags
 * on every read, and DisplayTitle goes through the static CreateDisplayTitle, which resolves a
 * settings service and merges a configurable template. GetOrganizationHashtable flattens the
 * record into length-capped column values, and the To* methods copy chosen fields into lighter
 * party types. Static events, raised through the Do* helpers, are shared by all instances, and the
 * comparison helpers match parties by DocId, NodeId, Id or MembershipId.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;

using PrivaVia.Utility;
using PrivaVia.StringUtility;
using PrivaVia.Modelling;
using PrivaVia.Product.F2.Common.Party;
using PrivaVia.Product.F2.Common.DistributionList;

using ProtoBuf;
using PrivaVia.Castle;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.Mail;
using Castle.Core.Internal;

namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// XmlInclude registers the two derived party types so XmlSerializer can write and read them
    /// where an EsdhParty is declared. The ProtoMember numbers are protobuf wire tags, so
    /// renumbering or reusing one stops data written under the old tag from reading back into the
    /// same property.
    /// </summary>
    [Serializable]
    [ProtoContract]
    [XmlInclude(typeof(PrivaVia.Product.Esdh.Modules.ApprovalProcess.InfoRecipientEsdhParty))]
    [XmlInclude(typeof(PrivaVia.Product.F2.Common.ApprovalProcess.ApproverEsdhParty))]
    public class EsdhParty : EsdhPartyWithAccess, ICollectionViewItemIdentifier, IAutocompleterModel
    {
        /// <summary>
        /// Bound once by the static constructor. Every user-facing string built in this class goes
        /// through it: display-title fragments, the "Private" and "Read access" texts, and email
        /// validation messages. Because it is static, the static CreateDisplayTitle and
        /// ValidateEmail can use it as well.
        /// </summary>
        private static LocalizeFormatDelegate _;

        /// <summary>
        /// Set to true only by UpdateDisplayTitleForCaseAccessRestriction, and nothing in this
        /// class sets it back. DisplayTitle passes it to CreateDisplayTitle, which appends the
        /// read-access marker only when this is true and WriteAccessToNode is false. It has no
        /// ProtoMember tag, so it is not part of the protobuf contract.
        /// </summary>
        private bool ConsiderWriteAccessValueInDisplayTitle;

        /// <summary>
        /// These four fields are NonSerialized and have no ProtoMember tag, so binary serialization
        /// skips them and they are not in the protobuf contract. A copy made by either kind of
        /// serialization starts with them false.
        /// </summary>
        [NonSerialized]
        public bool IsUndefined;

        [NonSerialized]
        public bool IsMe;
        [NonSerialized]
        public bool IsMyUnit;
        [NonSerialized]
        public bool IsDossierSender;

        /// <summary>
        /// One of the kind flags that PartyCategory checks in a fixed order. It only decides the
        /// category when IsDistributionList, IsTeam, IsPrivate and IsExternal are all false, so an
        /// external organization is categorized as External.
        /// </summary>
        [ProtoMember(4)]
        public bool IsOrganization { get; set; }

        [ProtoMember(15)]
        public string Initials { get; set; }

        [ProtoMember(16)]
        public string OrganizationTitle { get; set; }

        [ProtoMember(6)]
        public string Role { get; set; }

        [ProtoMember(17)]
        public string OrganizationType { get; set; }

        [ProtoMember(18)]
        public bool IsExternal { get; set; }

        [ProtoMember(19)]
        public bool IsPrivateForMe { get; set; }

        [ProtoMember(20)]
        public bool IsPrivate { get; set; }

        [ProtoMember(21)]
        public bool IsPrivateTop { get; set; }

        [ProtoMember(22)]
        public bool IsTeam { get; set; }

        [ProtoMember(23)]
        public bool IsOperational { get; set; }
        /// <summary>
        /// IsTopOrganizationType bruges til at sikre at intern organisationstype som ServiceRehabilitering er valgt for alle interne parter. 
        /// Da ShowUnitsRelevantForRolesWhereIAmNot() eksekveres, skal intern part ikke have en intern parent (fx relevant til journalisering af item hvor afsender er borger)
        /// </summary>
        [ProtoMember(24)]
        public bool IsTopOrganizationType { get; set; }

        [ProtoMember(25)]
        public bool IsAuthority { get; set; }

        /// <summary>
        /// Checked first in PartyCategory, NameAndEmail and CreateDisplayTitle, so there it
        /// overrides every other kind flag. In LongName it only matters inside the IsOrganization
        /// branch.
        /// </summary>
        [ProtoMember(7)]
        public bool IsDistributionList { get; set; }

        [ProtoMember(26)]
        public bool IsAccessGroup { get; set; }

        [ProtoMember(27)]
        public string AddressCo { get; set; }

        [ProtoMember(28)]
        public string AddressRoadName { get; set; }

        [ProtoMember(29)]
        public string AddressHouseNumber { get; set; }

        [ProtoMember(30)]
        public string AddressHouseLetter { get; set; }

        [ProtoMember(31)]
        public string AddressFloor { get; set; }

        [ProtoMember(32)]
        public string AddressDoor { get; set; }

        [ProtoMember(33)]
        public string Address1 { get; set; }

        [ProtoMember(34)]
        public string Address2 { get; set; }

        [ProtoMember(35)]
        public string CountryCode { get; set; }

        [ProtoMember(36)]
        public string PostalCode { get; set; }

        [ProtoMember(37)]
        public string City { get; set; }

        [ProtoMember(38)]
        public string Phone { get; set; }

        [ProtoMember(39)]
        public string MobilePhone { get; set; }

        [ProtoMember(40)]
        public string Local { get; set; }

        [ProtoMember(41)]
        public string PrivatePhone { get; set; }

        [ProtoMember(42)]
        public string Telefax { get; set; }

        [NonUIProperty]
        [ProtoMember(43)]
        public bool IsExtraEmail { get; set; }


        /// <summary>
        /// Read by DomainPartOfEmail, NameAndEmail, SearchText, and by LongName and
        /// LongNameWithOrganization for external parties. TrimAndValidateEmailAndAccounts trims it
        /// and throws on an invalid non-empty value.
        /// </summary>
        [ProtoMember(8)]
        public string EMail { get; set; }

        [NonUIProperty]
        [ProtoMember(44)]
        public string EMailFromPartyRegister { get; set; }

        [NonUIProperty]
        [ProtoMember(45)]
        public string NameFromPartyRegister { get; set; }

        [NonUIProperty]
        [ProtoMember(117)]
        public string TrustName { get; set; }

        /// <summary>
        /// Computed on each read rather than stored. It returns the text after the last '@', so for
        /// a value with two '@' signs only the part after the second one comes back. With no '@',
        /// LastIndexOf gives -1 and Substring(0) returns the whole value. Null or whitespace EMail
        /// gives null.
        /// </summary>
        [NonUIProperty]
        public string DomainPartOfEmail
        {
            get
            {
                if (string.IsNullOrWhiteSpace(EMail))
                    return null;

                var atPosition = EMail.LastIndexOf('@');
                return EMail.Substring(atPosition + 1);
            }
        }

        /// <summary>
        /// Stored separately from EMail and compared by OwnsDomain. Nothing in this class derives
        /// it from DomainPartOfEmail or keeps the two in step.
        /// </summary>
        [ProtoMember(46)]
        public string EMailDomain { get; set; }

        [ProtoMember(47)]
        public string Web { get; set; }

        [ProtoMember(48)]
        public string ContactPerson { get; set; }

        [ProtoMember(50)]
        public bool IsSender { get; set; }

        [ProtoMember(51)]
        public bool IsReceiver { get; set; }

        /// <summary>
        /// Read by CurrentUserHasRestrictedAccessToParty, where null means no restriction.
        /// GetOrganizationHashtable writes DBNull.Value for null, so the key is always present in
        /// the table.
        /// </summary>
        [NonUIProperty]
        [ProtoMember(52)]
        public int? AccessRestrictedToUnitId { get; set; }

        [ProtoMember(53)]
        public string AccessRestrictedToUnitName { get; set; }

        [ProtoMember(54)]
        public bool IsDecentral { get; set; }

        [ProtoMember(56)]
        public bool? DossierRead { get; set; }

        [ProtoMember(57)]
        public DossierStatusTypes? Status { get; set; }

        [ProtoMember(58)]
        public DateTime? Deadline { get; set; }

        [ProtoMember(64)]
        public DateTime? DossierSeenDate { get; set; }
        /// <summary>
        /// Compared by IsSamePerson together with DocId. CleanInstance clears it along with Id and
        /// DocId.
        /// </summary>
        [ProtoMember(9)]
        public int? MembershipId { get; set; }
        [ProtoMember(10)]
        public string MembershipOrganizationTitle { get; set; }

        [ProtoMember(68)]
        public int? MembershipOrganizationId { get; set; }

        [ProtoMember(69)]
        public bool? DossierReadByUserOrg { get; set; }

        /// <summary>
        /// Angiver man titlen på en extern party, som skal bruges hvis domænet i partyens email er det samme som det eksterne systems domænet.
        /// </summary>
        [NonUIProperty]
        [ProtoMember(70)]
        public bool EmailDomainMatching { get; set; }
        #region SpecificParty

        /// <summary>
        /// Navnet på partien
        /// </summary>
        [NonUIProperty]
        [ProtoMember(11)]
        public string SpecificPartyName { get; set; }

        /// <summary>
        /// Emailadressen på partien
        /// </summary>
        [NonUIProperty]
        [ProtoMember(12)]
        public string SpecificPartyEmail { get; set; }

        /// <summary>
        /// Navnet på afsenderen (evt. tom) 
        /// </summary>
        [NonUIProperty]
        [ProtoMember(13)]
        public string SentByName { get; set; }

        [NonUIProperty]
        [ProtoMember(71)]
        public DateTime? DossierReadDate { get; set; }

        [NonUIProperty]
        [ProtoMember(72)]
        public DateTime? AddedToInboxDate { get; set; }

        /// <summary>
        /// Emailadressen på sidste afsender
        /// </summary>
        [NonUIProperty]
        [ProtoMember(14)]
        public string SentByEmailAdress { get; set; }
        /// <summary>
        /// Id of the document the matching party is in (if this is set, all other properties are null)
        /// </summary>
        [NonUIProperty]
        [ProtoMember(73)]
        public long? MatchesNodeParty { get; set; }
        [NonUIProperty]
        [ProtoMember(74)]
        public string MailServerAccountId { get; set; }
        [NonUIProperty]
        [ProtoMember(75)]
        public string MailServerAddress { get; set; }
        [NonUIProperty]
        [ProtoMember(76)]
        public bool CheckMailBox { get; set; }
        [NonUIProperty]
        [ProtoMember(77)]
        public bool AlwaysUseMailBox { get; set; }

        #endregion SpecificParty

        /// <summary>
        /// GetOrganizationHashtable adds it only when it has a value, so for null the key is left
        /// out. LastUpdatedFromCPR is handled differently: for null it is written as DBNull.
        /// </summary>
        [ProtoMember(78)]
        public int? DocReplacedByDocId { get; set; }


        [ProtoMember(80)]
        public int? DocSearchId { get; set; }

        [ProtoMember(81)]
        public int? TopPartyId { get; set; }

        #region OutOfOffice
        [NonUIProperty]
        [ProtoMember(82)]
        public int? OutOfOfficeId { get; set; }

        [NonUIProperty]
        [ProtoMember(83)]
        public string OutOfOfficeMessage { get; set; }

        [NonUIProperty]
        [ProtoMember(84)]
        public bool OutOfOfficeEnabled { get; set; }

        /// <summary>
        /// The date and time when the out of office window ends
        /// </summary>
        [NonUIProperty]
        [ProtoMember(85)]
        public DateTime? OutOfOfficeEndDate { get; set; }

        /// <summary>
        /// The last date and time of the message was viewed
        /// </summary>
        [NonUIProperty]
        [ProtoMember(86)]
        public DateTime? OutOfOfficeSeenDate { get; set; }

        #endregion OutOfOffice

        /// <summary>
        /// When false and Name is non-empty, LongName appends a parenthesised qualifier. When true,
        /// LongName returns Name unchanged. LongNameWithOrganization ignores this flag.
        /// </summary>
        [NonUIProperty]
        [ProtoMember(87)]
        public bool IsUniqueName { get; set; }

        /// <summary>
        /// Used as the qualifier for organizations by LongName and LongNameWithOrganization, and
        /// passed on by ToSimpleParty.
        /// </summary>
        [NonUIProperty]
        [ProtoMember(88)]
        public string ParentOrganizationName { get; set; }

        [NonUIProperty]
        [ProtoMember(89)]
        public bool? HasSubParties { get; set; }

        /// <summary>
        /// One of the conditions OwnsDomain requires. ToNodeParty copies it into
        /// RegistryPartyActive.
        /// </summary>
        [NonUIProperty]
        [ProtoMember(90)]
        public bool PartyActive { get; set; }

        /// <summary>
        /// The node party active (get and set using UpdatePartyActive() in DataAccess)
        /// </summary>
        [NonUIProperty]
        [ProtoMember(91)]
        public bool NodePartyActive { get; set; }

        [NonUIProperty]
        [ProtoMember(92)]
        public int? UpdatedByDocId { get; set; }

        [NonUIProperty]
        [ProtoMember(93)]
        public string UpdatedByName { get; set; }

        [NonUIProperty]
        [ProtoMember(94)]
        public bool HasChildren { get; set; }

        [NonUIProperty]
        [ProtoMember(95)]
        public bool HasChildrenOrgs { get; set; }

        [ProtoMember(96)]
        public string CVRCPR { get; set; }

        /// <summary>
        /// Compared with a given authority id by IsInternalToAuthority. A party whose AuthorityId
        /// is null is internal to no authority, because a null argument is rejected before the
        /// comparison and a value never equals null.
        /// </summary>
        [ProtoMember(97)]
        public int? AuthorityId { get; set; }

        [ProtoMember(98)]
        public string CVR_P { get; set; }

        [ProtoMember(99)]
        public string PostageGroup { get; set; }

        /// <summary>
        /// The job title of the employee
        /// </summary>
        [ProtoMember(100)]
        public string JobTitle { get; set; }

        /// <summary>
        /// Indicates whether or not the access should NOT sync unread count from incoming mail
        /// </summary>
        [ProtoMember(101)]
        public bool NoUnreadSync { get; set; }

        [ProtoMember(106)]
        public int? FromDistributionListId { get; set; }

        [ProtoMember(107)]
        public string SynchronizationKey { get; set; }

        [ProtoMember(108)]
        public int? DossierPartyTypeId { get; set; }

        /// <summary>
        /// Both flags must be set, so a private internal party gives false here even though
        /// PartyCategory classes it as Private.
        /// </summary>
        public bool IsPrivateExternalPart => IsPrivate && IsExternal;

        public bool IsPrivateExternalTopPart => IsPrivateTop && IsExternal;

        /// <summary>
        /// The first true flag wins, in this order: distribution list, team, private, external,
        /// organization, and otherwise user. So a party with IsPrivate and IsExternal is Private,
        /// and one with IsOrganization and IsExternal is External. IsUser and IsOrganizationalUnit
        /// follow from this order, not from the raw flags.
        /// </summary>
        public PartyCategory PartyCategory
        {
            get
            {
                if (IsDistributionList)
                    return PartyCategory.DistributionList;

                if (IsTeam)
                    return PartyCategory.Team;

                if (IsPrivate)
                    return PartyCategory.Private;

                if (IsExternal)
                    return PartyCategory.External;

                if (IsOrganization)
                    return PartyCategory.Unit;

                return PartyCategory.User;
            }
        }

        /// <summary>
        /// Name and organization is NOT included in display title. So "{Name} ({OrganizationTitle})" is returned by this property
        /// </summary>
        [NonUIProperty]
        public string NameAndOrganization => string.Format("{0} ({1})", LongName, OrganizationTitle);

        /// <summary>
        /// A distribution list always shows the "Distributionlist" text in parentheses, whatever
        /// its EMail. Other parties show "Name (EMail)" when EMail is non-empty, otherwise just
        /// Name. For example, Name "Sales" with no EMail gives "Sales".
        /// </summary>
        [NonUIProperty]
        public string NameAndEmail
        {
            get
            {
                string nameAndEmail;

                if (IsDistributionList)
                    nameAndEmail = string.Format("{0} ({1})", Name, _("Distributionlist"));
                else if (!string.IsNullOrEmpty(EMail))
                    nameAndEmail = string.Format("{0} ({1})", Name, EMail);
                else
                    nameAndEmail = Name;


                return nameAndEmail;
            }
        }

        /// <summary>
        /// Unlike most properties here it has no ProtoMember tag, so protobuf-transported copies
        /// don't carry it.
        /// </summary>
        [NonUIProperty]
        public bool IsIncomplete
        {
            get;
            set;
        }

        /// <summary>
        /// Opt-in switch for the read-access marker. After one call, every later DisplayTitle read
        /// on this instance appends the marker whenever WriteAccessToNode is false. Nothing in this
        /// class switches it off again.
        /// </summary>
        public void UpdateDisplayTitleForCaseAccessRestriction()
        {
            ConsiderWriteAccessValueInDisplayTitle = true;
        }

        /// <summary>
        /// Static, so a title can be built from raw values without an instance; DisplayTitle is the
        /// instance wrapper. It resolves ISharedSettingsService from the container on every call,
        /// so the container must be set up before any title is built. There are three base forms:
        /// the distribution-list title; a merge of the ExternalPartyDisplayStringFormat template
        /// for organizations and for parties with an empty membership organization title; and
        /// otherwise "Name (Role, MembershipOrganizationTitle)". A sent-by note and a read-access
        /// marker may then be appended.
        /// </summary>
        public static string CreateDisplayTitle(bool IsDistributionList, bool IsPrivate, string Name, bool IsOrganization, string MembershipOrganizationTitle,
            string EMail, string Role, string SpecificPartyName, string SpecificPartyEmail, string SentByEmailAdress, string SentByName,
            bool protectedAddress, string CPRStatusCode, string Telefax, string Web, string ContactPerson, int? DossierPartyTypeId = null, bool considerWriteAccessValueInDisplayTitle = false, bool? writeAccessToNode = null)
        {
            var settingSrv = ObjectContainer.PrivaViaInstance.Resolve<ISharedSettingsService>();

            // The prefix from the CPR status code dictionary applies only when CPRStatusCode is
            // non-empty and is a key there. A null, empty or unknown code contributes "" without
            // throwing.
            var codePrefixDictionary = settingSrv.CPRStatusCodePrefixDictionary;
            var statusCodePrefix = "";
            if (!string.IsNullOrEmpty(CPRStatusCode))
                statusCodePrefix = codePrefixDictionary.ContainsKey(CPRStatusCode) ? codePrefixDictionary[CPRStatusCode] : "";

            // The protected-address prefix comes after any status-code prefix, so both can appear
            // together. The combined prefix is put in front of the template and membership titles
            // but never in front of a distribution-list title.
            statusCodePrefix += protectedAddress ? settingSrv.ProtectedAddressPrefix : "";

            string displayTitle;
            string fullDisplayTitle;

            // Distribution lists take precedence over all other flags. Their title comes only from
            // Name and IsPrivate, and no status prefix is added.
            if (IsDistributionList)
            {
                fullDisplayTitle = displayTitle = DistributionListHelper.DistributionListDisplayTitle(Name, IsPrivate);
            }
            else if (IsOrganization || string.IsNullOrEmpty(MembershipOrganizationTitle))
            {
                #region Brug settningen til at definere DisplayTitle
                // Each key here is a name the ExternalPartyDisplayStringFormat template can refer
                // to, and this hashtable is the whole set of values the merge receives.
                // Hashtable.Add throws on a duplicate key, so each name must appear only once.
                Hashtable items = new Hashtable();
                items.Add("Name", Name);
                items.Add("MembershipOrganizationTitle", MembershipOrganizationTitle);
                items.Add("EMail", EMail);
                items.Add("Role", Role);
                items.Add("SpecificPartyName", SpecificPartyName);
                items.Add("SpecificPartyEmail", SpecificPartyEmail);
                items.Add("SentByName", SentByName);
                items.Add("Telefax", Telefax);
                items.Add("Web", Web);
                items.Add("ContactPerson", ContactPerson);

                // Since this function is static itself, it can not use the DynamicEnumService.
                items.Add("DossierPartyType", (DossierPartyTypeId.HasValue) ? DynamicEnums.Impl.GetDossierPartyType(DossierPartyTypeId.Value)?.Title : "");

                var settings = new TextMergeSettings()
                {
                    NullValuesAsEmptyString = true,
                };

                displayTitle = fullDisplayTitle = TextMerge.Merge(settingSrv.ExternalPartyDisplayStringFormat, items, settings);

                // The prefix goes in front of the whole merged text. For example, a prefix "P "
                // and a merged "Acme (Sales)" give "P Acme (Sales)".
                fullDisplayTitle = displayTitle = statusCodePrefix + displayTitle;
                #endregion
            }
            else
                fullDisplayTitle = displayTitle = string.Format("{0} ({1}, {2})", statusCodePrefix + Name, Role, MembershipOrganizationTitle);

            // The sent-by part is considered only when SentByEmailAdress or SentByName is
            // non-empty. If the sender name differs from Name, the sender name and address are
            // added, and only the name when the two are equal. If the sender name equals Name,
            // only the address is added, and only when it differs from both EMail and SentByName.
            if (!string.IsNullOrEmpty(SentByEmailAdress) || !string.IsNullOrEmpty(SentByName))
            {
                // These are ordinal, case-sensitive string comparisons, so "sales" and "Sales"
                // count as different senders.
                if (SentByName != Name)
                {
                    if (SentByEmailAdress != SentByName)
                        fullDisplayTitle = fullDisplayTitle + " " + _("Sent by {0}: {1}", SentByName, SentByEmailAdress);
                    else
                        fullDisplayTitle = fullDisplayTitle + " " + _("Sent by {0}", SentByName);
                }
                else
                {
                    // Example: a party "Sales" whose sender name is also "Sales" and whose sender
                    // address equals its own EMail gets nothing appended.
                    if (SentByEmailAdress != EMail && SentByEmailAdress != SentByName)
                        fullDisplayTitle = fullDisplayTitle + " " + _("Sent by {0}", SentByEmailAdress);
                }
            }
            // This needs both the opt-in flag and an explicit false; the default null
            // writeAccessToNode adds nothing. The marker is bare when the trimmed title already
            // ends with ')', and parenthesised otherwise. So "Sales (Unit)" becomes "Sales (Unit)
            // Read access" and "Sales" becomes "Sales (Read access)".
            if (considerWriteAccessValueInDisplayTitle && writeAccessToNode == false)
                fullDisplayTitle = fullDisplayTitle + " " + (fullDisplayTitle.Trim().EndsWith(")") ? _("Read access") : "(" + _("Read access") + ")");
            return fullDisplayTitle;
        }

        /// <summary>
        /// Recomputed on each read, so it follows the current property values and settings, and
        /// each read resolves the settings service. The role argument is not the Role property: it
        /// is TrustName with "#Role{noext}" appended, passed through _, so changing Role does not
        /// change this title. ToChatParty and ToNodeParty read it at conversion time.
        /// </summary>
        [NonUIProperty]
        public string DisplayTitle
        {
            get
            {
                return CreateDisplayTitle(IsDistributionList, IsPrivate, Name, IsOrganization, this.MembershipOrganizationTitle,
                                        this.EMail, _(this.TrustName + "#Role{noext}"), this.SpecificPartyName, this.SpecificPartyEmail, this.SentByEmailAdress, this.SentByName,
                                        this.ProtectedAddress, this.CPRStatusCode, this.Telefax, this.Web, this.ContactPerson, this.DossierPartyTypeId, ConsiderWriteAccessValueInDisplayTitle, this.WriteAccessToNode);
            }
        }

        /// <summary>
        /// A qualifier is added only when IsUniqueName is false and Name is non-empty. The branches
        /// are tried in order: external (EMail), then organization (ParentOrganizationName,
        /// preceded by OrganizationType and ':' for distribution lists), then
        /// MembershipOrganizationTitle. A null qualifier concatenates as empty, so a non-unique
        /// external "Sales" without EMail gives "Sales ()". ToString returns this value.
        /// </summary>
        [NonUIProperty]
        public string LongName
        {
            get
            {
                if (!IsUniqueName && !string.IsNullOrEmpty(Name))
                {
                    if (IsExternal)
                        return Name + " (" + EMail + ")";

                    if (IsOrganization)
                    {
                        if (IsDistributionList)
                            return Name + " (" + OrganizationType + ":" + ParentOrganizationName + ")";

                        return Name + " (" + ParentOrganizationName + ")";
                    }

                    return Name + " (" + MembershipOrganizationTitle + ")";
                }

                return Name;
            }
        }

        /// <summary>
        /// Unlike LongName, it ignores IsUniqueName and always qualifies a non-empty Name, and it
        /// returns string.Empty rather than Name when Name is null or empty. External parties are
        /// checked before private distribution lists. A non-private distribution list falls through
        /// to the organization or membership branch.
        /// </summary>
        [NonUIProperty]
        public string LongNameWithOrganization
        {
            get
            {
                if (string.IsNullOrEmpty(Name))
                    return string.Empty;

                if (IsExternal)
                    return Name + " (" + EMail + ")";

                if (IsDistributionList && IsPrivate)
                    return Name + " (" + _("Private") + ")";

                if (IsOrganization)
                    return Name + " (" + ParentOrganizationName + ")";

                return Name + " (" + MembershipOrganizationTitle + ")";
            }
        }

        [ProtoMember(109)]
        public DateTime? LastUpdatedFromCPR { get; set; }

        [ProtoMember(110)]
        public DateTime? LastUpdatedFromCPRAbonnement { get; set; }

        [ProtoMember(111)]
        public bool IsCPRSubscriber { get; set; }
        /// <summary>
        /// Adds the protected-address prefix in CreateDisplayTitle. GetOrganizationHashtable always
        /// writes it, including when it is false.
        /// </summary>
        [ProtoMember(112)]
        public bool ProtectedAddress { get; set; }

        /// <summary>
        /// Looked up by CreateDisplayTitle in the settings' prefix dictionary; a code that is not a
        /// key there adds no prefix.
        /// </summary>
        [ProtoMember(113)]
        public string CPRStatusCode { get; set; }

        [ProtoMember(114)]
        public string ExternalInfoEmailAddress { get; set; }

        [ProtoMember(115)]
        public bool Online { get; set; }

        [NonUIProperty]
        [ProtoMember(116)]
        public DateTime? OutOfOfficeStartDate { get; set; }

        /// <summary>
        /// The caller supplies the server time instead of this method reading the clock, so the
        /// result depends entirely on the time passed in. The decision itself is made by
        /// OutOfOfficeHelper from the enabled flag and the two window dates.
        /// </summary>
        public bool IsOutOfOffice(DateTime serverTimeNow)
        {
            return OutOfOfficeHelper.IsOutOfOffice(OutOfOfficeEnabled, OutOfOfficeStartDate, OutOfOfficeEndDate, serverTimeNow);
        }

        /// <summary>
        /// One day after OutOfOfficeEndDate, with the time of day kept: an end at 17:00 on day N
        /// gives 17:00 on day N+1. Null when no end date is set.
        /// </summary>
        public DateTime? OutOfOfficeReturnDate
        {
            get
            {
                return OutOfOfficeEndDate == null ? null : OutOfOfficeEndDate.SafeAdd(TimeSpan.FromDays(1));
            }
        }

        /// <summary>
        /// Just the negation of IsExternal, so teams, distribution lists, private parties and units
        /// all count as internal unless IsExternal is set.
        /// </summary>
        public bool IsInternal => !IsExternal;
        public bool IsInternalOrganization => IsOrganization && IsInternal;

        /// <summary>
        /// Every new instance starts with an empty list, including one made by the parameterless
        /// constructor, so a caller can add to it without a null check. It has no ProtoMember tag.
        /// </summary>
        [NonUIProperty]
        [PrivaVia.Database.Generic.Mapping(PrivaVia.Database.Generic.Field.Derived)]
        public List<ExtraEmails.ExtraEmailDTO> ExtraEmails { get; set; } = new List<ExtraEmails.ExtraEmailDTO>();

        #region Constructors
        /// <summary>
        /// A static constructor runs once, before the first instance is created or any static
        /// member is used, so _ is bound before CreateDisplayTitle or ValidateEmail can call it.
        /// </summary>
        static EsdhParty()
        {
            _ = new LocalizeFormatDelegate(FileLocalizer.Default.Localize);
        }

        /// <summary>
        /// Leaves every property at its default and ExtraEmails as an empty list. XmlSerializer
        /// needs a public parameterless constructor, and object initializers such as ToCleanParty
        /// use this one.
        /// </summary>
        public EsdhParty()
        {
        }
        /// <summary>
        /// A plain one-to-one assignment of every argument. There is no validation or trimming
        /// here, so TrimAndValidateEmailAndAccounts has to be called separately. IsIncomplete,
        /// ExtraEmails and the NonSerialized flags keep their defaults.
        /// </summary>
        public EsdhParty(long? Id, long? NodeId, int? DocId, bool IsOrganization, string Name, string OrganizationTitle, string Role, string OrganizationType, string AddressCo, string AddressRoadName, string AddressHouseNumber, string AddressHouseLetter, string AddressFloor, string AddressDoor, string Address1, string Address2, string CountryCode, string PostalCode, string City, string Phone, string MobilePhone, string Local, string PrivatePhone, string Telefax, string EMail, string EMailDomain, bool EMailDomainMatching, string Web, string ContactPerson, bool IsSender, bool IsReceiver, PartyType? Type, bool? DossierRead, DossierStatusTypes? Status, DateTime? Deadline, int? MembershipId, string MembershipOrganizationTitle, int? MembershipOrganizationId,
            bool? DossierReadByUserOrg, string SpecificPartyName, string SpecificPartyEmail, long? MatchesNodeParty, string SentByEmailAdress, string SentByName, DateTime? DossierReadDate, DateTime? AddedToInboxDate, bool IsUniqueName, string ParentOrganizationName,
            string MailServerAccountId, string MailServerAddress, bool CheckMailBox, bool AlwaysUseMailBox,
            bool PartyActive, bool NodepartyActive, int? UpdatedByDocId, string UpdatedByName,
            bool HasChildrenOrgs, bool HasChildren, string CVRCPR,
            int? AuthorityId,
            string CVR_P,
            string PostageGroup,
            bool IsExternal,
            bool IsPrivate,
            bool IsPrivateForMe,
            bool IsTopOrganizationType,
            bool IsAuthority,
            bool IsDistributionList,
            bool IsAccessGroup,
            bool IsPrivateTop,
            bool IsTeam,
            bool IsOperational,
            bool ReadAccessToNode,
            bool WriteAccessToNode,
            bool DocumentWriteAccess,
            bool HasSecurityReadAccess,
            int? FromDistributionListId,
            string SynchronizationKey,
            int? DocReplacedByDocId,
            int? DocSearchId,
            int? TopPartyId,
            DateTime? DossierSeenDate,
            int? DossierPartyTypeId,
            int? outOfOfficeId,
            bool outOfOfficeEnabled,
            string outOfOfficeMessage,
            DateTime? outOfOfficeStartDate,
            DateTime? outOfOfficeEndDate,
            DateTime? outOfOfficeSeenDate,
            DateTime? lastUpdatedFromCPR,
            DateTime? lastUpdatedFromCPRAbonnement,
            bool IsCPRSubscriber,
            bool protectedAddress,
            string CPRStatusCode,
            string initials,
            string jobTitle,
            string externalInfoEmailAddress,
            bool online,
            bool noUnreadSync,
            bool isExtraEmail,
            int? accessRestrictedToUnitId,
            string accessRestrictedToUnitName,
            bool isDecentral,
            string trustName
            )
        {
            // Most parameters share their property's name and hide it, so the this. qualifier is
            // what makes each line set the property rather than assign the parameter to itself.
            this.Id = Id;
            this.NodeId = NodeId;
            this.DocId = DocId;
            this.IsOrganization = IsOrganization;
            this.Name = Name;
            this.OrganizationTitle = OrganizationTitle;
            this.Role = Role;
            this.OrganizationType = OrganizationType;
            this.AddressCo = AddressCo;
            this.AddressRoadName = AddressRoadName;
            this.AddressHouseNumber = AddressHouseNumber;
            this.AddressHouseLetter = AddressHouseLetter;
            this.AddressFloor = AddressFloor;
            this.AddressDoor = AddressDoor;
            this.Address1 = Address1;
            this.Address2 = Address2;
            this.CountryCode = CountryCode;
            this.PostalCode = PostalCode;
            this.City = City;
            this.Phone = Phone;
            this.MobilePhone = MobilePhone;
            this.Local = Local;
            this.PrivatePhone = PrivatePhone;
            this.Telefax = Telefax;
            this.EMail = EMail;
            this.EMailDomain = EMailDomain;
            // The parameter spelled EMailDomainMatching feeds the property EmailDomainMatching,
            // which OwnsDomain reads.
            this.EmailDomainMatching = EMailDomainMatching;
            this.Web = Web;
            this.ContactPerson = ContactPerson;
            this.IsSender = IsSender;
            this.IsReceiver = IsReceiver;
            this.Type = Type;
            this.DossierRead = DossierRead;
            this.Status = Status;
            this.Deadline = Deadline;
            this.MembershipId = MembershipId;
            this.MembershipOrganizationTitle = MembershipOrganizationTitle;
            this.MembershipOrganizationId = MembershipOrganizationId;
            this.DossierReadByUserOrg = DossierReadByUserOrg;
            this.SpecificPartyName = SpecificPartyName;
            this.SpecificPartyEmail = SpecificPartyEmail;
            this.MatchesNodeParty = MatchesNodeParty;
            this.SentByEmailAdress = SentByEmailAdress;
            this.SentByName = SentByName;
            this.DossierReadDate = DossierReadDate;
            this.AddedToInboxDate = AddedToInboxDate;
            this.IsUniqueName = IsUniqueName;
            this.ParentOrganizationName = ParentOrganizationName;
            this.MailServerAccountId = MailServerAccountId;
            this.MailServerAddress = MailServerAddress;
            this.CheckMailBox = CheckMailBox;
            this.AlwaysUseMailBox = AlwaysUseMailBox;
            this.PartyActive = PartyActive;
            // The parameter NodepartyActive, with a lower-case p, sets NodePartyActive.
            this.NodePartyActive = NodepartyActive;
            this.UpdatedByDocId = UpdatedByDocId;
            this.UpdatedByName = UpdatedByName;
            this.HasChildrenOrgs = HasChildrenOrgs;
            this.HasChildren = HasChildren;
            this.CVRCPR = CVRCPR;
            this.AuthorityId = AuthorityId;
            this.CVR_P = CVR_P;
            this.PostageGroup = PostageGroup;
            this.IsExternal = IsExternal;
            this.IsPrivate = IsPrivate;
            this.IsPrivateForMe = IsPrivateForMe;
            this.IsTopOrganizationType = IsTopOrganizationType;
            this.IsAuthority = IsAuthority;
            this.IsDistributionList = IsDistributionList;
            this.IsAccessGroup = IsAccessGroup;
            this.IsPrivateTop = IsPrivateTop;
            this.IsTeam = IsTeam;
            this.IsOperational = IsOperational;
            // These four access flags, like Id, NodeId, DocId, Name and Type, are inherited rather
            // than declared in this class.
            this.ReadAccessToNode = ReadAccessToNode;
            this.WriteAccessToNode = WriteAccessToNode;
            this.DocumentWriteAccess = DocumentWriteAccess;
            this.HasSecurityReadAccess = HasSecurityReadAccess;
            this.FromDistributionListId = FromDistributionListId;
            this.SynchronizationKey = SynchronizationKey;
            this.DocReplacedByDocId = DocReplacedByDocId;
            this.DocSearchId = DocSearchId;
            this.TopPartyId = TopPartyId;
            this.DossierSeenDate = DossierSeenDate;
            this.DossierPartyTypeId = DossierPartyTypeId;
            this.OutOfOfficeId = outOfOfficeId;
            this.OutOfOfficeEnabled = outOfOfficeEnabled;
            this.OutOfOfficeMessage = outOfOfficeMessage;
            this.OutOfOfficeStartDate = outOfOfficeStartDate;
            this.OutOfOfficeEndDate = outOfOfficeEndDate;
            this.OutOfOfficeSeenDate = outOfOfficeSeenDate;
            this.LastUpdatedFromCPR = lastUpdatedFromCPR;
            this.LastUpdatedFromCPRAbonnement = lastUpdatedFromCPRAbonnement;
            this.Initials = initials;
            this.IsCPRSubscriber = IsCPRSubscriber;
            this.ProtectedAddress = protectedAddress;
            this.CPRStatusCode = CPRStatusCode;
            this.JobTitle = jobTitle;
            this.ExternalInfoEmailAddress = externalInfoEmailAddress;
            this.Online = online;
            this.NoUnreadSync = noUnreadSync;
            this.IsExtraEmail = isExtraEmail;
            this.AccessRestrictedToUnitId = accessRestrictedToUnitId;
            this.AccessRestrictedToUnitName = accessRestrictedToUnitName;
            this.IsDecentral = isDecentral;
            this.TrustName = trustName;
        }
        #endregion Constructors
        #region CopyConstructors
        /// <summary>
        /// Copying properties has different result depending on the use of this.
        /// AutoMapper on the server does not seem to bother about the 2nd party being an EsdhParty
        /// The protobuf.Net on the client does not accept classes inheriting from System.Object 
        /// </summary>
        /// <param name="esdhparty">party to copy properties from</param>
        public EsdhParty(EsdhParty esdhparty)
        {
            // Clone builds its result through this constructor, so what a clone shares with its
            // source is decided here.
            CopyAllUsingIL(this, esdhparty);
        }
        
        
        #endregion CopyConstructors

        #region Static Helper methods

        /// <summary>
        /// Pairs with GetIdFromCorrelationId: docId 42 gives "Party-42", which parses back to 42.
        /// </summary>
        public static string CreateCorrelationId(long docId)
        {
            return "Party-" + docId;
        }

        /// <summary>
        /// Returns -1 for null, for a string without the case-sensitive "Party-" prefix, or for a
        /// tail that is not an int, such as "Party-x". CreateCorrelationId accepts a long, so an id
        /// above int.MaxValue fails TryParse here and also gives -1.
        /// </summary>
        public static int GetIdFromCorrelationId(string correlationId)
        {
            int docId;
            if (correlationId != null && correlationId.StartsWith("Party-") &&
                int.TryParse(correlationId.Substring("Party-".Length), out docId))
                return docId;

            return -1;
        }
        /// <summary>
        /// Instance form of the static check below, applied to this party's
        /// AccessRestrictedToUnitId.
        /// </summary>
        public bool CurrentUserHasRestrictedAccessToParty()
        {
            return CurrentUserHasRestrictedAccessToParty(AccessRestrictedToUnitId);
        }
        /// <summary>
        /// Returns true only when all three exemptions fail: the user lacks the
        /// CanSeePartiesWithLimittedAccess privilege, the party has a restricting unit, and that
        /// unit is not the user's OrganizationId. For example, with restriction unit 7 a user in
        /// organization 7 gets false and a user in 9 gets true. The current user service is
        /// resolved on every call.
        /// </summary>
        public static bool CurrentUserHasRestrictedAccessToParty(int? accessRestrictedToUnitId)
        {
            var userInfo = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;
            // The privilege check comes first, so a privileged user gets false whatever the unit.
            if (userInfo.HasUserPrivilege(RolePrivilege.PrivilegeTypeType.CanSeePartiesWithLimittedAccess))
                return false;
            if (!accessRestrictedToUnitId.HasValue)
                return false;
            if (accessRestrictedToUnitId == userInfo.OrganizationId)
                return false;
            return true;
        }

        /// <summary>
        /// Does nothing once Id is set, so an existing ReadAccessToNode value is kept. Otherwise
        /// ReadAccessToNode becomes true only when AuthorityId equals the given id.
        /// </summary>
        public void SetReadAccessToNodeBasedOnAuthority(int authorityId)
        {
            if (Id != null)
                return;
            ReadAccessToNode = IsInternalToAuthority(authorityId);
        }

        /// <summary>
        /// A null argument gives false even when AuthorityId is also null, so two missing
        /// authorities never count as a match.
        /// </summary>
        public bool IsInternalToAuthority(int? authorityId)
        {
            return authorityId.HasValue && AuthorityId == authorityId;
        }

        /// <summary>
        /// The exact complement, so a null authorityId makes every party external.
        /// </summary>
        public bool IsExternalToAuthority(int? authorityId)
        {
            return !IsInternalToAuthority(authorityId);
        }

        /// <summary>
        /// Requires PartyCategory.User, so a private or external person gives false even when the
        /// authority matches.
        /// </summary>
        public bool IsUserInAuthority(int? authority)
        {
            return IsUser && IsInternalToAuthority(authority);
        }

        /// <summary>
        /// Both come from PartyCategory's ordered checks, so an organization that is flagged
        /// IsPrivate or IsExternal is not an organizational unit here.
        /// </summary>
        public bool IsUser => PartyCategory == PartyCategory.User;
        public bool IsOrganizationalUnit => PartyCategory == PartyCategory.Unit;

        #endregion Static Helper methods

        /// <summary>
        /// Null becomes "", and longer text is cut to its first size characters; with size 10, a
        /// 12-character value keeps 10. Because of this, Name and OrganizationType always go into
        /// the table, as "" when null.
        /// </summary>
        private string SubstringWithLengthCheck(string s, int size)
        {
            if (s == null)
                return "";
            else
                return s.Length > size ? s.Substring(0, size) : s;
        }

        /// <summary>
        /// Formats a hashtable with the organization columns.
        /// </summary>
        /// <returns>The hashtable</returns>
        public Hashtable GetOrganizationHashtable()
        {
            // 35 only sets the table's starting capacity; it does not limit the number of entries.
            Hashtable ht = new Hashtable(35);
            // docTitle and organizationType are always added. The optional string columns below
            // are added only when non-null, so for a null value the key is left out. Every cap
            // truncates silently, for example AddressFloor to 10 characters and Name to 255.
            ht.Add("docTitle", SubstringWithLengthCheck(Name, 255));
            if(Initials != null)
                ht.Add("initials", SubstringWithLengthCheck(Initials, 255));
            ht.Add("organizationType", SubstringWithLengthCheck(OrganizationType, 30));

            if(AddressCo != null)
                ht.Add("organizationAddressCo", SubstringWithLengthCheck(AddressCo, 100));

            if(AddressRoadName != null)
                ht.Add("organizationAddressRoadName", SubstringWithLengthCheck(AddressRoadName, 100));

            if(AddressHouseNumber != null)
                ht.Add("organizationAddressHouseNumber", SubstringWithLengthCheck(AddressHouseNumber, 10));

            if(AddressFloor != null)
                ht.Add("organizationAddressFloor", SubstringWithLengthCheck(AddressFloor, 10));

            if(AddressDoor != null)
                ht.Add("organizationAddressDoor", SubstringWithLengthCheck(AddressDoor, 10));

            if(Address1 != null)
                ht.Add("organizationAddress1", SubstringWithLengthCheck(Address1, 255));

            if(Address2 != null)
                ht.Add("organizationAddress2", SubstringWithLengthCheck(Address2, 255));

            if(CountryCode != null)
                ht.Add("organizationCountryCode", SubstringWithLengthCheck(CountryCode, 255));

            if(PostalCode != null)
                ht.Add("organizationPostalCode", SubstringWithLengthCheck(PostalCode, 40));

            if(City != null)
                ht.Add("organizationCity", SubstringWithLengthCheck(City, 100));

            if(Phone != null)
                ht.Add("organizationPhone", SubstringWithLengthCheck(Phone, 50));

            if(MobilePhone != null)
                ht.Add("organizationMobilePhone", SubstringWithLengthCheck(MobilePhone, 50));

            if(Local != null)
                ht.Add("organizationLocal", SubstringWithLengthCheck(Local, 10));

            if(Telefax != null)
                ht.Add("organizationTelefax", SubstringWithLengthCheck(Telefax, 50));

            if(EMail != null)
                ht.Add("organizationEMail", SubstringWithLengthCheck(EMail, 100));

            if(EMailDomain != null)
                ht.Add("organizationEMailDomain", SubstringWithLengthCheck(EMailDomain, 100));

            if(Web != null)
                ht.Add("organizationWeb", SubstringWithLengthCheck(Web, 100));

            if(ContactPerson != null)
                ht.Add("organizationContactPerson", SubstringWithLengthCheck(ContactPerson, 255));

            if(MailServerAccountId != null)
                ht.Add("mailServerAccountId", SubstringWithLengthCheck(MailServerAccountId, 100));

            if(MailServerAddress != null)
                ht.Add("mailServerAddress", SubstringWithLengthCheck(MailServerAddress, 50));

            if(CVRCPR != null)
                ht.Add("organizationCvrNumber", SubstringWithLengthCheck(CVRCPR, 20));

            if(CVR_P != null)
                ht.Add("organizationCvr_PNumber", SubstringWithLengthCheck(CVR_P, 20));

            if(PostageGroup != null)
                ht.Add("organizationPostageGroup", SubstringWithLengthCheck(PostageGroup, 100));

            // Boolean columns are always written, including false.
            ht.Add("checkMailBox", CheckMailBox);
            ht.Add("alwaysUseMailBox", AlwaysUseMailBox);

            // Here, as for the two CPR update dates below, null is written as DBNull.Value, so the
            // key is always present. DocReplacedByDocId instead leaves its key out when null.
            if(AccessRestrictedToUnitId.HasValue)
                ht.Add("AccessRestrictedToUnitId", AccessRestrictedToUnitId);
            else
                ht.Add("AccessRestrictedToUnitId", System.DBNull.Value);

            if(SynchronizationKey != null)
                ht.Add("synchronizationKey", SubstringWithLengthCheck(SynchronizationKey, 255));

            if(DocReplacedByDocId.HasValue)
                ht.Add("docReplacedByDocId", DocReplacedByDocId);

            if(LastUpdatedFromCPR.HasValue)
                ht.Add("lastUpdatedFromCPR", LastUpdatedFromCPR);
            else
                ht.Add("lastUpdatedFromCPR", System.DBNull.Value);

            if(LastUpdatedFromCPRAbonnement.HasValue)
                ht.Add("lastUpdatedFromCPRAbonnement", LastUpdatedFromCPRAbonnement);
            else
                ht.Add("lastUpdatedFromCPRAbonnement", System.DBNull.Value);
            ht.Add("protectedAddress", ProtectedAddress);

            if(CPRStatusCode != null)
                ht.Add("CPRStatusCode", SubstringWithLengthCheck(CPRStatusCode, 10));

            if(ExternalInfoEmailAddress != null)
                ht.Add("externalInfoEmailAddress", SubstringWithLengthCheck(ExternalInfoEmailAddress, 100));

            ht.Add("NoUnreadSync", NoUnreadSync);

            return ht;
        }

        /// <summary>
        /// Sets the writeaccess related bools
        /// </summary>
        /// <param name="accessControl"></param>
        /// <returns></returns>
        public bool SetAccessRight(F2UserSettings.DossierAccessControl accessControl)
        {
            bool result;

            // The change is measured before the overwrite. Write sets only WriteAccessToNode,
            // DocumentWrite sets only DocumentWriteAccess, and any other value clears both. Moving
            // from Write to DocumentWrite flips both flags and returns true; applying Write twice
            // returns false the second time.
            result = (accessControl == F2UserSettings.DossierAccessControl.Write) != WriteAccessToNode ||
                    (accessControl == F2UserSettings.DossierAccessControl.DocumentWrite) != DocumentWriteAccess;
            
            WriteAccessToNode = accessControl == F2UserSettings.DossierAccessControl.Write;
            DocumentWriteAccess = accessControl == F2UserSettings.DossierAccessControl.DocumentWrite;

            return result;
        }

        public void CopyNodePartyPropertiesFrom(EsdhParty party)
        {
            // Only these three node-level values are copied; all other fields of this party stay
            // as they are.
            ReadAccessToNode = party.ReadAccessToNode;
            WriteAccessToNode = party.WriteAccessToNode;
            Type = party.Type;
        }

        /// <summary>
        /// Checks if the party is in the list, matching on NodeId or DocId
        /// </summary>
        /// <param name="party"></param>
        /// <param name="theList"></param>
        /// <returns></returns>
        public static bool InList(EsdhParty party, List<EsdhParty> theList)
        {
            // NodeId is tried before DocId, and a match needs non-null values on both sides, so
            // parties with null ids never match. theList must not be null.
            foreach(EsdhParty tmpparty in theList)
            {
                if((party.NodeId != null && tmpparty.NodeId != null &&
                    party.NodeId == tmpparty.NodeId) ||
                    (party.DocId != null && tmpparty.DocId != null &&
                    party.DocId == tmpparty.DocId))
                {
                    return true;
                }
            }
            return false;
        }

        public void InitAsReceiverRegistration(DateTime? deadline)
        {
            // Sets only these three fields; IsReceiver, IsSender and the read state are left as
            // they are.
            Type = PartyType.ReceiverRegistration;
            Status = DossierStatusTypes.InProgress;
            Deadline = deadline;
        }

        public override string ToString()
        {
            // String conversion gives LongName, so a non-unique party prints with its qualifier.
            return LongName;
        }

        /// <summary>
        /// The events are static: a handler receives notifications for every party, and it stays
        /// subscribed, keeping its target referenced, until it is removed.
        /// </summary>
        public static event PartyEventHandler PartyCreated;
        public static event PartyUpdatedHandler PartyUpdated;
        public static event PartyEventHandler PartyDeleted;
        public static event PartyEventHandler PartyReactivated;

        public delegate void PartyEventHandler(object sender, EsdhParty party, List<EsdhParty> parents);

        /// <summary>
        /// The former and new parent lists are meaningful when changedParents is true. The short
        /// DoPartyUpdated overload passes null for both.
        /// </summary>
        public delegate void PartyUpdatedHandler(
            object sender, EsdhParty party,
            bool changedParents, List<EsdhParty> formerParents, List<EsdhParty> newParents,
            bool changedChildren);

        /// <summary>
        /// Raising with no subscribers is a no-op because of the null check. The parents list is
        /// handed to handlers unchanged.
        /// </summary>
        public static void DoPartyCreated(object sender, EsdhParty party, List<EsdhParty> parents)
        {
            if (PartyCreated != null)
                PartyCreated(sender, party, parents);
        }

        /// <summary>
        /// For updates without hierarchy changes: it reports no parent or child change and passes
        /// null lists, so handlers must accept null parent lists.
        /// </summary>
        public static void DoPartyUpdated(object sender, EsdhParty party)
        {
            DoPartyUpdated(sender, party, false, null, null, false);
        }
        public static void DoPartyUpdated(object sender, EsdhParty party,
            bool changedParents, List<EsdhParty> formerParents, List<EsdhParty> newParents,
            bool changedChildren)
        {
            if (PartyUpdated != null)
                PartyUpdated(sender, party, changedParents, formerParents, newParents, changedChildren);
        }

        public static void DoPartyDeleted(object sender, EsdhParty party, List<EsdhParty> parents)
        {
            if (PartyDeleted != null)
                PartyDeleted(sender, party, parents);
        }

        public static void DoPartyReactivated(object sender, EsdhParty party, List<EsdhParty> parents)
        {
            if (PartyReactivated != null)
                PartyReactivated(sender, party, parents);
        }

        public static bool ListContainsParty(List<EsdhParty> parties, EsdhParty party)
        {
            // A null party is never contained. The parties list itself must not be null.
            if (party == null)
                return false;

            foreach (var p in parties)
            {
                // A party without DocId matches an entry that also lacks DocId and has the same
                // Id; two null Ids also compare equal here. A party with a DocId matches on DocId
                // alone.
                if (party.DocId == null && p.DocId == null && (party.Id == p.Id))
                    return true;

                if (p != null && party.DocId != null && (p.DocId == party.DocId))
                    return true;
            }

            return false;
        }

        public static bool ListContainsParty(List<EsdhParty> parties, int docId)
        {
            // Unlike the overload above, a null list returns false. Entries without a DocId never
            // match.
            if (parties == null)
                return false;

            foreach (var p in parties)
            {
                if (p.DocId != null && (docId == p.DocId))
                    return true;
            }

            return false;
        }

        public SimpleParty ToSimpleParty()
        {
            // The positional arguments must follow SimpleParty's constructor order exactly, and
            // the last argument is always the constant false.
            return new SimpleParty(DocId, Id, MembershipId, IsOrganization, Name, OrganizationTitle, Role, EMail, OrganizationType,
                            ParentOrganizationName, IsExternal, IsDistributionList, AuthorityId, MailServerAccountId, SpecificPartyName,
                            SpecificPartyEmail, SentByEmailAdress, SentByName, MembershipOrganizationTitle, OutOfOfficeEnabled,
                            OutOfOfficeMessage, OutOfOfficeStartDate, OutOfOfficeEndDate, PartyActive, false);
        }

        public SearchParty ToSearchParty()
        {
            return new SearchParty(this);
        }

        public ChatParty ToChatParty()
        {
            // DisplayTitle is computed once here, so this conversion needs the settings service
            // that CreateDisplayTitle resolves.
            return new ChatParty(DocId, Id, MembershipId, DisplayTitle,
                 IsDistributionList, IsOrganization, Name, Role, OrganizationTitle, Initials, EMail, OutOfOfficeEnabled, OutOfOfficeMessage,
                 OutOfOfficeStartDate, OutOfOfficeEndDate, PartyActive, Online);
        }

        /// <summary>
        /// To get really nice internal stuff like DocId of the organizational unit itself
        /// </summary>
        /// <returns></returns>
        public UserReference ToUserReference()
        {
            // DocId.Value throws InvalidOperationException when DocId is null, so call this only
            // on parties that have a DocId.
            return new UserReference
            {
                DocId = DocId.Value,
                MembershipId = MembershipId,
            };
        }

        public ListNodeParty ToNodeParty(ListNodeParty specificParty)
        {
            // Id.Value throws when Id is null, so this works only for parties that already have an
            // Id. The long Id is cast to int.
            return new ListNodeParty()
            {
                Id = (int)Id.Value,
                DocId = DocId,
                MembershipId = MembershipId,
                Name = Name,
                Email = EMail,
                DisplayTitle = DisplayTitle,
                IsDistributionList = IsDistributionList,
                IsPrivate = IsPrivate,
                IsPrivateForMe = IsPrivateForMe,
                IsOrganization = IsOrganization,
                SpecificParty = specificParty,
                RegistryPartyActive = PartyActive
            };
        }

        public EsdhParty ToCleanParty()
        {
            // The new party gets contact and address data plus DocId, MembershipId and
            // MembershipOrganizationId. Id, NodeId, the access flags, IsExternal, the other kind
            // flags apart from IsOrganization, TrustName, and all dossier and out-of-office state
            // keep their defaults.
            return new EsdhParty()
            {
                Name = Name,
                DocId = DocId,
                IsOrganization = IsOrganization,
                OrganizationTitle = OrganizationTitle,
                OrganizationType = OrganizationType,
                Role = Role,
                MembershipId = MembershipId,
                MembershipOrganizationId = MembershipOrganizationId,
                AddressCo = AddressCo,
                AddressRoadName = AddressRoadName,
                AddressHouseNumber = AddressHouseNumber,
                AddressHouseLetter = AddressHouseLetter,
                AddressFloor = AddressFloor,
                AddressDoor = AddressDoor,
                Address1 = Address1,
                Address2 = Address2,
                CountryCode = CountryCode,
                PostalCode = PostalCode,
                City = City,
                Phone = Phone,
                MobilePhone = MobilePhone,
                Local = Local,
                PrivatePhone = PrivatePhone,
                Telefax = Telefax,
                EMail = EMail,
                Web = Web,
                ContactPerson = ContactPerson,
                SentByEmailAdress = SentByEmailAdress,
                SentByName = SentByName,
                CVRCPR = CVRCPR,
                CVR_P = CVR_P,
                PostageGroup = PostageGroup,
                ProtectedAddress = ProtectedAddress,
                IsExtraEmail = IsExtraEmail
            };
        }

        /// <summary>
        /// Checks that the supplied esdhParty has a the same docId og membershipId as the current instance
        /// </summary>
        /// <param name="esdhParty"></param>
        /// <returns></returns>
        public bool IsSamePerson(EsdhParty esdhParty)
        {
            // Nullable comparisons treat two nulls as equal, so two parties with neither DocId nor
            // MembershipId count as the same person. DocId 5 with MembershipId 3 against DocId 5
            // with no MembershipId gives false.
            if (DocId != esdhParty.DocId)
                return false;

            if (MembershipId != esdhParty.MembershipId)
                return false;

            return true;
        }

        public bool IsPartyReallyChanged(EsdhParty esdhParty)
        {
            // Returns false only when every listed field matches. Fields outside the list, such as
            // IsExternal, IsOrganization, IsPrivate, the access flags, DossierRead, Status and the
            // out-of-office data, can differ without counting as a change. Strings compare
            // ordinally, so a change in case alone counts.
            if (DocId == esdhParty.DocId &&
                Id == esdhParty.Id &&
                NodeId == esdhParty.NodeId &&
                Name == esdhParty.Name &&
                OrganizationTitle == esdhParty.OrganizationTitle &&
                Role == esdhParty.Role &&
                OrganizationType == esdhParty.OrganizationType &&
                AddressCo == esdhParty.AddressCo &&
                AddressRoadName == esdhParty.AddressRoadName &&
                AddressHouseNumber == esdhParty.AddressHouseNumber &&
                AddressHouseLetter == esdhParty.AddressHouseLetter &&
                AddressFloor == esdhParty.AddressFloor &&
                AddressDoor == esdhParty.AddressDoor &&
                Address1 == esdhParty.Address1 &&
                Address2 == esdhParty.Address2 &&
                CountryCode == esdhParty.CountryCode &&
                PostalCode == esdhParty.PostalCode &&
                City == esdhParty.City &&
                Phone == esdhParty.Phone &&
                MobilePhone == esdhParty.MobilePhone &&
                Local == esdhParty.Local &&
                PrivatePhone == esdhParty.PrivatePhone &&
                Telefax == esdhParty.Telefax &&
                EMail == esdhParty.EMail &&
                EMailDomain == esdhParty.EMailDomain &&
                Web == esdhParty.Web &&
                ContactPerson == esdhParty.ContactPerson &&
                Type == esdhParty.Type &&
                Deadline == esdhParty.Deadline &&
                DossierSeenDate == esdhParty.DossierSeenDate &&
                MembershipId == esdhParty.MembershipId &&
                DossierReadByUserOrg == esdhParty.DossierReadByUserOrg &&
                EmailDomainMatching == esdhParty.EmailDomainMatching &&
                SpecificPartyName == esdhParty.SpecificPartyName &&
                SpecificPartyEmail == esdhParty.SpecificPartyEmail &&
                SentByName == esdhParty.SentByName &&
                DossierReadDate == esdhParty.DossierReadDate &&
                SentByEmailAdress == esdhParty.SentByEmailAdress &&
                MailServerAccountId == esdhParty.MailServerAccountId &&
                MailServerAddress == esdhParty.MailServerAddress &&
                CheckMailBox == esdhParty.CheckMailBox &&
                AlwaysUseMailBox == esdhParty.AlwaysUseMailBox &&
                DocReplacedByDocId == esdhParty.DocReplacedByDocId &&
                DocSearchId == esdhParty.DocSearchId &&
                TopPartyId == esdhParty.TopPartyId &&
                CVRCPR == esdhParty.CVRCPR &&
                AuthorityId == esdhParty.AuthorityId &&
                CVR_P == esdhParty.CVR_P &&
                PostageGroup == esdhParty.PostageGroup &&
                ProtectedAddress == esdhParty.ProtectedAddress &&
                CPRStatusCode == esdhParty.CPRStatusCode)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Tries to trim the EMail and MailServerAccountId, and throws an exception if there the email address is missing the "@" character
        /// </summary>
        public void TrimAndValidateEmailAndAccounts()
        {
            // Null or empty values skip validation, so a field can be cleared. A non-empty value
            // is trimmed before it is validated and stored. EMail is handled first, so an invalid
            // EMail throws before ExternalInfoEmailAddress is trimmed.
            if (!string.IsNullOrEmpty(EMail))
            {
                EMail = EMail.Trim();
                ValidateEmail(EMail, _("EMail"));
            }

            if (!string.IsNullOrEmpty(ExternalInfoEmailAddress))
            {
                ExternalInfoEmailAddress = ExternalInfoEmailAddress.Trim();
                ValidateEmail(ExternalInfoEmailAddress, _("External infomail"));
            }

            // Trimmed but never validated; null stays null.
            MailServerAccountId = MailServerAccountId?.Trim();
        }

        /// <summary>
        /// The reason IsValidEMail leaves in message is placed after a first line naming the field,
        /// and the combined text is thrown as InvalidEmailException.
        /// </summary>
        private static void ValidateEmail(string email, string fieldName)
        {
            string message = "";

            if (!email.IsValidEMail(ref message))
            {
                message = _("Could not update the mail field '{0}' due to the following error:", fieldName) + Environment.NewLine + message;
                throw new InvalidEmailException(message);
            }
        }

        /// <summary>
        /// Checks whether this contact party owns the emailDomain selected in the email extra config processor
        /// </summary>
        /// <param name="emailDomain">the email domain from the received email address</param>
        /// <returns></returns>
        public bool OwnsDomain(string emailDomain)
        {
            // Every condition must hold, so only an active external organization with
            // EmailDomainMatching set can own a domain. The comparison is exact and
            // case-sensitive, so "Example.org" does not match "example.org". A blank value on
            // either side never matches.
            return EmailDomainMatching
              && IsOrganization
              && PartyActive
              && IsExternal
              && !string.IsNullOrWhiteSpace(emailDomain)
              && !string.IsNullOrWhiteSpace(EMailDomain)
              && emailDomain == EMailDomain;
        }

        /// <summary>
        /// This method is called when we have a new instance that we have obtained from updateexternal resolver not to copy old properties from a clientmodel that had a docid of 0.
        /// </summary>
        public void CleanInstance()
        {
            // Clears only these three identity keys; NodeId and every other field are kept.
            Id = null;
            DocId = null;
            MembershipId = null;
        }

        /// <summary>
        /// Email if it's not blank or name otherwise
        /// </summary>
        public string SearchText => string.IsNullOrWhiteSpace(EMail) ? Name : EMail;

        /// <summary>
        /// Deep copy this party
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            // Overrides the base Clone, so a caller cloning through the base type still gets an
            // EsdhParty built by the copy constructor.
            return new EsdhParty(this);
        }

        public int GetIdentifier()
        {
            // Every party without a DocId reports 0, so such parties share one identifier.
            return this.DocId ?? 0;
        }

        public bool AreEqual(ICollectionViewItemIdentifier obj)
        {
            // Equals is not overridden in this class, so the inherited implementation decides;
            // this is not the same as comparing GetIdentifier values.
            return Equals(obj);
        }
    }
}
