/*
 * Handles system message operations for the user who is current when the service is constructed.
 * Administrative operations check that user's privileges, creation and update validate the
 * message, and the data work goes to a SystemMessageHandler bound to the same user. Creating or
 * updating a push message can raise a SystemMessageRaisedDomainEvent that carries the message and
 * the calling method's name as its origin.
 */
using System;
using PrivaVia.Cabinet.Server.Server.PushNotifications;
using PrivaVia.Castle;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Utility;
using PrivaVia.Product.F2.Common.SystemMessage;
using static PrivaVia.Product.F2.Common.RolePrivilege;
using PrivaVia.ErrorHandling;
using System.Collections.Generic;
using Rebus.Bus;

namespace PrivaVia.Cabinet.Server.Server.SystemMessage
{
    using SystemMessage = PrivaVia.Product.F2.Common.SystemMessage.SystemMessage;

    public class SystemMessageService
    {
        private static readonly LocalizeFormatDelegate _;

        /// <summary>
        /// Captured once in the constructor; the handler and the admin checks use this user for the
        /// whole life of the service.
        /// </summary>
        private readonly EsdhUserInfo CurrentUser;
        private readonly SystemMessageHandler Handler;
        private PushNotificationsHandler pushNotificationsHandler;
        private IBus Bus => ObjectContainer.PrivaViaInstance.Resolve<IBus>();

        static SystemMessageService()
        {
            _ = new LocalizeFormatDelegate(FileLocalizer.Default.Localize);
        }

        public SystemMessageService()
        {
            CurrentUser = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;
            Handler = new SystemMessageHandler(CurrentUser);
            pushNotificationsHandler = new PushNotificationsHandler();
        }

        public SystemMessage Get(long id)
        {
            return Handler.Get(id);
        }
        public SystemMessage GetSystemMessageToBeShown(long id)
        {
            // Unlike the admin methods, this resolves the user id on each call instead of taking
            // it from CurrentUser.
            var userId = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserId;
            return Handler.GetSystemMessageToBeShown(id, userId);
        }

        public SystemMessage CreateSystemMessage(SystemMessage message)
        {
            EnsureIsAdmin();
            Validate(message);
            var created = Handler.CreateSystemMessage(message);
            // Only a type equal to push alone raises the event. On create the show window is not
            // checked, so a push message whose ShowFrom lies in the future is still raised.
            if (created != null && created.Type == SystemMessageType.SystemMessageTypePush)
            {
                SendSystemMessageRaisedDomainEvent(created, nameof(CreateSystemMessage));
            }
            return created;
        }

        public void UpdateSystemMessage(SystemMessage message)
        {
            EnsureIsAdmin();
            Validate(message);
            Handler.UpdateSystemMessage(message);
            // The stored row is read back so that the check below uses stored values, such as
            // SentToSignalR, rather than those on the passed object.
            var updated = Handler.Get(message.Id);
            // On update the event is raised only for an unsent pop-up inside its show window (one
            // without ShowTo has no end), so messages already pushed are not raised again.
            if (updated.SentToSignalR == false && updated.Type == SystemMessageType.SystemMessageTypePush && updated.ShowFrom <= DateTime.Now && (updated.ShowTo == null || updated.ShowTo >= DateTime.Now))
            {
                SendSystemMessageRaisedDomainEvent(updated, nameof(UpdateSystemMessage));
            }
        }

        public List<SystemMessage> GetSystemMessagesForAdmin()
        {
            EnsureIsAdmin();
            return Handler.GetSystemMessagesForAdmin();
        }

        public void SoftDeleteSystemMessage(long id)
        {
            EnsureIsAdmin();
            Handler.SoftDeleteSystemMessage(id);
        }

        private void EnsureIsAdmin()
        {
            // Either the SystemMessageAdministrator privilege or the general administrator flag is
            // enough.
            var isAdmin = CurrentUser.HasUserPrivilege(PrivilegeTypeType.SystemMessageAdministrator)
                          || CurrentUser.IsAdministrator;
            if (!isAdmin)
            {
                throw new AccessDeniedException(
                    $"Only System Messages Administrator can administrate System Messages");
            }
        }

        private static void Validate(SystemMessage message)
        {
            // A Type of 0 means no type flag is set.
            if (message.Type == 0)
            {
                throw new ValidationException(_("You must select a type."));
            }
            // This is only checked when ShowTo has a value, and equal dates pass. For example,
            // ShowFrom and ShowTo both at noon is accepted, while a ShowTo one minute before
            // ShowFrom is rejected.
            if (message.ShowTo is DateTime showTo && showTo < message.ShowFrom)
            {
                throw new ValidationException(_("The show to date cannot be before show from date"));
            }
        }

        private void SendSystemMessageRaisedDomainEvent(SystemMessage message, string originMethod)
        {
            // For this class the origin is
            // PrivaVia.Cabinet.Server.Server.SystemMessage.SystemMessageService followed by "."
            // and the method name, for example ".CreateSystemMessage".
            var origin = GetType().FullName + "." + originMethod;
            PrivaVia.Utility.DomainEvents.Raise(new SystemMessageRaisedDomainEvent(CurrentUser, message, origin));
        }
    }
}
