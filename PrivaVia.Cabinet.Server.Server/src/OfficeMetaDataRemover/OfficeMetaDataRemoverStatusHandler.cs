/*
 * Keeps one metadata-removal status row per document, inserting it on first use and overwriting
 * status, error message and timestamp on later calls.
 */
using PrivaVia.Office.Common.Domain;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.OfficeMetaDataRemover {
    using System;
    using PrivaVia.Database.Generic;
    public class OfficeMetaDataRemoverStatusHandler {
        private PrivaVia.Database.Generic.GenericHandler<OfficeMetaDataRemoverStatus> Handler { get; } = new Database.Generic.GenericHandler<OfficeMetaDataRemoverStatus>();
        /// <summary>
        /// Upsert is keyed by the document id: the factory builds a new row when none exists,
        /// otherwise the callback updates the existing one, and both stamp local time.
        /// </summary>
        public void CreateStatus(Document document, MetaDataRemoverStatus status, string errorMessage) =>
            Handler.Upsert(document.DocumentId, () => new OfficeMetaDataRemoverStatus { 
                    DocumentId = document.DocumentId,
                    Status = status,
                    ErrorMessage = errorMessage,
                    LastUpdated = DateTime.Now }, existing => {
                existing.Status = status;
                existing.ErrorMessage = errorMessage;
                existing.LastUpdated = DateTime.Now;
            });
    }
}
