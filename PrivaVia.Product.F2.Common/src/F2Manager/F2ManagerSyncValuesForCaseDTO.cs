/*
 * Reports what a sync changed for one case: a flag for the case itself, and id lists of updated
 * extension data, dossiers, documents and chats.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.F2Manager
{
    public class F2ManagerSyncValuesForCaseDTO
    {
        public bool CaseUpdated { get; set; }
        public List<long> ExtensionDataUpdated { get; set; }
        public List<long> DossiersUpdated { get; set; }
        public List<long> DocumentsUpdated { get; set; }
        public List<long> ChatsUpdated { get; set; }
    }
}
