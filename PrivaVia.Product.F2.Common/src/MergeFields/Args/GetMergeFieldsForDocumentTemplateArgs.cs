/*
 * Merge-field request arguments that name a dossier node by id; the serializer uses the
 * parameterless constructor, and code uses the one taking dossierNodeId.
 */
namespace PrivaVia.Product.F2.Common.MergeFields.Args
{
    public class GetMergeFieldsForDocumentTemplateArgs : GetMergeFieldsArgsBase
    {
        public long DossierNodeId { get; set; }

        [System.Obsolete("For serialization only")]
        public GetMergeFieldsForDocumentTemplateArgs()
        {
            // Needed for serialization! Do not use...
        }

        public GetMergeFieldsForDocumentTemplateArgs(long dossierNodeId)
        {
            DossierNodeId = dossierNodeId;
        }
    }
}
