/*
 * Database row recording the outcome of metadata removal for one document: its status, any error
 * message and when it last changed.
 */
using PrivaVia.Database.Generic;
using PrivaVia.Office.Common.Domain;
using RelationAttribute = PrivaVia.Database.Generic.RelationAttribute;

namespace PrivaVia.Cabinet.Server.Server.OfficeMetaDataRemover {
    using System;
    [Relation("OfficeMetaDataRemoverStatus")]
    public sealed class OfficeMetaDataRemoverStatus {
        /// <summary>
        /// The document id is supplied, not generated, and keys at most one row per document.
        /// </summary>
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = false)]
        public long DocumentId { get; set; }
        public MetaDataRemoverStatus Status { get; set; }
        public string ErrorMessage { get; set; }
        public DateTime LastUpdated { get; set; }
    }
}
