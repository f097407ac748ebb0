/*
 * Declares three boolean database app settings for debugging behaviour, each off by default. Each
 * is built from its name, default value, description text, the privileges allowed to set it and
 * its grouping. The name is taken with nameof, so renaming a field also changes the key under
 * which its value is stored.
 */
using PrivaVia.DBAppSettings;

using static PrivaVia.DBAppSettings.DBAppSettingFlagEnum;

using static PrivaVia.DBAppSettings.DBAppSettingGroupEnum;
using static PrivaVia.DBAppSettings.DBAppSettingPrivileges;

namespace PrivaVia.Cabinet.Server.Server
{
    public static class DebugAppSettings
    {
        /// <summary>
        /// Its description reproduces the exception and stack trace it targets. It is passed
        /// General and Empty where the two settings below pass a group list with General and Debug,
        /// and it uses a different setter privilege list.
        /// </summary>
        public static readonly DBAppSetting<bool> DebugCatchExceptionInTreeAutomationPeer = new DBAppSetting<bool>(
            nameof(DebugCatchExceptionInTreeAutomationPeer), false,
            "Enabling this will prevent the error 'System.Windows.Automation.ElementNotAvailableException: Element does not exist or it is virtualized; use VirtualizedItem Pattern if it is supported' with the stack trace:\r\n\r\n" +
            "Catching Unhandled exception:System.Windows.Automation.ElementNotAvailableException: Element does not exist or it is virtualized; use VirtualizedItem Pattern if it is supported. \r\n" +
            "   at System.Windows.Automation.Peers.ItemAutomationPeer.ThrowElementNotAvailableException() \r\n" +
            "   at System.Windows.Automation.Peers.ItemAutomationPeer.GetItemStatusCore() \r\n" +
            "   at System.Windows.Automation.Peers.AutomationPeer.UpdateSubtree() \r\n" +
            "   at System.Windows.Automation.Peers.AutomationPeer.UpdateSubtree() \r\n" +
            "   at System.Windows.Automation.Peers.AutomationPeer.UpdatePeer(Object arg) \r\n" +
            "   at System.Windows.Threading.ExceptionWrapper.InternalRealCall(Delegate callback, Object args, Int32 numArgs) \r\n" +
            "   at System.Windows.Threading.ExceptionWrapper.TryCatchWhen(Object source, Delegate callback, Object args, Int32 numArgs, Delegate catchHandler)\r\n\r\n" +
            "Enabling this may have unforseen consequences. If so, disable it again.",
            new PrivilegeList { PrivaViaSetter, F2Setter }, General, Empty);

        /// <summary>
        /// This setting and the next split SQLite exceptions by whether their error code leads to
        /// deleting the database. The message box can therefore be enabled for one case without the
        /// other.
        /// </summary>
        public static readonly DBAppSetting<bool> ShowMessageBoxOnSQLiteExceptionDeletingDB = new DBAppSetting<bool>(
            nameof(ShowMessageBoxOnSQLiteExceptionDeletingDB), false,
            "Determines whether to show a message box to the user when encountering a SQLite exception with an error code that deletes the database",
            new PrivilegeList { PrivaViaSuperSetter, F2Setter },
            new GroupList() { General, Debug });

        public static readonly DBAppSetting<bool> ShowMessageBoxOnSQLiteExceptionNotDeletingDB = new DBAppSetting<bool>(
            nameof(ShowMessageBoxOnSQLiteExceptionNotDeletingDB), false,
            "Determines whether to show a message box to the user when encountering a SQLite exception with an error code that does not delete the database",
            new PrivilegeList { PrivaViaSuperSetter, F2Setter },
            new GroupList() { General, Debug });
    }
}
