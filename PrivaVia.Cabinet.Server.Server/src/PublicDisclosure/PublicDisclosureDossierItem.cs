/*
 * Maps one row of PublicDisclosureDossierItem, a document within a public disclosure dossier with
 * its PDF node, inclusion choice, comment and duplicate link. Most properties can only be set by
 * the constructors and the mutator methods. FinalInclusionStatus, DuplicateOf and
 * NumberOfDuplicates also have public setters. Endorsement and requisition types derive from it
 * and keep their extra columns in their own tables.
 */
using System;
using PrivaVia.Castle;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.PublicDisclosure;

namespace PrivaVia.Cabinet.Server.Server.PublicDisclosure
{
    [Relation("PublicDisclosureDossierItem")]
    public class PublicDisclosureDossierItem
    {
        /// <summary>
        /// Zero means the item has not been stored yet; the handlers' Save methods create a row in
        /// that case.
        /// </summary>
        [Mapping(Field.PrimaryKey, ColumnName = "Id", PrimaryKeyAutoIncrement = true)]
        public long Id { get; protected set; }
        public long PublicDisclosureDossier_Id { get; protected set; }
        public bool IsIncluded { get; protected set; }
        public string Comment { get; protected set; }
        public long PDF_NodeId { get; protected set; }
        public DateTime LastUpdated { get; protected set; }
        public InclusionStatusEnum? FinalInclusionStatus { get; set; }
        public string OriginalMd5 { get; protected set; }
        /// <summary>
        /// Holds the Id of another item that this item duplicates, or null when it is not a
        /// duplicate.
        /// </summary>
        public long? DuplicateOf { get; set; }

        /// <summary>
        /// Computed by SQL on read. It counts the items whose DuplicateOf points to this item, but
        /// only those whose dossier has IsIncluded = 1.
        /// </summary>
        [Mapping(Field.Derived, Sql = @"select count(*) from PublicDisclosureDossierItem dupItem join PublicDisclosureDossier pdDossier on dupItem.PublicDisclosureDossier_Id = pdDossier.Id where dupItem.DuplicateOf = PublicDisclosureDossierItem.Id and pdDossier.IsIncluded=1")]
        public int NumberOfDuplicates { get; set; }

        public PublicDisclosureDossierItem()
        { }

        public PublicDisclosureDossierItem(long publicDisclosureDossier_Id, long pdf_NodeId, DateTime lastUpdated, bool isIncluded, string comment, long? duplicateOf, string originalMd5)
        {
            this.PublicDisclosureDossier_Id = publicDisclosureDossier_Id;
            this.PDF_NodeId = pdf_NodeId;
            this.LastUpdated = lastUpdated;
            this.IsIncluded = isIncluded;
            this.Comment = comment;
            this.DuplicateOf = duplicateOf;
            this.OriginalMd5 = originalMd5;
        }

        public void Update(bool isIncluded, string comment)
        {
            this.IsIncluded = isIncluded;
            this.Comment = comment;
        }
        
        public void SetDocumentId(long pdf_DocumentId)
        {
            this.PDF_NodeId = pdf_DocumentId;
        }
        public void Finalize(InclusionStatusEnum finalStatus)
        {
            this.FinalInclusionStatus = finalStatus;
        }
        public void SetDuplicateOf(long duplicateOfPDDItemId)
        {
            this.DuplicateOf = duplicateOfPDDItemId;
        }
        
        /// <summary>
        /// Sets Id back to 0 so that a later Save inserts a new row, pointing at the given dossier
        /// and PDF. DuplicateOf is cleared; IsIncluded, Comment, LastUpdated, OriginalMd5 and
        /// FinalInclusionStatus are kept.
        /// </summary>
        public void Reset(long publicDisclosureDossier_Id, long pdf_NodeId)
        {
            this.Id = 0;
            this.PublicDisclosureDossier_Id = publicDisclosureDossier_Id;
            this.PDF_NodeId = pdf_NodeId;
            DuplicateOf = null;
        }
    }
}
