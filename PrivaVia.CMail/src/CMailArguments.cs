using System;
using System.Collections.Generic;

namespace PrivaVia.CMail
{
    /// <summary>
    /// Both lists start empty rather than null, so callers can add names straight away.
    /// </summary>
    public class MailImportArgs
    {
        /// <summary>
        /// Names of Inbox folders
        /// </summary>
        public List<string> InboxNames { get; set; }

        /// <summary>
        /// List of all folders.
        /// </summary>
        public List<string> AllFolderNames { get; set; }

        /// <summary>
        /// Ctor
        /// </summary>
        public MailImportArgs()
        {
            InboxNames = new List<string>();
            AllFolderNames = new List<string>();
        }
    }

    /// <summary>
    /// Class to issue a mail search
    /// </summary>
    public class SearchArgs
    {
        /// <summary>
        /// Find how mail are in the store
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// Mark a mail as failed. This means the mail will not be shown as availbale later.
        /// </summary>
        public MarkMailAsStartedDelegate IsMailFailed { get; set; }


        /// <summary>
        /// Delegate called if an item fails to load
        /// </summary>
        public MailFailureDelegate OnFailure { get; set; }


        /// <summary>
        /// Maximum size of mail (in bytes)
        /// </summary>
        public long MaxSize { get; set; }
    }
} // namespace
