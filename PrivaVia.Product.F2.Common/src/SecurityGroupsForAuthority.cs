/*
 * Groups the security groups that belong to one authority, with value equality over the id, the
 * name and the group list, so two instances built separately can be compared.
 */
using PrivaVia.Product.F2.Common.SecurityGroups;
using PrivaVia.Utility;
using System;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common
{
    [Serializable]
    public class SecurityGroupsForAuthority : IEquatable<SecurityGroupsForAuthority>
    {
        public int AuthorityId { get; set; }

        public string AuthorityName { get; set; }

        public List<SecurityGroupDTO> Groups { get; set; }

        public SecurityGroupsForAuthority() { }

        public SecurityGroupsForAuthority(int authorityId, string authorityName, List<SecurityGroupDTO> groups)
        {
            this.AuthorityId = authorityId;
            this.AuthorityName = authorityName;
            this.Groups = groups;
        }

        public override bool Equals(object obj) => Equals(obj as SecurityGroupsForAuthority);

        /// <summary>
        /// Because of the &amp;&amp; chain, UnorderedEquals on Groups runs only after the id and
        /// the name already match.
        /// </summary>
        public bool Equals(SecurityGroupsForAuthority other)
        {
            return other != null &&
                AuthorityId == other.AuthorityId &&
                AuthorityName == other.AuthorityName &&
                Groups.UnorderedEquals(other.Groups);
        }

        /// <summary>
        /// Two null operands count as equal, while a null left with a non-null right does not.
        /// </summary>
        public static bool operator ==(SecurityGroupsForAuthority left, SecurityGroupsForAuthority right)
        {
            if (left is null)
            {
                return right is null;
            }

            return left.Equals(right);
        }

        public static bool operator !=(SecurityGroupsForAuthority left, SecurityGroupsForAuthority right) => !(left == right);

        /// <summary>
        /// Leaves Groups out of the hash; equal instances still share the id and the name, so they
        /// hash alike.
        /// </summary>
        public override int GetHashCode() => HashCodeHelper.CalculateHash(AuthorityId, AuthorityName);
    }
}
