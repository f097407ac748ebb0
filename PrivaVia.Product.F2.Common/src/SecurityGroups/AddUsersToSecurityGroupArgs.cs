/*
 * Carries one security group id and a list of user ids; the parameterless constructor leaves
 * UserIds null.
 */
namespace PrivaVia.Product.F2.Common.SecurityGroups
{
    using System.Collections.Generic;

    public class AddUsersToSecurityGroupArgs
    {
        public int SecurityGroupId { get; set; }

        public List<int> UserIds { get; set; }
        public AddUsersToSecurityGroupArgs()
        {
        }

        public AddUsersToSecurityGroupArgs(int securityGroupId, List<int> userIds)
        {
            SecurityGroupId = securityGroupId;
            UserIds = userIds;
        }
    }
}
