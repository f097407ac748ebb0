/*
 * Represents one membership row that ties a staff member to an organization with a trust code.
 * Some fields are declared as derived from SQL, and several flags are computed in memory and
 * excluded from the mapping. Equality treats a missing StaffId as matching any staff, and the hash
 * covers only the fields that equality always compares. Sorting builds a pipe-delimited text key
 * from fields that are set on both sides and compares those strings.
 */
using System;
using System.Linq;
using System.Text;
using PrivaVia.Database.Generic;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.Members
{
    [Serializable]
    [Relation("Membership")]
    public class MembershipObject : IComparable<MembershipObject>
    {
        public MembershipObject() { }

        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public int? Id { get; set; }

        public int? StaffId { get; set; }

        /// <summary>
        /// Declared as derived from a subquery that looks up the user id in userdetails by this
        /// membership's StaffId.
        /// </summary>
        [Mapping(Field.Derived, Sql = "select userid from userdetails where userdetails.StaffId = membership.StaffId")]
        public int? UserDocId { get; set; }
        
        public int TrustCode { get; set; }

        [Mapping(Field.Derived, Sql = "TrustName")]
        public string TrustName { get; set; }

        [Mapping(Field.Derived, Sql = "TrustCategory")]
        public string TrustCategory { get; set; }

        [Mapping(Field.Derived, Sql = "IsDecentral")]
        public bool IsDecentral { get; set; }

        [Mapping(Field.Derived, Sql = "docTitle")]
        public string OrganizationTitle { get; set; }

        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public DateTime? CreatedDate { get; set; }
        public int OrgId { get; set; }

        [Mapping(Field.Derived, Sql = "docSearchId")]
        public int OrganizationDocSearchId { get; set; }

        public long CreatedByStaffId { get; set; }
        public Int64? CreatedByLoggedOnStaffId { get; set; }

        [NonUIProperty]
        [Mapping(Field.Ignored)]
        public bool IsActive
        {
            get
            {
                // Active when any start date is not after now and any end date is after now; a
                // null bound is open. Start yesterday with no end gives true, while an end equal
                // to now gives false because the end is exclusive. It uses local time.
                return (StartDate != null && StartDate <= DateTime.Now || StartDate == null) &&
                (EndDate != null && EndDate > DateTime.Now || EndDate == null);
            }
        }

        [NonUIProperty]
        [Mapping(Field.Ignored)]
        public bool IsJob
        {
            get
            {
                // Compares the lowercased category, so "Job" and "JOB" both match, while null or
                // empty gives false.
                return (!string.IsNullOrEmpty(this.TrustCategory) &&
                        this.TrustCategory.ToLower() == "job");
            }
        }

        [NonUIProperty]
        [Mapping(Field.Ignored)]
        public bool IsTeamMember
        {
            get
            {
                // Same check as IsJob but for "teammember", so "TeamMember" matches.
                return (!string.IsNullOrEmpty(this.TrustCategory) &&
                        this.TrustCategory.ToLower() == "teammember");
            }
        }




        public override bool Equals(object obj)
        {
            var toCompare = obj as MembershipObject;
            if (toCompare == null) return false;

            // OrgId and TrustCode must match, and StaffId only counts when both sides have one.
            // For example, staff 5 and no staff with the same org and trust are equal, while staff
            // 5 and staff 6 are not.
            return this.OrgId == toCompare.OrgId && this.TrustCode == toCompare.TrustCode &&
                (this.StaffId == null || toCompare.StaffId == null || this.StaffId == toCompare.StaffId);
        }

        /// <summary>
        /// The hash uses only OrgId and TrustCode, since StaffId can act as a wildcard in Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCodeHelper.CalculateHash(OrgId, TrustCode);
        }

        private string GetStringValue(bool includeStaffId, bool includeId)
        {
            var stringBuilder = new StringBuilder();
            // A null id would add just "|", so callers include a field only when both sides have
            // it.
            if (includeStaffId) stringBuilder.Append(StaffId.ToString() + "|");
            if (includeId) stringBuilder.Append(Id.ToString() + "|");
            stringBuilder.Append(OrgId.ToString() + "|");
            stringBuilder.Append(TrustCode.ToString() + "|");

            return stringBuilder.ToString();
        }

        public int CompareTo(MembershipObject other)
        {
            var includeStaffId = StaffId != null && other.StaffId != null;
            var includeId = Id != null && other.Id != null;
            // Keys compare as text, not numbers: OrgId 12 gives "12|..." and sorts before OrgId 9
            // with "9|...". The other object must not be null, because its StaffId is read first.
            var str = GetStringValue(includeStaffId, includeId);
            var otherStr = other.GetStringValue(includeStaffId, includeId);
            return str.CompareTo(otherStr);
        }
    }
}
