/*
 * Identifies the assigned dossier to remove by task, node, optional extension row and case.
 */
using System;

namespace PrivaVia.Product.F2.Common.TaskManagement;

public class DeleteAssignedDossierArgs
{
    public long TaskId { get; set; }
    public long NodeId { get; set; }
    public Guid? ExtensionRowId { get; set; }
    public long CaseNodeId { get; set; }
}
