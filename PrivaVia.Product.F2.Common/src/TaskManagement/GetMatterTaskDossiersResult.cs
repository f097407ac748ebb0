/*
 * Result holding the dynamic list data entries returned for matter task dossiers.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class GetMatterTaskDossiersResult
    {
        public List<MatterDynamicListDataDTO> DynamicData { get; set; }
    }
}
