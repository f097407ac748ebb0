/*
 * A variable transfer object that adds a ControlsDisplay flag.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement;

public class TaskGuideVarDTO : VarDTO
{
    public bool ControlsDisplay { get; set; }
}
