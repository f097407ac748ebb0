/*
 * Maps a responsible person's approval-process notification choice onto the general subscription
 * enum, matching the members by name.
 */
namespace PrivaVia.Product.F2.Common.F2Subscriptions.ApprovalProcess
{
    public class ResponsibleSubscribedToConverter
    {
        public static SubscribedToApprovalProcessActions ConvertToSubscribedToActions(ResponsibleSubscribedToApprovalProcessActions responsibleActions)
        {
            switch (responsibleActions)
            {
                case ResponsibleSubscribedToApprovalProcessActions.WhenStepChanges:
                    return SubscribedToApprovalProcessActions.WhenStepChanges;
                case ResponsibleSubscribedToApprovalProcessActions.WhenStepChangesFromStepWithComment:
                    return SubscribedToApprovalProcessActions.WhenStepChangesFromStepWithComment;
                // Any value not matched above falls through to NoExtraNotifications, including an
                // undefined integer cast to the enum, so the method never throws.
                default:
                case ResponsibleSubscribedToApprovalProcessActions.NoExtraNotifications:
                    return SubscribedToApprovalProcessActions.NoExtraNotifications;
            }
        }
    }
}
