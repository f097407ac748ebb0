/*
 * Keeps error messages attached to documents, using one generic data handler that the constructor
 * builds and every method shares. Creating stores a new record and takes back its new Id. Update
 * and delete first read a record by Id. Copy, bulk delete and listing read the records of a
 * document through a parameterized documentId filter. Copying sends the new record through the
 * create method. The current user is looked up in the container on each property access, not
 * cached.
 */
using System;
using System.Collections.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.F2
{
    public class DocumentErrorHandler
    {
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(DocumentErrorHandler));
        /// <summary>
        /// SimpleFormat message catalog delegate
        /// </summary>
        private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        /// <summary>
        /// Built once in the constructor, and every read, create, update and delete in this class
        /// goes through it.
        /// </summary>
        GenericHandler<DocumentError> handler;
        /// <summary>
        /// Resolved from the container on every access, so each use of the two properties below
        /// resolves the service again.
        /// </summary>
        private ICurrentUserService CurrentUserService => Castle.ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();
        private ICurrentUserInformation CurrentUserInformation => CurrentUserService.Context;
        private EsdhUserInfo CurrentUserInfo => CurrentUserInformation.CurrentUserInfo;

        public DocumentErrorHandler()
        {
            string relationName = GenericHandler<DocumentError>.GetRelationName(typeof(DocumentError));
            // The logging provider gets the relation name of DocumentError and the current user
            // info, so a user context must already exist when this object is constructed.
            handler = new GenericHandler<DocumentError>(null, Cabinet.Server.LoggingProvider.LoggingProviderFactory.Construct(relationName, CurrentUserInfo));
        }

        public DocumentError CreateDocumentError(int userId, long documentId, string message)
        {
            DateTime localNow = DateTime.Now;
            DocumentError documentError = new DocumentError();
            documentError.Message = message;
            documentError.DocumentId = documentId;
            // The key that Create returns is cast to int and stored on the record, so the caller
            // gets the record back with its Id set.
            documentError.Id = (int)handler.Create(documentError);
            return documentError;
        }

        public DocumentError UpdateDocumentError(int documentErrorId, int documentId, string Message)
        {
            DocumentError documentError = new DocumentError();
            documentError.Id = documentErrorId;
            // Only the Id is set before this read, so the lookup is by key, and a null result
            // means no record with that Id exists.
            documentError = handler.Read(documentError);
            if (documentError == null) throw new ApplicationException(_("Attempt to update a non existing DocumentError"));
            documentError.Message = Message;
            documentError.DocumentId = documentId;
            handler.Update(documentError);
            return documentError;
        }

        public void CopyDocumentError(long documentId, long newDocumentId)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["@documentId"] = documentId;
            List<DocumentError> docErrs = handler.Read(" (documentId=@documentId) ", parameters);
            // Copies only when the source document has exactly one error; with zero or several,
            // nothing is created. The copy keeps the message and passes the current user's id.
            if (docErrs.Count == 1)
                CreateDocumentError(CurrentUserInformation.CurrentUserId, newDocumentId, docErrs[0].Message);
        }

        public void DeleteDocumentError(int documentErrorId)
        {
            DocumentError dbErrorInfo = new DocumentError();
            dbErrorInfo.Id = documentErrorId;
            dbErrorInfo = handler.Read(dbErrorInfo);
            // A missing Id is ignored here, while the update path throws for the same case.
            if (dbErrorInfo != null)
                handler.Delete(dbErrorInfo);
        }

        public void DeleteDocumentErrorWithDocumentId(long documentId)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["@documentId"] = documentId;
            List<DocumentError> docErrs = handler.Read(" (documentId=@documentId) ", parameters);
            // A null result from the filter read is skipped, and an empty list deletes nothing.
            if (docErrs != null)
            {
                foreach (DocumentError docError in docErrs)
                {
                    handler.Delete(docError);
                }
            }
        }
        public List<DocumentError> ReadDocumentErrorWithDocumentId(long documentId)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["@documentId"] = documentId;
            List<DocumentError> docErr = handler.Read(" (documentId=@documentId) ", parameters);
            return docErr;
        }
        public DocumentError ReadDocumentError(int documentErrorId)
        {
            DocumentError dbErrorInfo = new DocumentError();
            dbErrorInfo.Id = documentErrorId;
            // Unlike update and delete, this read passes false as a second argument, and its
            // result, possibly null, goes straight back to the caller.
            dbErrorInfo = handler.Read(dbErrorInfo, false);
            return dbErrorInfo;
        }
    }
}
