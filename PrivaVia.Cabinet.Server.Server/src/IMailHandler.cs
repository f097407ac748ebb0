/*
 * Declares the server's mail operations: reading a stored document's mail as SimpleEmail and
 * saving it as XML, and listing mailboxes. It also tracks the import of single mails by id with
 * retries and error reasons, and records per-user timestamps for mailbox checks and for the import
 * queue.
 */
using System;
using System.Collections.Generic;
using PrivaVia.CMail;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server
{
    /// <summary>
    /// Interface for handling mails and mail import
    /// </summary>
    public interface IMailHandler
    {
        /// <summary>
        /// Returns the SimpleEmail and also hands back the ICMMail through the out parameter.
        /// </summary>
        SimpleEmail GetSimpleMail(long documentNodeId, int version, UserInfo userinfo, string msgOrEmlFile, out ICMMail mail);

        SimpleEmail GetSimpleEmailForDocument(long documentId, UserInfo userinfo);

        void SaveSimpleEmailAsXML(long documentId, SimpleEmail simpleEMail);

        List<MailInfo> GetMailBoxesForFolderSetup(string mailServerAddress, bool getPersonalMailboxes);

        List<MailInfo> GetMailBoxes(string mailServerAddress, bool getPersonalMailboxes, bool onlyActive);

        MailInfo GetMailInfo(string mailServerAccountId, bool includeExtraEmails);

        /// <summary>
        /// Takes the mail's identity together with an attempt limit and a retry delay, and reports
        /// the resulting ImportMailState.
        /// </summary>
        ImportMailState MarkMailImportStarted(string mailId, string mailbox, string subject, string mailServer, int maxAttempts, TimeSpan nextAttemptDelay);

        List<string> GetFailedMailsForMailBox(string mailbox, int minFailedCount);

        void MarkMailImportCompleted(string mailId);

        void AddErrorReasonToMailRecord(string errorReason, string mailId);

        void CleanMailImportErrors(string mailServerName);

        bool GetMailBoxAddedToQueue(int userId);

        DateTime? GetMailBoxAddedToQueueTime(int userId);

        void MailBoxCheckStarted(int userId);

        DateTime? GetLastMailBoxCheckStarted(int userId);

        void UpdateMailBoxLastChecked(int userId);

        void MailBoxAddedToImportQueue(int userId);

        void MailBoxRemovedFromQueue(int userId);

        DateTime? GetLastImportedMailsTime(int userId);

        void MarkFailedMailAsMovedToFaultFolder(string uniqueId, string mailbox, string v);
    }

    /// <summary>
    /// The import state of a mail
    /// </summary>
    public enum ImportMailState
    {
        /// <summary>
        /// MarkMailImportStarted reports one of these states.
        /// </summary>
        ReadyForImport = 0,
        PendingRetry = 1,
        FailedTooManyTimes = 2
    }
}
