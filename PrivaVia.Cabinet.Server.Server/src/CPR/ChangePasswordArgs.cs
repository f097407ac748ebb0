/*
 * Carries the old and new password for a password change.
 */
namespace PrivaVia.Cabinet.Server.Server.CPR
{
    public class ChangePasswordArgs
    {
        public string OldPassword { get; set; }
        public string NewPassword { get; set; }
    }
}
