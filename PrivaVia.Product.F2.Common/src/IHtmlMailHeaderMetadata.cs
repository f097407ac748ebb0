/*
 * Read-only header fields of a mail: To and Cc recipients, the subject and the original subject,
 * an optional sent time, the sender, an on-behalf-of sender, and attachments as strings.
 */
using System;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common
{
    public interface IHtmlMailHeaderMetadata
    {
        IEnumerable<string> To { get; }
        IEnumerable<string> Cc { get; }

        string Subject { get; }
        string OriginalSubject { get; }

        /// <summary>
        /// Nullable, so a mail without a send time gives null here.
        /// </summary>
        DateTime? Sent { get; }

        string FromName { get; }
        string From { get; }

        string SentOnBehalfOfName { get; }
        string SentOnBehalfOfEmailAddress { get; }

        IEnumerable<string> Attachments { get; }
    }
}
