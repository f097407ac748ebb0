/*
 * Read-write contract for acting-user and logon details; the organization and staff ids are
 * nullable, so either may be absent.
 */
namespace PrivaVia.F2.Messages
{
    public interface IMessageUserInfo
    {
        string SessionGuidHash { get; set; }
        int ActingUserDocId { get; set; }
        int? ActingUserOrganizationId { get; set; }
        string ActingUserLanguage { get; set; }
        int? LogOnStaffId { get; set; }
        string LogOnUsername { get; set; }
    }
}
