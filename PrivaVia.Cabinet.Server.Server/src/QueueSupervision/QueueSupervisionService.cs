/*
 * Exposes queue supervision to callers, but only after HasAccessCheck passes. The check needs both
 * the QueueSupervisionIsEnabled setting and the CanAccessQueueSupervision privilege. The full
 * status call runs three queries through QueueSupervisionHandler: input queues, error queues, then
 * the error check again for the warning flag. The warning-only call runs just the last of these.
 * The current user's context is resolved once, in the constructor, and is reused by every later
 * check.
 */
using PrivaVia.Castle;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.QueueSupervision;
using static PrivaVia.Product.F2.Common.RolePrivilege;
using PrivaVia.Utility;
using System.Collections.Generic;


namespace PrivaVia.Cabinet.Server.Server.QueueSupervision
{
    public class QueueSupervisionService
    {
        private QueueSupervisionHandler handler { get; }
        public QueueSupervisionService()
        {
            // Captured at construction, so the privilege check uses the user context that was
            // current when the service was created.
            CurrentUserInformation = ObjectContainer
                .PrivaViaInstance
                .Resolve<ICurrentUserService>()
                .Context;

            handler = new QueueSupervisionHandler();
        }

        private readonly ICurrentUserInformation CurrentUserInformation;
        private static readonly LocalizeFormatDelegate _ =
            new LocalizeFormatDelegate(FileLocalizer.Default.Localize);

        public QueueSupervisionStatusAndItemsDTO GetQueueSupervisionStatusAndItems()
        {
            HasAccessCheck();
            QueueSupervisionStatusAndItemsDTO status = new QueueSupervisionStatusAndItemsDTO();

            List<QueueSupervisionStatus> statuses = handler.GetQueuesStatus();

            foreach (QueueSupervisionStatus queueStatus in statuses)
                status.Items.Add(queueStatus.ToDTO());

            // Runs a separate query, so the flag comes from a second read of the error tables and
            // not from the items just listed.
            status.WarnUser = handler.HaveQueuesReachedWarningLevel();

            return status;
        }

        public QueueSupervisionWarningLevelDTO GetQueueSupervisionWarningLevel()
        {
            HasAccessCheck();
            QueueSupervisionWarningLevelDTO status = new QueueSupervisionWarningLevelDTO();

            status.WarnUser = handler.HaveQueuesReachedWarningLevel();

            return status;
        }

        private void HasAccessCheck()
        {
            // Either condition alone is enough to reject: a disabled setting blocks even users who
            // hold the privilege.
            if (!QueueSupervisionAppSettings.QueueSupervisionIsEnabled
                    || !CurrentUserInformation
                            .HasPrivilege(PrivilegeTypeType.CanAccessQueueSupervision)
               )
            throw new ValidationException(
                _("Queue supervision is not enabled in F2 settings, or you do not have the privilege to access it.")
            );
        }
    }
}
