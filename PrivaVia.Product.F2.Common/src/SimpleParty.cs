/*
 * Holds the data for one party (a person, an organization or a membership) as a serializable set
 * of properties, and turns that data into display text. LongName, NameAndOrganization and
 * DisplayTitle each format the same fields in their own way, and DisplayTitle also adds localized
 * wording. IsInternalToAuthority compares the party's authority with a caller's authority. InList
 * finds a party in a list by DocId, or by Id when DocId is absent.
 */
namespace PrivaVia.Product.F2.Common
{
    using PrivaVia.Utility;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Class for representing an Employee, a Organization, optional as member (memebership) of a organization
    /// </summary>
    [Serializable]
    public class SimpleParty : GenericBase
    {
        /// <summary>
        /// DocId and Id are the keys InList matches on: DocId when it has a value, otherwise Id, so
        /// a party can be found with either one set.
        /// </summary>
        private Nullable<int> _docId;
        private Nullable<long> _id;
        private Nullable<int> _membershipId;
        private Nullable<int> _authorityId;
        private bool _isOrganization;
        private string _organizationTitle;
        private string _role;
        private string _name;
        private string _eMail;
        private string _organizationType;
        private string _parentOrganizationName;
        private string _mailServerAccountId;
        /// <summary>
        /// These two flags pick the LongName format, and IsExternalPart is tested first, so an
        /// external party never gets the organization-style suffix.
        /// </summary>
        private bool _isExternalPart;
        private bool _isDistributionList;
        /// <summary>
        /// The sent-by and specific-party fields are read only by DisplayTitle here, where they
        /// replace or extend the text built from Name, EMail and membership data.
        /// </summary>
        private string _sentByName;
        private string _sentByEmailAdress;
        private string _specificPartyName;
        private string _specificPartyEmail;
        private string _membershipOrganizationTitle;
        private string _outOfOfficeMessage;
        private bool _outOfOfficeEnabled;
        private DateTime? _outOfOfficeEndDate;
        private bool _active;
        private bool _online;

        public Nullable<int> DocId
        {
            get { return _docId; }
            set { _docId = value; }
        }

        public Nullable<long> Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public Nullable<int> MembershipId
        {
            get { return _membershipId; }
            set { _membershipId = value; }
        }

