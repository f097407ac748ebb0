/*
 * Holds one security group's fields and member list, with value equality: two instances are equal
 * when their scalar fields match and their members match in any order.
 */
using System;
using System.Collections.Generic;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.SecurityGroups
{
    public class SecurityGroupDTO : IEquatable<SecurityGroupDTO>
    {
        public string GroupName { get; set; }
        public int GroupId { get; set; }
        public int DocId { get; set; }
        public string SynchronizationKey { get; set; }
        public bool Active { get; set; }
        public int AuthorityId { get; set; }
        /// <summary>
        /// Starts as an empty list rather than null; Equals compares it without regard to order.
        /// </summary>
        public List<SecurityGroupMemberDTO> Members { get; set; } = new();
        /// <summary>
        /// Left out of both Equals and GetHashCode, so groups that differ only in trust codes count
        /// as equal.
        /// </summary>
        public List<int> TrustCodes { get; set; }

        public override bool Equals(object obj) => Equals(obj as SecurityGroupDTO);

        public bool Equals(SecurityGroupDTO other) =>
            other is not null
            && string.Equals(this.GroupName, other.GroupName)
            && this.GroupId.Equals(other.GroupId)
            && DocId.Equals(other.DocId)
            && string.Equals(SynchronizationKey, other.SynchronizationKey)
            && Active.Equals(other.Active)
            && AuthorityId.Equals(other.AuthorityId)
            && Members.UnorderedEquals(other.Members);

        public static bool operator ==(SecurityGroupDTO left, SecurityGroupDTO right) => left is null ? right is null : left.Equals(right);

        public static bool operator !=(SecurityGroupDTO left, SecurityGroupDTO right) => !(left == right);

        /// <summary>
        /// Members are not hashed, which stays consistent with Equals, since equal groups already
        /// agree on every hashed field.
        /// </summary>
        public override int GetHashCode() => HashCodeHelper.CalculateHash(GroupName, GroupId, DocId, SynchronizationKey, Active, AuthorityId);
    }
}
