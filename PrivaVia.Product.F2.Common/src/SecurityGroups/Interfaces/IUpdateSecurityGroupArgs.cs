/*
 * Gives the new name and synchronization key for the security group chosen by doc id.
 */
namespace PrivaVia.Product.F2.Common.SecurityGroups.Interfaces
{
    public interface IUpdateSecurityGroupArgs
    {
        int SecurityGroupDocId { get; }
        string Name { get; }
        string SynchronizationKey { get; }
    }
}
