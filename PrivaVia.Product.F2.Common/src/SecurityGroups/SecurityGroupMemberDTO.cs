/*
 * Describes one user's membership in a security group, with value equality over group, user,
 * membership and name, so that SecurityGroupDTO can compare member lists.
 */
using System;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.SecurityGroups
{
    public class SecurityGroupMemberDTO : IEquatable<SecurityGroupMemberDTO>
    {
        public int GroupId { get; set; }
        public int UserId { get; set; }
        public int MembershipId { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Not set by the four-argument constructor, and takes no part in Equals or GetHashCode.
        /// </summary>
        public int TrustCode { get; set; }

        public SecurityGroupMemberDTO() { }

        public SecurityGroupMemberDTO(int groupId, int userId, int membershipId, string name)
        {
            GroupId = groupId;
            UserId = userId;
            MembershipId = membershipId;
            Name = name;
        }

        /// <summary>
        /// Hashes exactly the four fields that Equals compares, so equal members share a hash.
        /// </summary>
        public override int GetHashCode() => HashCodeHelper.CalculateHash(GroupId, UserId, MembershipId, Name);

        public override bool Equals(object obj) => Equals(obj as SecurityGroupMemberDTO);

        public bool Equals(SecurityGroupMemberDTO other) =>
            other is not null
            && GroupId == other.GroupId
            && UserId == other.UserId
            && MembershipId == other.MembershipId
            && Name == other.Name;

        /// <summary>
        /// When left is null, the result is true only if right is also null; otherwise Equals
        /// returns false for a null right.
        /// </summary>
        public static bool operator ==(SecurityGroupMemberDTO left, SecurityGroupMemberDTO right) => left is null && right is null || left is not null && left.Equals(right);

        public static bool operator !=(SecurityGroupMemberDTO left, SecurityGroupMemberDTO right) => !(left == right);
    }
}
