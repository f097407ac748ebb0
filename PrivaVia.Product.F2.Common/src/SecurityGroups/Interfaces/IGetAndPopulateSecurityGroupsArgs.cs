/*
 * Argument carrying the authority id whose security groups are fetched and populated.
 */
namespace PrivaVia.Product.F2.Common.SecurityGroups.Interfaces
{
    public interface IGetAndPopulateSecurityGroupsArgs
    {
        int AuthorityId { get; }
    }
}
