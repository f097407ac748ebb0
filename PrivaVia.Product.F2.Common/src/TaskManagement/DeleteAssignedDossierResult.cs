/*
 * Reports only whether removing an assigned dossier succeeded.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class DeleteAssignedDossierResult
    {
        public bool Success { get; set; }
    }
}
