/*
 * Wraps the array of version infos for a document.
 */
using System;

namespace PrivaVia.Product.F2.Common.Documents
{
    public class GetDocumentVersionInfosResult
    {
        public DocumentVersionInfoDTO[] DocumentVersionInfoDTOs { get; set; }

        public GetDocumentVersionInfosResult()
        {
        }

        /// <summary>
        /// A null array throws ArgumentNullException, whereas the parameterless constructor leaves
        /// the property null until it is set.
        /// </summary>
        public GetDocumentVersionInfosResult(DocumentVersionInfoDTO[] documentVersionInfoDTOs)
        {
            DocumentVersionInfoDTOs = documentVersionInfoDTOs ?? throw new ArgumentNullException(nameof(documentVersionInfoDTOs));
        }
    }
}
