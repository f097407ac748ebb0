using PrivaVia.Utility;
using System;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.SecurityGroupsAdministration.DTOs
{
    /// <summary>
    /// Equal when SecurityGroups holds the same entries in any order.
    /// </summary>
    public class SecurityGroupsDTO : IEquatable<SecurityGroupsDTO>
    {
        public ICollection<SecurityGroupsForAuthority> SecurityGroups { get; set; }

        public override bool Equals(object obj) => Equals(obj as SecurityGroupsDTO);

        public bool Equals(SecurityGroupsDTO other) => other is not null && SecurityGroups.UnorderedEquals(other.SecurityGroups);

        /// <summary>
        /// Null equals only null.
        /// </summary>
        public static bool operator ==(SecurityGroupsDTO left, SecurityGroupsDTO right) => left is null ? right is null : left.Equals(right);

        public static bool operator !=(SecurityGroupsDTO left, SecurityGroupsDTO right) => !(left == right);

        public override int GetHashCode()
        {
            if (SecurityGroups is null)
            {
                return 0;
            }

            int hash = 0;
            foreach (var group in SecurityGroups)
            {
                unchecked
                {
                    hash += group?.GetHashCode() ?? 0;
                }
            }

            return hash;
        }
    }
}
