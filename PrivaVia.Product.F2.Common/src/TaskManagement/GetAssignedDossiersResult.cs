/*
 * Result holding the assigned dossier entries returned for a request.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class GetAssignedDossiersResult
    {
        public List<AssignedDossierDTO> AssignedDossiers { get; set; }
    }
}
