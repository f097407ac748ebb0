/*
 * A user-interaction warning raised when a document has already been saved, optionally carrying
 * the document's node id in Data.
 */
using System;
using System.Runtime.Serialization;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.DossierOperations.ErrorHandling
{
    [Serializable]
    public class PromoteOldDocumentVersionException : UserInteractionException
    {
        private const string DocumentNodeIdKey = "DocumentNodeId";
        public long? DocumentNodeId
        {
            get => Data[DocumentNodeIdKey] as long?;
            set => Data[DocumentNodeIdKey] = value;
        }

        /// <summary>
        /// Takes the default localized message through the parameterless constructor, then records
        /// the id so the getter returns it instead of null.
        /// </summary>
        public PromoteOldDocumentVersionException(long documentNodeId) : this()
        {
            DocumentNodeId = documentNodeId;
        }

        public PromoteOldDocumentVersionException() : this(@_("This document has already been saved")) { }
        public PromoteOldDocumentVersionException(string message) : base(message) { }
        public PromoteOldDocumentVersionException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
