/*
 * Represents one task document in a view collection, supplying identity and equality through
 * ICollectionViewItemIdentifier.
 */
using System;
using System.Xml.Serialization;
using PrivaVia.PdfGenerator.Common.Domain;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class SelfServiceTaskDocumentViewItem : ICollectionViewItemIdentifier
    {
        public long NodeId { get; set; }

        public DateTime? LastUpdated { get; set; }


        public string Title { get; set; }
        public string Group { get; set; }

        public PdfStatusType PdfStatus { get; set; }

        public TaskDocumentType Type { get; set; }

        public bool IsDossierDocument { get; set; }

        public bool NoAccess { get; set; }

        public long? DossierNodeId { get; set; }




        /// <summary>
        /// Requires the same type, NodeId and Group, and an equal LastUpdated: two nulls match, but
        /// a null against a date does not.
        /// </summary>
        public bool AreEqual(ICollectionViewItemIdentifier obj)
        {
            var other = obj as SelfServiceTaskDocumentViewItem;
            return other != null 
                && other.NodeId == NodeId
                && other.Group == Group
                && (other.LastUpdated.HasValue || LastUpdated.HasValue ? LastUpdated.Equals(other.LastUpdated) : true);
        }

        /// <summary>
        /// Passes only NodeId and Group to CalculateHash, so an item whose LastUpdated changed
        /// keeps its identifier while AreEqual returns false.
        /// </summary>
        public int GetIdentifier()
        {
            return HashCodeHelper.CalculateHash(NodeId, Group);
        }
    }
}
