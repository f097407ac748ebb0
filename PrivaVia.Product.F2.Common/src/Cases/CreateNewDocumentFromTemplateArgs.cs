/*
 * Uses public fields, not properties. The template node id is required, while the target dossier
 * and the new document id are optional.
 */
namespace PrivaVia.Product.F2.Common.Cases
{
    public class CreateNewDocumentFromTemplateArgs
    {
        public long? DossierNodeId;
        public string DocumentTitle;
        public long TemplateNodeId;
        public long? NewDocumentFromTemplateId;
    }
}
