/*
 * Sorts the four known app ID strings into manager apps (true) and the others (false), and throws
 * an ArgumentException for any other string.
 */
using System;

namespace PushService.Common
{
    public static class PushNotificationAppId
    {
        public const string F2TouchAndroid = "android:com.privavia.f2touchapp";
        public const string F2TouchIos = "apple:com.privaVia.F2TouchApp";
        public const string F2Manager = "apple:com.privaVia.F2Manager";
        public const string F2Manager2 = "apple:com.privaVia.F2Manager2";

        public static bool IsManagerApp(string appId)
        {
            switch (appId)
            {
                case F2Manager:
                case F2Manager2:
                    return true;

                case F2TouchAndroid:
                case F2TouchIos:
                    return false;

                // Matching is exact and case-sensitive, so null or an ID that differs only in
                // letter case lands here and throws.
                default:
                    throw new ArgumentException("Only proper application IDs allowed.", nameof(appId));
            }
        }
    }
}
