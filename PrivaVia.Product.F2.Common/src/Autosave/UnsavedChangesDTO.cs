using System;

namespace PrivaVia.Product.F2.Common.Autosave
{
    /// <summary>
    /// An autosaved working document of a dossier or approval document that was never saved: its
    /// unsaved content beside the saved content of the document, for the user to recover or drop.
    /// </summary>
    [Serializable]
    public class UnsavedChangesDTO
    {
        public int WorkingDocumentId { get; set; }
        public long? DossierNodeId { get; set; }
        public long? DocumentNodeId { get; set; }
        public UnsavedChangesType Type { get; set; }
        public DateTime UnsavedLastModified { get; set; }
        public DateTime SavedLastModified { get; set; }
        public string SavedLastModifiedBy { get; set; }
        public string UnsavedContent { get; set; }
        public string SavedContent { get; set; }

        public UnsavedChangesDTO()
        {
        }

        public UnsavedChangesDTO(AutosaveRecoveryWorkingDocument workingDocument, string unsavedContent, string savedContent)
        {
            WorkingDocumentId = workingDocument.Id;
            DossierNodeId = workingDocument.DossierNodeId;
            DocumentNodeId = workingDocument.DocumentNodeId;
            Type = workingDocument.F2DocumentType == F2DocumentType.ApprovalProcessDocument ? UnsavedChangesType.ApprovalDocument : UnsavedChangesType.DossierDocument;
            UnsavedLastModified = workingDocument.LastModified;
            SavedLastModified = workingDocument.ExistingDocumentLastModified;
            SavedLastModifiedBy = workingDocument.ExistingDocumentLastModifiedBy;
            UnsavedContent = unsavedContent;
            SavedContent = savedContent;
        }
    }
}
