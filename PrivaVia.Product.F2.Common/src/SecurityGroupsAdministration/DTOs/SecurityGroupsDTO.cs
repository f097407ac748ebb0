/*
 * Wraps the per-authority security group collections with value equality that ignores their order.
 */
using PrivaVia.Utility;
using System;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.SecurityGroupsAdministration.DTOs
{
    public class SecurityGroupsDTO : IEquatable<SecurityGroupsDTO>
    {
        /// <summary>
        /// Not initialized, so it stays null until assigned; GetHashCode then returns 0.
        /// </summary>
        public ICollection<SecurityGroupsForAuthority> SecurityGroups { get; set; }

        public override bool Equals(object obj) => Equals(obj as SecurityGroupsDTO);

        /// <summary>
        /// A null other returns false before its collection is read.
        /// </summary>
        public bool Equals(SecurityGroupsDTO other) => other is not null && SecurityGroups.UnorderedEquals(other.SecurityGroups);

        public static bool operator ==(SecurityGroupsDTO left, SecurityGroupsDTO right) => left is null ? right is null : left.Equals(right);

        public static bool operator !=(SecurityGroupsDTO left, SecurityGroupsDTO right) => !(left == right);

        // Summed, so that the same groups in any order, which Equals takes as equal, share a hash.
        public override int GetHashCode() => SecurityGroups?.Aggregate(0, (hash, group) => unchecked(hash + (group?.GetHashCode() ?? 0))) ?? 0;
    }
}
