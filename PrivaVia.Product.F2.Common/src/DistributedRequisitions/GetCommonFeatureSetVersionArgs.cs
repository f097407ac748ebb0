/*
 * Query arguments for the common feature set version, keyed by receiver e-mail.
 */
namespace PrivaVia.Product.F2.Common.DistributedRequisitions;
public class GetCommonFeatureSetVersionArgs
{
    public string? ReceiverEMail { get; set; }
    public bool AcceptStaleFeatureSet { get; set; }
}
