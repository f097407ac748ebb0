/*
 * Carries only the id of the user who logged in.
 */
namespace PrivaVia.F2.Messages.F2Authentication
{
    public class UserLoggedInEvent
    {
        public int UserId { get; set; }
    }
}
