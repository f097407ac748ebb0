/*
 * Names the dossier node whose keywords are wanted.
 */
namespace PrivaVia.Product.F2.Common.Keywords
{
    public class GetDossierKeywordsArgs
    {
        public long DossierNodeId { get; set; }
    }
}
