using System;
using System.Runtime.Serialization;
using System.Text;
using PrivaVia.ErrorHandling;
using PrivaVia.Utility;

namespace PrivaVia.ErrorHandling
{
    /// <summary>
    /// This exception should be thrown when user should be asked to confirm a operation,
    /// If uesr confirms then the function should be called again
    /// </summary>
    [Serializable]
    // ReSharper disable once InconsistentNaming
    public class UserConfirmationException : ApplicationException
    {
        public string AskUserMessage { get; set; }

        public string AskUserCaption { get; set; }

        public UserConfirmationException() { }

        /// <summary>
        /// message is the exception text; askUserMessage and askUserCaption are the question and
        /// caption used when asking the user to confirm.
        /// </summary>
        public UserConfirmationException(string message, string askUserMessage, string askUserCaption) : base(message)
        {
            AskUserMessage = askUserMessage;
            AskUserCaption = askUserCaption;
        }

        /// <summary>
        /// No base message is passed, so the exception keeps the framework default text and only
        /// the ask-user texts are set.
        /// </summary>
        public UserConfirmationException(string askUserMessage, string askUserCaption)
        {
            AskUserMessage = askUserMessage;
            AskUserCaption = askUserCaption;
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Keys must match those read in the deserialization constructor; null values
            // round-trip as null.
            info.AddValue("AskUserMessage", AskUserMessage);
            info.AddValue("AskUserCaption", AskUserCaption);
        }

        protected UserConfirmationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            AskUserMessage = info.GetString("AskUserMessage");
            AskUserCaption = info.GetString("AskUserCaption");
        }
    }
}
