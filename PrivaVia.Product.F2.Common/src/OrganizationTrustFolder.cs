/*
 * Holds one organization membership as a mutable record: organization identity and initials, role,
 * node, email address, membership id and start date, and a decentral flag. Values come either from
 * the full constructor or are set one property at a time after the parameterless constructor, and
 * OrganizationAndRole and ToString build a display label from the name and role.
 */
using System;

namespace PrivaVia.Product.F2.Common
{
    public class OrganizationTrustFolder
    {

        private Int32  _OrganizationId;
        public Int32 OrganizationId {
            get { return _OrganizationId; }
            set { _OrganizationId = value; }
        }

        private string _OrganizationName;
        public string OrganizationName {
            get { return _OrganizationName; }
            set { _OrganizationName = value; }
        }

        public string OrganizationInitials { get; set; }


        /// <summary>
        /// Returns an empty string when OrganizationName is null or empty, otherwise "name (role)":
        /// name "Sales" with role "Editor" gives "Sales (Editor)", and a null role gives "Sales
        /// ()".
        /// </summary>
        public string OrganizationAndRole
        {
            get
            {
                if (string.IsNullOrEmpty(OrganizationName))
                    return "";
                else
                    return string.Format("{0} ({1})", OrganizationName, RoleName);
            }
        }

        private string _RoleName;
        public string RoleName {
            get { return _RoleName; }
            set { _RoleName = value; }
        }

        private long _NodeId;
        public long NodeId {
            get { return _NodeId; }
            set { _NodeId = value; }
        }

        private string _emailAddress;
        public string EmailAddress
        {
            get { return _emailAddress; }
            set
            {
                _emailAddress = value;
            }
        }

        private int _membershipId;
        public int MembershipId
        {
            get { return _membershipId; }
            set { _membershipId = value; }
        }
        
        public DateTime MembershipStartDate { get; set; }

        public bool IsDecentral { get; set; }



        /// <summary>
        /// Leaves every field at its default, so OrganizationAndRole yields "" until
        /// OrganizationName is set.
        /// </summary>
        public OrganizationTrustFolder()
        { }


        /// <summary>
        /// Stores each argument as given, with no checks, so null strings stay null.
        /// </summary>
        public OrganizationTrustFolder(Int32 organizationId, string organizationName, string organizationInitials, string roleName, long nodeId, string EmailAddress, Int32 membershipId, DateTime membershipStartDate,bool isDecentral)
        {
            this._OrganizationId = organizationId;
            this._OrganizationName = organizationName;
            this.OrganizationInitials = organizationInitials;
            this._RoleName = roleName;
            this._NodeId = nodeId;
            this._emailAddress = EmailAddress;
            this._membershipId = membershipId;
            MembershipStartDate = membershipStartDate;
            this.IsDecentral = isDecentral;
        }


        /// <summary>
        /// Returns the same label, so an instance without an organization name prints as an empty
        /// string.
        /// </summary>
        public override string ToString()
        {
            return OrganizationAndRole;
        }
    }
}
