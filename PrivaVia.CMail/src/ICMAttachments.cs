using System;
using System.Collections;
using System.Collections.Generic;

namespace PrivaVia.CMail
{
    /// <summary>
    /// Interface for a list of attachments for a mail
    /// </summary>
    public interface ICMAttachments : IEnumerable<ICMAttachment>, IDisposable
    {
        /// <summary>
        /// Load all attachments
        /// </summary>
        void LoadAllAttachments();


    }
} // namespace
