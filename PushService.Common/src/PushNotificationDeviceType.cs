/*
 * Device platform codes, with Unknown at zero as the default value.
 */
namespace PushService.Common
{
    public enum PushNotificationDeviceType
    {
        Unknown = 0,
        Android = 1,
        Ios = 2,
        Blackberry = 3,
        WindowsPhone = 4
    }
}
