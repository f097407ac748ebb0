/*
 * Reports the outcome of deleting a case or dossier, with nested results for attached documents
 * and dossiers. DeleteDocumentDTO holds its own attached documents, so results form a tree. The
 * advanced subclass adds display fields and is listed in XmlInclude so XML serialization accepts
 * it where the base type is declared.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common.Cases
{
    [XmlInclude(typeof(DeleteCaseDossierAdvancedDTO))]
    public class DeleteCaseDossierDTO
    {
        public bool Success { get; set; }
        public List<string> ExtractMergeDataErrors { get; set; } = new List<string>();
        public long NodeId { get; set; }
        public List<DeleteDocumentDTO> DeletedAttachedDocuments { get; set; } = new List<DeleteDocumentDTO>();
        public List<DeleteDocumentDTO> DeletedAttachedDossiers { get; set; } = new List<DeleteDocumentDTO>();
    }

    public class DeleteDocumentDTO
    {
        public bool Success { get; set; }
        public long NodeId { get; set; }
        public List<DeleteDocumentDTO> DeletedAttachedDocuments { get; set; } = new List<DeleteDocumentDTO>();
    }

    public class DeleteCaseDossierAdvancedDTO : DeleteCaseDossierDTO, ICollectionViewItemIdentifier
    {
        public int? DossierNumber { get; set; }

        public string DossierTitle { get; set; }
        public EsdhParty Creator { get; set; }
        public EsdhParty Responsible { get; set; }
        public string DeleteResult { get; set; }

        /// <summary>
        /// Compares Success and the display fields but not NodeId; Creator and Responsible use ==,
        /// which is reference equality unless EsdhParty overloads it.
        /// </summary>
        public bool AreEqual(ICollectionViewItemIdentifier obj)
        {
            if (obj is DeleteCaseDossierAdvancedDTO caseDTO)
            {
                return caseDTO.Success == this.Success &&
                    caseDTO.Creator == this.Creator &&
                    caseDTO.Responsible == this.Responsible &&
                    caseDTO.DossierTitle == this.DossierTitle &&
                    caseDTO.DossierNumber == this.DossierNumber &&
                    caseDTO.DeleteResult == this.DeleteResult;
            }
            else
                return false;
        }

        public int GetIdentifier()
        {
            // The hash of a long folds its high and low halves, so distinct ids can collide; for
            // example, NodeId 1 and 4294967296 both give 1.
            return this.NodeId.GetHashCode();
        }
    }
}
