/*
 * Names the working document to save as a new dossier. The parameterless constructor is marked
 * obsolete as serialization-only.
 */
using System;

namespace PrivaVia.Product.F2.Common.Documents
{
    public class SaveWorkingDocumentAsNewDossierArgs
    {
        public int WorkingDocumentId { get; set; }

        [Obsolete("For serialization only")]
        public SaveWorkingDocumentAsNewDossierArgs()
        {
            
        }
        
        public SaveWorkingDocumentAsNewDossierArgs(int workingDocumentId)
        {
            WorkingDocumentId = workingDocumentId;
        }
    }
}
