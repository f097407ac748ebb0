/*
 * Distributed requisition constants: the config schema namespace, this side's feature set version,
 * and the lowest allowed remote version, both of which are 1.
 */
namespace PrivaVia.Cabinet.Server.Server.Requisition
{
    public static class DistributedRequisitionsConstants
    {
        public const string SchemaNamespace =
           @"http://privavia.com/f2/distributed-requisitions/config/schema";

        public const int FeatureSetVersion = 1;

        public const int MinimumAllowedRemoteFeatureSetVersion = 1;
    }
}
