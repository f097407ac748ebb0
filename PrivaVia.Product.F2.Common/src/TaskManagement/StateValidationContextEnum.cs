using System.Linq;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    /// <summary>
    /// Tells state validation which user action triggered it, since the rules differ by action.
    /// </summary>
    public enum StateValidationContextEnum
    {
        Unspecified, // Use this if there is no well-defined action.
        ExecuteButton, // Use this when a task has been started
        AssignDossierButton, // Use this when a new task is to be made from dossiers
        ExecuteOneButton, // Use this when executing a new (forced definition) task
        DeleteSelfServiceButton, // Use this when deleting an instance start task
        CompleteTask, // Use this when a task is (to be) completed
        UncompleteTask, // Use this when a task is (to be) uncompleted
        TaskAction, // Use this when starting a task
        /// <summary>
        /// Use this when a dossier is removed from a task.
        /// </summary>
        RemoveAssignedDossierButton,
        SaveFieldData, // Use this when saving data...
        DeleteOneSelfServiceButton // Use this when deleting an instance start task which has been marked "ExecuteOne"
    }
}
