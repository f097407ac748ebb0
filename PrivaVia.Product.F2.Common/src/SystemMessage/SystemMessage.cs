using System;
using PrivaVia.Database.Generic;

namespace PrivaVia.Product.F2.Common.SystemMessage
{
    /// <summary>
    /// A system message to a user
    /// </summary>
    [Relation("SystemMessage")]
    public class SystemMessage
    {
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public long Id { get; set; }

        /// <summary>
        /// The title of the message
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// The text of the message
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// The type of the message
        /// </summary>
        public SystemMessageType Type { get; set; }

        /// <summary>
        /// The time when updates of the message may be visible to the sender
        /// </summary>
        public DateTime ShowFrom { get; set; }

        /// <summary>
        /// The time when the message expires (null for no expiry)
        /// </summary>
        public DateTime? ShowTo { get; set; }

        /// <summary>
        /// Whether the message has been deleted (all records will be cleaned after some time by the backend)
        /// </summary>
        public bool IsDeleted { get; set; }

        /// <summary>
        /// Whether we have sent updates to SignalR backend
        /// </summary>
        public bool SentToSignalR { get; set; }

        /// <summary>
        /// ShowFrom starts at the local time of creation.
        /// </summary>
        public SystemMessage()
        {
            IsDeleted = false;
            ShowFrom = DateTime.Now;
        }
    }
}
