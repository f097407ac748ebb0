using System.Threading.Tasks;
using PrivaVia.Cabinet.Server.Server.CurrentUser;
using Rebus.Handlers;

namespace PrivaVia.Cabinet.Server.Server.MeetingOrganizer
{
    /// <summary>
    /// Closes the meeting that a CloseMeetingCommand names, as the user who asked for it.
    /// </summary>
    public class CloseMeetingCommandHandler : IHandleMessages<CloseMeetingCommand>
    {
        public Task Handle(CloseMeetingCommand command)
        {
            var userInfo = EmployeeHandler.GetCompleteUserInfo(command.UserStaffId);
            userInfo.UrgentSetDateTime = command.UrgentSession;
            using (new CurrentUserImpersonator(userInfo))
            {
                new MeetingHandler().CloseMeeting(command.MeetingId, command.MassOperationId);
            }
            return Task.FromResult(true);
        }
    }
}
