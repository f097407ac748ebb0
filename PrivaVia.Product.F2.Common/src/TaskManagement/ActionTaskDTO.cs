namespace PrivaVia.Product.F2.Common.TaskManagement;

/// <summary>
/// Base class: TaskManagement.TaskDTO
/// </summary>
public class ActionTaskBaseDTO : TaskDTO
{
    public TaskActionDTO[] Actions { get; set; }
}

/// <summary>
/// Concrete type with no members beyond its base.
/// </summary>
public class ActionTaskDTO : ActionTaskBaseDTO
{
}
