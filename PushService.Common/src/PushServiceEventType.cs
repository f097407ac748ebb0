/*
 * Service event kinds, numbered from zero, with Meeting as the default value.
 */
namespace PushService.Common
{
    public enum PushServiceEventType
    {
        Meeting = 0,
        UserDossierLocation = 1,
        SecretariatChange = 2
    }
}
