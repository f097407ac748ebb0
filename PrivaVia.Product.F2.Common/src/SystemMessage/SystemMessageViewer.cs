using System;
using PrivaVia.Database.Generic;

namespace PrivaVia.Product.F2.Common.SystemMessage
{
    /// <summary>
    /// A system message can be sent to several viewers, and each keep track of the view
    /// </summary>
    [Relation("SystemMessageViewer")]
    public class SystemMessageViewer
    {
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public long Id { get; set; }

        /// <summary>
        /// The ID of the system message
        /// </summary>
        public long SystemMessageId { get; set; }

        /// <summary>
        /// The viewer of the message
        /// </summary>
        public int UserId { get; set; }

        /// <summary>
        /// This message has been clicked away and should not be shown again
        /// </summary>
        public bool DoNotShowAgain { get; set; }

        #region These values are brought with the query
        /// <summary>
        /// The time when updates of the message may be visible to the sender (as opposed to SystemMessage.ShowFrom, these are shown on the client)
        /// </summary>
        [Mapping(Field.Derived)]
        public DateTime ShowFrom { get; set; }

        /// <summary>
        /// The title of the message
        /// </summary>
        [Mapping(Field.Derived)]
        public string Title { get; set; }

        /// <summary>
        /// The text of the message
        /// </summary>
        [Mapping(Field.Derived)]
        public string Text { get; set; }

        #endregion

        public SystemMessageViewer()
        {
        }

        /// <summary>
        /// Copies the message's display values into the viewer row.
        /// </summary>
        public SystemMessageViewer(SystemMessage message, int userId)
        {
            SystemMessageId = message.Id;
            UserId = userId;
            // Only messages with the startup flag start with DoNotShowAgain false; every other type starts with
            // it true.
            DoNotShowAgain = (message.Type & SystemMessageType.SystemMessageTypeStartup) != SystemMessageType.SystemMessageTypeStartup;
            ShowFrom = message.ShowFrom;
            Title = message.Title;
            Text = message.Text;
        }
    }
}
