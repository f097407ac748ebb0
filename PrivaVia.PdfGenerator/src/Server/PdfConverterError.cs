/*
 * Keeps at most one conversion error row per document when written through CreateOrUpdateEntry.
 * PdfConverterError is the row type; PdfConverterErrorHandler builds a GenericHandler on first use
 * and updates the document's row, inserts one, or deletes every row for a document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Database.Generic;
using PrivaVia.Database;

namespace PrivaVia.PdfGenerator.Server
{
    [Relation("PdfConverterError")]
    public class PdfConverterError
    {
        /// <summary>
        /// The key is auto-incremented, so the Id of a newly created entry is assigned on insert
        /// rather than taken from the caller.
        /// </summary>
        [Mapping(Field.PrimaryKey, ColumnName = "Id", PrimaryKeyAutoIncrement=true)]
        public long Id { get; set; }
        public long DocumentId { get; set; }
        public string ErrorMessage { get; set; }
        public DateTime ErrorTime { get; set; }
    }

    /// <summary>
    /// All INotificationReceiver hooks are empty virtual methods, so nothing runs around reads and
    /// writes unless a subclass overrides them.
    /// </summary>
    public class PdfConverterErrorHandler : INotificationReceiver
    {
        #region INotificationReceiver Members

        public virtual void BeforeCreate(object obj)
        {
        }

        public virtual void AfterIdentityAssigned(object obj)
        {
        }

        public virtual void BeforeUpdate(object obj, object original)
        {
        }

        public virtual void BeforeDelete(object obj)
        {
        }

        public virtual void AfterCreate(object obj)
        {
        }

        public virtual void AfterRead(object obj)
        {
        }

        public virtual void AfterUpdate(object obj, object original)
        {
        }

        public virtual void AfterDelete(object obj)
        {
        }

        public virtual void AfterReadList(object objectList)
        {
        }

        public virtual void GetCustomReadSql(ref string joinSql, ref string whereClause, ref Dictionary<string, object> cmdParams, ref string preSelect)
        {
        }
        #endregion

        private GenericHandler<PdfConverterError> handler;
        /// <summary>
        /// Created on the first call and cached in the field, so later calls reuse the same
        /// GenericHandler.
        /// </summary>
        private GenericHandler<PdfConverterError> GetHandler()
        {
            if (handler == null)
            {
                handler = new GenericHandler<PdfConverterError>(this);
            }
            return handler;
        }

        public PdfConverterErrorHandler()
        {
        }

        public void CreateOrUpdateEntry(PdfConverterError error)
        {
            var handler = GetHandler();
            var existingEntriesForDocument = handler.Read("DocumentId=@param1", error.DocumentId);
            var firstExisting = existingEntriesForDocument.FirstOrDefault();
            // When several rows share the DocumentId, only the first one returned is updated and
            // the rest are left unchanged.
            if (firstExisting != null)
            {
                // The existing row keeps its own Id and DocumentId; only the message and time are
                // copied, and the passed-in error object itself is not saved.
                firstExisting.ErrorMessage = error.ErrorMessage;
                firstExisting.ErrorTime = error.ErrorTime;
                handler.Update(firstExisting);
            }
            else
            {
                handler.Create(error);
            }
        }

        public void DeleteEntry(long documentId)
        {
            var namedParams = new Dictionary<string, object>();
            namedParams.Add("@documentId", documentId);
            // Removes every row with this DocumentId, not just the one CreateOrUpdateEntry
            // maintains.
            GetHandler().Delete("DocumentId=@documentId", namedParams);
        }
    }
}
