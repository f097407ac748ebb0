using System;
using System.Runtime.Serialization;
using PrivaVia.StringUtility;
using PrivaVia.Utility;

namespace PrivaVia.ErrorHandling
{
	/// <summary>
	/// Specifies that the user is denied to perform the requested operation.
	/// </summary>
    [Serializable]
	public class AccessDeniedException : ApplicationException, ISerializable, IHaveMessageForUsers

	{
		/// <summary>
		/// The default error message: "Du har ikke adgang til denne funktionalitet"
		/// </summary>
		public static string DefaultExceptionMessage = "Du har ikke adgang til denne funktionalitet";

        /// <summary>
        /// Defaults to false in most constructors, keeping the exception text from being shown on
        /// the client unless asked for.
        /// </summary>
        public bool ShowMessageOnClient { get; set; }
        public string MessageForUsers { get; set; }

        /// <summary>
        /// The name of the missing right (privilege)
        /// </summary>
        public string MissingPrivilegeName { get; set; }

        /// <summary>
		/// Constructs an AccessDeniedException using the DefaultExceptionMessage
		/// </summary>
		public AccessDeniedException() : base(
            FileLocalizer.Default.Localize(DefaultExceptionMessage))
        {
            ShowMessageOnClient = false;
        }

        /// <summary>
        /// Restores the custom fields written by GetObjectData.
        /// </summary>
        protected AccessDeniedException(SerializationInfo info, StreamingContext context) : base(info, context) 
        {
            // A missing entry, as in data written without these fields, is swallowed so
            // deserialization still succeeds with default values.
            try
            {
                ShowMessageOnClient = (bool)info.GetValue("ShowMessageOnClient", typeof(bool));
                MessageForUsers = (string)info.GetValue("MessageForUsers", typeof(string));
                MissingPrivilegeName = (string)info.GetValue("MissingPrivilegeName", typeof(string));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The field names must match those read in the deserialization constructor.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("ShowMessageOnClient", ShowMessageOnClient);
            info.AddValue("MessageForUsers", MessageForUsers);
            info.AddValue("MissingPrivilegeName", MissingPrivilegeName);
        }

        /// <summary>
		/// Constructs an AccessDeniedException using the supplied message msg
		/// </summary>
		/// <param name="msg">The wanted error message</param>
		public AccessDeniedException(string msg) : base(FileLocalizer.Default.Localize(msg))
        {
            ShowMessageOnClient = false;
        }

        public AccessDeniedException(string msg, bool localizeMsg, bool showMessageOnClient) :
            this(msg, localizeMsg, showMessageOnClient, null)
        {
        }

        /// <summary>
        /// localizeMsg false passes msg through unchanged, for text that is already localized.
        /// </summary>
        public AccessDeniedException(string msg, bool localizeMsg, bool showMessageOnClient, Exception innerException)
            : base(localizeMsg ? FileLocalizer.Default.Localize(msg) : msg, innerException)
        {
            ShowMessageOnClient = showMessageOnClient;
        }

        /// <summary>
        /// Here both the developer message and the user message are localized together, or neither
        /// is; ShowMessageOnClient stays false.
        /// </summary>
        public AccessDeniedException(string msg, string msgForUsers, bool localizeMsg) :
            base(localizeMsg ? FileLocalizer.Default.Localize(msg) : msg)
        {
            MessageForUsers = localizeMsg ? FileLocalizer.Default.Localize(msgForUsers) : msgForUsers;
        }

        /// <summary>
        /// Both messages come already localized from the caller.
        /// </summary>
        public AccessDeniedException(string msg, string msgForUsers) : this(msg, msgForUsers, false)
        {
        }
	}
}
