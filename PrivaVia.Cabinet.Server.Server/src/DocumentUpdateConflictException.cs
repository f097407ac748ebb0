using System;
using System.Runtime.Serialization;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server
{
    /// <summary>
    /// Thrown when a working document is saved after another session has deleted or promoted it.
    /// </summary>
    [Serializable]
    public class DocumentUpdateConflictException : ApplicationException
    {
        public DocumentUpdateConflictException() : base(FileLocalizer.Default.Localize("The document has been changed in another session")) { }

        protected DocumentUpdateConflictException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
