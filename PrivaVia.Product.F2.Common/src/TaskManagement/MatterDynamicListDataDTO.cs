/*
 * Extends the base dynamic list data with a matter task's dossiers, the active dossier node id,
 * created document node ids and an error message.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class MatterDynamicListDataDTO : BaseDynamicListDataDTO
    {
        public long? ActiveDossierNodeId { get; set; }
        public List<long> CreatedDocumentNodeIds { get; set; }
        public List<MatterTaskDossierBaseViewItem> Dossiers { get; set; }
        public string ErrorMessage { get; set; }
    }
}
