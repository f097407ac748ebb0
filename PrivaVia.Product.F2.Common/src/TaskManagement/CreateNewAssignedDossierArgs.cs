/*
 * Arguments for assigning a dossier node to a task in a case, with a role and an optional
 * extension row.
 */
using System;

namespace PrivaVia.Product.F2.Common.TaskManagement;

public class CreateNewAssignedDossierArgs
{
    public long TaskId { get; set; }
    public long NodeId { get; set; }
    public AssignAsEnum AssignedAs { get; set; }
    public Guid? ExtensionRowId { get; set; }
    public long CaseNodeId { get; set; }
}
