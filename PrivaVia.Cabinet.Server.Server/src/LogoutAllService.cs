/*
 * Logs a chosen user out everywhere on behalf of an administrator. Without the UserAdministrator
 * privilege a MissingPrivilegeException is thrown before anything changes. The target's full user
 * info is loaded from the party doc id and a logout-all domain event is raised. Then all the
 * user's sessions are removed by staff id and their push-notification devices are unregistered by
 * doc id. CurrentUserService must be assigned before the call.
 */
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.LogoutAll;
using static PrivaVia.Product.F2.Common.RolePrivilege;
using PrivaVia.Product.F2.Common.ErrorHandling;
using PrivaVia.Castle;
using PrivaVia.Cabinet.Server.DomainEvents;
using PrivaVia.Utility;
using PrivaVia.Cabinet.Server.Server.PushNotifications;

namespace PrivaVia.Cabinet.Server.Server
{
    public class LogoutAllService : ILogoutAllService
    {
        public ICurrentUserService CurrentUserService { get; set; }
        private static LocalizeFormatDelegate _ { get; } = FileLocalizer.Default.Localize;

        public void LogoutOutOfAllApplications(LogoutAllArgs args)
        {
            if (!CurrentUserService.Context.HasPrivilege(PrivilegeTypeType.UserAdministrator))
                throw new MissingPrivilegeException("You do not have access to log out users.".Localize(), true, false, PrivilegeTypeType.UserAdministrator);

            var userInfo = EmployeeHandler.GetCompleteUserInfoFromParty(new EsdhParty { DocId = args.UserDocId });

            PrivaVia.Utility.DomainEvents.Raise(new UserLogoutAllDomainEvent(userInfo, args.UserDocId));

            SessionHandler.RemoveAllSessionsForUser(userInfo.StaffId);

            var notificationHandler = new PushNotificationsHandler();
            notificationHandler.UnregisterDevicesForUser(args.UserDocId);
        }
   }
}
