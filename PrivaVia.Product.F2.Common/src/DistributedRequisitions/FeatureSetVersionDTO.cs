/*
 * Feature set version result; the status separates acceptance, denial by the remote or local
 * instance, and absence.
 */
namespace PrivaVia.Product.F2.Common.DistributedRequisitions;
public class FeatureSetVersionDTO
{
    public FeatureSetStatus Status { get; set; }
    public string AuthorityName { get; set; }
    public int CommonFeatureSetVersion { get; set; }

    public enum FeatureSetStatus
    {
        Accepted,
        DeniedByRemoteInstance,
        DeniedByLocalInstance,
        Missing,
    }
}
