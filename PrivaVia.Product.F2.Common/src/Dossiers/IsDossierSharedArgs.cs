/*
 * Names a single dossier, by node id, for a shared-state query.
 */
namespace PrivaVia.Product.F2.Common.Dossiers
{
    public class IsDossierSharedArgs
    {
        public long DossierNodeId { get; set; }
    }
}
