/*
 * Gives a dossier node id and a flag for excluding distribution-list parties.
 */
namespace PrivaVia.Product.F2.Common.Dossiers
{
    public class GetSenderAndAllReceiversArgs
    {
        public long DossierNodeId { get; set; }
        public bool ExcludePartiesFromDistributionList { get; set; }
    }
}
