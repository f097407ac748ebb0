/*
 * Returns the newly assigned dossier as a matter-task view item.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement;

public class CreateNewAssignedDossierResult
{
    public MatterTaskAssignedDossierViewItem AssignedDossier { get; set; }
}
