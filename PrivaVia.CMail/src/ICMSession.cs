/*
 * Contract for a disposable, logged-on mail session that opens mailboxes as stores. It also
 * exposes error-mode, retry and error-logging settings.
 */
using System;

namespace PrivaVia.CMail
{
    public interface ICMSession : IDisposable
    {
        ICMStore GetMailbox(string mailbox, MailImportArgs mailImportArgs = null);
        void LogOff();

        bool LoggedOn { get; }
        bool IsConnectionOpen();

        CMailErrorMode ErrorMode { get; set; }

        int RetryDelay { get; set; }
        int RetryCount { get; set; }

        bool LogErrorsAsWarningsAfterOneError { get; set; }
    }
}
