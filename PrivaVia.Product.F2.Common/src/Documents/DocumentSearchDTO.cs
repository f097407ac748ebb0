/*
 * One row of a document search result. Mapping attributes bind LastModifiedDate to the FiledDate
 * column and LastModifiedUser to the Name column, while CaseHasAccessRestriction is excluded from
 * mapping and derived instead. Rows are equal when DocumentId, NodeId and MyEventTime all match.
 * The hash code and GetIdentifier both use NodeId alone, so equal rows always share a hash.
 */
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.Documents;
using System;
using System.Runtime.CompilerServices;

namespace PrivaVia.Product.F2.Common.Documents
{
    public class DocumentSearchDTO : ICollectionViewItemIdentifier
    {
        public string Title { get; set; }
        public string FileExtension { get; set; }
        [Mapping(ColumnName = "FiledDate")]
        public DateTime LastModifiedDate { get; set; }
        public long DocumentId { get; set; }
        [Mapping(ColumnName="Name")]
        public string LastModifiedUser { get; set; }
        public long NodeId { get; set; }
        public DateTime? MyEventTime { get; set; }
        public HistoryEvent? MyEventAction { get; set; }
        public int Version { get; set; }
        public string ExternalId { get; set; }
        public long DossierNodeId { get; set; }
        public long DossierDocumentNumber { get; set; }
        public string DossierTitle { get; set; }
        public long DossierType { get; set; }
        public bool DossierIsLocked { get; set; }
        public long? F2CaseNodeId { get; set; }
        public string F2CaseNumber { get; set; }
        public string F2CaseTitle { get; set; }
        public bool NoCaseAccessRestriction { get; set; }
        [Mapping(Field.Ignored)]
        public bool CaseHasAccessRestriction 
        { 
            get
            {
                return !NoCaseAccessRestriction;
            }
        }
        public int? NrOfPdfPages { get; set; }
        public long ContentSize { get; set; }
        public int? OrgId { get; set; }
        /// <summary>
        /// A null argument or an object of another type gives false. MyEventTime uses lifted
        /// nullable equality, so two nulls compare equal, while null against a value does not.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as DocumentSearchDTO;
            if(other == null) return false;
            var res = DocumentId == other.DocumentId && NodeId == other.NodeId && MyEventTime == other.MyEventTime;
            return res;
        }
        /// <summary>
        /// Hashing only NodeId is consistent with Equals because NodeId is one of its compared
        /// fields. Rows for the same node with different event times land in the same bucket.
        /// </summary>
        public override int GetHashCode()
        {
            return NodeId.GetHashCode();
        }

        public int GetIdentifier ()
        {
            return NodeId.GetHashCode();
        }

        /// <summary>
        /// Delegates to Equals, so an identifier of any other type gives false.
        /// </summary>
        public bool AreEqual (ICollectionViewItemIdentifier obj)
        {
            return Equals(obj);
        }
    }
}
