/*
 * When a task guide subscribes to approval process actions; Never is 0 and so is the default.
 */
namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing
{
    public enum TaskGuideSubscribedToApprovalProcessActionsEnum
    {
        Never,
        WhenReturning,
        Always
    }
}