        [NonUIProperty]
        public bool IsOrganization
        {
            get { return _isOrganization; }
            set { _isOrganization = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        [NonUIProperty]
        public string SpecificPartyName
        {
            get { return _specificPartyName; }
            set { _specificPartyName = value; }
        }

        [NonUIProperty]
        public string SpecificPartyEmail
        {
            get { return _specificPartyEmail; }
            set { _specificPartyEmail = value; }
        }

        [NonUIProperty]
        public string SentByEmailAdress
        {
            get { return _sentByEmailAdress; }
            set { _sentByEmailAdress = value; }
        }
        [NonUIProperty]
        public string SentByName
        {
            get { return _sentByName; }
            set { _sentByName = value; }
        }

        /// <summary>
        /// Empty if not a organization
        /// </summary>
        public string ParentOrganizationName
        {
            get { return _parentOrganizationName; }
            set { _parentOrganizationName = value; }
        }

        public string MembershipOrganizationTitle
        {
            get { return _membershipOrganizationTitle; }
            set { _membershipOrganizationTitle = value; }
        }

        /// <summary>
        /// Title of the organization this party belongs to.
        /// Empty if not a organization
        /// </summary>
        public string OrganizationTitle
        {
            get { return _organizationTitle; }
            set { _organizationTitle = value; }
        }

        /// <summary>
        /// Role of the individual or group in the organization
        /// </summary>
        public string Role
        {
            get { return _role; }
            set { _role = value; }
        }

        public string EMail
        {
            get { return _eMail; }
            set { _eMail = value; }
        }

        public string MailServerAccountId
        {
            get { return _mailServerAccountId; }
            set { _mailServerAccountId = value; }
        }

        /// <summary>
        /// Empty if not a organization
        /// </summary>
        public string OrganizationType
        {
            get { return _organizationType; }
            set { _organizationType = value; }
        }

        /// <summary>
        /// True if a person or distribution list from Email address catalog
        /// Ie. not a part of the internal organization.
        /// </summary>
        public bool IsExternalPart
        {
            get { return _isExternalPart; }
            set { _isExternalPart = value; }
        }

        /// <summary>
        /// True if person is just an e-mail address alias
        /// </summary>
        public bool IsDistributionList
        {
            get { return _isDistributionList; }
            set { _isDistributionList = value; }
        }

        /// <summary>
        /// AuthorityId for internal parties.
        /// No value for external parties.
        /// </summary>
        public Nullable<int> AuthorityId
        {
            get { return _authorityId; }
            set { _authorityId = value; }
        }

        [NonUIProperty]
        public string OutOfOfficeMessage
        {
            get { return _outOfOfficeMessage; }
            set { _outOfOfficeMessage = value; }
        }

        [NonUIProperty]
        public bool OutOfOfficeEnabled
        {
            get { return _outOfOfficeEnabled; }
            set { _outOfOfficeEnabled = value; }
        }

        [NonUIProperty]
        public DateTime? OutOfOfficeStartDate { get; set; }

        [NonUIProperty]
        public DateTime? OutOfOfficeEndDate
        {
            get { return _outOfOfficeEndDate; }
            set { _outOfOfficeEndDate = value; }
        }

        [NonUIProperty]
        public bool Active
        {
            get { return _active; }
            set { _active = value; }
        }

        [NonUIProperty]
        public bool Online
        {
            get { return _online; }
            set { _online = value; }
        }

        /// <summary>
        /// Leaves every id and date null, every flag false and every string null; callers fill the
        /// object through the setters.
        /// </summary>
        public SimpleParty()
        {
        }

        /// <summary>
        /// Copies every argument into its backing field; online is optional and defaults to false.
        /// SentByEmailAdress comes before SentByName in the parameter list but is stored after it,
        /// so positional callers must follow the parameter order, not the field order.
        /// </summary>
        public SimpleParty(
            Nullable<int> DocId,
            Nullable<long> Id,
            Nullable<int> MembershipId,
            bool IsOrganization,
            string Name,
            string OrganizationTitle,
            string role,
            string EMail,
            string OrganizationType,
            string parentOrganizationName,
            bool isExternalPart,
            bool isDistributionList,
            Nullable<int> authorityId,
            string mailServerAccountId,
            string specificPartyName,
            string specificPartyEmail,
            string SentByEmailAdress,
            string SentByName,
            string MembershipOrganizationTitle,
            bool outOfOfficeEnabled,
            string outOfOfficeMessage,
            DateTime? outOfOfficeStartDate,
            DateTime? outOfOfficeEndDate,
            bool active,
            bool online = false
            )
        {
            this._id = Id;
            this._docId = DocId;
            this._membershipId = MembershipId;
            this._isOrganization = IsOrganization;
            this._name = Name;
            this._organizationTitle = OrganizationTitle;
            this.Role = role;
            this._eMail = EMail;
            this._organizationType = OrganizationType;
            this._parentOrganizationName = parentOrganizationName;
            this._isExternalPart = isExternalPart;
            this._isDistributionList = isDistributionList;
            this._authorityId = authorityId;
            this._mailServerAccountId = mailServerAccountId;
            this._specificPartyName = specificPartyName;
            this._specificPartyEmail = specificPartyEmail;
            this._sentByName = SentByName;
            this._sentByEmailAdress = SentByEmailAdress;
            // The parameter has the same name as the property, so this. makes the left side the
            // property and the right side the parameter.
            this.MembershipOrganizationTitle = MembershipOrganizationTitle;
            this._outOfOfficeMessage = outOfOfficeMessage;
            this._outOfOfficeEnabled = outOfOfficeEnabled;
            this.OutOfOfficeStartDate = outOfOfficeStartDate;
            this._outOfOfficeEndDate = outOfOfficeEndDate;
            this._active = active;
            this._online = online;
        }

        /// <summary>
        /// Fills the new instance from PartyListElement through
        /// ReflectionHelper.MapPropertiesRecursive instead of field by field, so what gets copied
        /// depends on that helper.
        /// </summary>
        public SimpleParty(SimpleParty PartyListElement)
        {
            ReflectionHelper.MapPropertiesRecursive(PartyListElement, this);
        }

        /// <summary>
        /// Builds "Name (detail)", where the detail depends on the kind of party: external gives
        /// EMail, internal organization gives ParentOrganizationName (prefixed with
        /// OrganizationType and a colon for a distribution list), and internal person gives
        /// OrganizationTitle. For example, an internal organization distribution list named "Sales"
        /// with type "Team" under "HQ" yields "Sales (Team:HQ)".
        /// </summary>
        public string LongName
        {
            get
            {
                // When Name is null or empty, Name is returned unchanged, so there are never empty
                // brackets with no name in front.
                if (!String.IsNullOrEmpty(Name))
                {
                    if (IsExternalPart)
                    {
                        if (String.IsNullOrEmpty(EMail))
                            return Name;
                        else
                            return Name + " (" + EMail + ")";
                    }
                    else
                    {
                        if (IsOrganization)
                        {
                            if (IsDistributionList)
                                return Name + " (" + OrganizationType + ":" + ParentOrganizationName + ")";
                            else
                                return Name + " (" + ParentOrganizationName + ")";
                        }
                        else
                            return Name + " (" + OrganizationTitle + ")";
                    }
                }
                else
                {
                    return Name;
                }
            }
        }

        /// <summary>
        /// Always uses the "{0} ({1})" format; String.Format renders a null OrganizationTitle as
        /// empty, so a party without one yields "Ann ()".
        /// </summary>
        public string NameAndOrganization
        {
            get
            {
                return String.Format("{0} ({1})", Name, OrganizationTitle);
            }
        }

        /// <summary>
        /// Checking HasValue first makes a null argument return false; without it, the lifted ==
        /// would report two null authorities as equal and treat an external party as internal.
        /// </summary>
        public bool IsInternalToAuthority(int? myAuthorityId)
        {
            return myAuthorityId.HasValue && AuthorityId == myAuthorityId;
        }

        /// <summary>
        /// Static delegate named _ that forwards text and format arguments to
        /// FileLocalizer.Default.Localize, so the localized phrases in DisplayTitle read inline.
        /// </summary>
        static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
        /// <summary>
        /// This title is compatible to what Expo is presenting
        /// </summary>
        public string DisplayTitle
        {
            // Builds a base text first, then may replace or extend it with the specific party, and
            // finally appends a sent-by note. The steps run in this order, so the sent-by note
            // always comes last.
            get
            {
                string result;
                // Base text: a distribution list gets the localized list label. An organization,
                // or a party with no membership title, gets "Name (EMail)", or just Name when
                // EMail is empty. Otherwise the result is "Name (Role,
                // MembershipOrganizationTitle)", for example "Ann (Clerk, Finance)".
                if (this.IsDistributionList)
                    result = String.Format("{0} ({1})"
                        , this.Name
                        , _("Distributionlist")
                        );
                else if (this.IsOrganization || String.IsNullOrEmpty(this.MembershipOrganizationTitle))
                {
                    if (!String.IsNullOrEmpty(this.EMail))
                        result = String.Format("{0} ({1})"
                                             , this.Name
                                             , this.EMail);
                    else
                        result = this.Name;
                }
                else
                {
                    result = String.Format("{0} ({1}, {2})"
                                         , this.Name
                                         , this.Role
                                         , this.MembershipOrganizationTitle);
                }
                // A specific party name discards the base text entirely, for example "Desk (Ann)",
                // or "Desk (Ann: d@x)" when the specific email differs from that name. A specific
                // email without a name is appended to the base text instead.
                if (!String.IsNullOrEmpty(SpecificPartyName))
                {
                    if (String.IsNullOrEmpty(SpecificPartyEmail) || SpecificPartyEmail == SpecificPartyName)
                        result = String.Format("{1} ({0})"
                                             , this.Name
                                             , this.SpecificPartyName);
                    else
                        result = String.Format("{1} ({0}: {2})"
                                             , this.Name
                                             , this.SpecificPartyName
                                             , this.SpecificPartyEmail);
                }
                else if (!String.IsNullOrEmpty(SpecificPartyEmail))
                    result = String.Format("{0} ({1})"
                                         , result
                                         , this.SpecificPartyEmail);

                // When SentByName differs from Name, both the sender's name and address are shown,
                // or only the name when the two are equal. When SentByName equals Name, the
                // address is shown only if it differs from both the party's own EMail and
                // SentByName, so sending on one's own behalf from one's own address adds nothing.
                if (!String.IsNullOrEmpty(this.SentByEmailAdress) || !String.IsNullOrEmpty(this.SentByName))
                {
                    if (this.SentByName != this.Name)
                    {
                        if (this.SentByEmailAdress != this.SentByName)
                            result = result + " " + _("Sent by {0}: {1}", this.SentByName, this.SentByEmailAdress);
                        else
                            result = result + " " + _("Sent by {0}", this.SentByName);
                    }
                    else
                    {
                        if (this.SentByEmailAdress != this.EMail && this.SentByEmailAdress != this.SentByName)
                            result = result + " " + _("Sent by {0}", this.SentByEmailAdress);
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Returns true at the first element whose key equals party's. Only one key is used: DocId
        /// when party has one, so elements without a DocId never match; otherwise Id. If party has
        /// neither key, the result is false for any list. An empty list gives false, and theList
        /// must not be null for the foreach to run.
        /// </summary>
        public static Boolean InList(
                  SimpleParty party
                , List<SimpleParty> theList
                )
        {
            foreach (SimpleParty ob in theList)
            {
                if (party.DocId.HasValue)
                {
                    if (ob.DocId.HasValue && party.DocId == ob.DocId) return true;
                }
                else if (party.Id.HasValue)
                {
                    if (ob.Id.HasValue && party.Id == ob.Id) return true;
                }
            }
            return false;
        }

    }
}
