using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.SecurityGroups
{
    /// <summary>
    /// DTO for Security group properties
    /// </summary>
    public class SecurityGroupPropertiesDTO
    {
        /// <summary>
        ///  The id of the security group
        /// </summary>
        public int GroupId { get; set; }

        /// <summary>
        /// The name of the security group
        /// </summary>
        public string GroupName { get; set; }

        /// <summary>
        /// The id of the authority that contains the group.
        /// </summary>
        public int AuthorityId { get; set; }

        /// <summary>
        /// The title of the authority that contains the group.
        /// </summary>
        public string AuthorityTitle { get; set; }

        /// <summary>
        /// The doc search id of the security group.
        /// </summary>
        public int? DocSearchId { get; set; }

        /// <summary>
        /// The synchronization key of the access group aka "SecurityGroup"
        /// - used for syncing code functions from external systems
        /// </summary>
        public string SynchronizationKey { get; set; }

        /// <summary>
        /// States if the access group aka "SecurityGroup" is currently active or not
        /// </summary>
        public bool Active { get; set; }

        /// <summary>
        /// Users that are part of the security group
        /// </summary>
        public List<SecurityGroupMemberDTO> GroupMembers { get; set; }
    }
}
