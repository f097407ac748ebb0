/*
 * Maps one row of the "MeetingDossierDocument" relation, which links a meeting dossier row to a
 * document node; the document's display index is read by the database at load time.
 */
using System;
using PrivaVia.Database.Generic;

namespace PrivaVia.Product.F2.Common.MeetingOrganizer
{
    [Relation("MeetingDossierDocument")]
    public class MeetingDossierDocument
    {
        /// <summary>
        /// The database assigns Id on insert, so a new instance keeps 0 until it is saved.
        /// </summary>
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public long Id { get; set; }

        [Mapping(ColumnName = "MeetingDossier_Id")]
        public long MeetingDossierId { get; set; }

        [Mapping(ColumnName = "Document_NodeId")]
        public long DocumentNodeId { get; set; }

        /// <summary>
        /// Read from the document's Node row at load time. Null when that row has no display index.
        /// </summary>
        [Mapping(Field.Derived, Sql = "Select DisplayIndex from Node where Id = Document_NodeId")]
        public int? DisplayIndex { get; set; }

        public long OriginalDocumentNodeId { get; set; }

        public long? OriginalDocumentId { get; set; }

        /// <summary>
        /// These four decoupling columns are nullable and nothing here sets them.
        /// </summary>
        public int? DecoupledBy { get; set; }

        public DateTime? DecoupledDate { get; set; }

        public int? DecoupledDocLastUpdatedBy { get; set; }

        public DateTime? DecoupledDocLastUpdated { get; set; }
    }
}
