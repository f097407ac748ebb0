/*
 * Contract for a disposable mailbox store reached through its session. It returns the inbox, finds
 * or creates folders, looks up items by store search key, and reads and writes out-of-office
 * settings.
 */
using System;

namespace PrivaVia.CMail
{
    public interface ICMStore : IDisposable
    {
        ICMSession Session { get; }

        string MailboxAddress { get; }

        ICMFolder GetInbox();
        ICMMail GetByStoreSearchKey(string storeSearchKey);
        CMailOutOfOffice GetOutOfOffice();
        void SetOutOfOffice(CMailOutOfOffice outOfOffice);

        ICMFolder EnsureFolder(string folderName);

        ICMFolder GetFolderById(string id, string name);

        /// <summary>
        /// Both methods take a session unique ID; both return a string.
        /// </summary>
        string MoveBySessionUniqueId(string sessionUID, ICMFolder destFolder);
        string UniqueIdFromSessionUniqueId(string sessionUID);
    }
}
