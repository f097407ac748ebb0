/*
 * Defines the dossier rows shown under a matter task: an abstract base plus an assigned and a
 * created variant. Both variants are listed via XmlInclude, so XML serialization of the base type
 * can emit either one. AreEqual tells whether a row changed and GetIdentifier keys it. Assigned
 * rows are keyed by ExtensionRowId and created rows by NodeId. Assigned rows report
 * IsActiveDossier false and DossierIndex 0 and discard writes to them, while created rows store
 * both.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using PrivaVia.Functional;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    [XmlInclude(typeof(MatterTaskAssignedDossierViewItem))]
    [XmlInclude(typeof(MatterTaskCreatedDossierViewItem))]
    public abstract class MatterTaskDossierBaseViewItem : IMatterTaskViewItem
    {
        public abstract long NodeId { get; set; }
        public Guid? ExtensionRowId { get; set; }
        public abstract string Title { get; set; }
        public abstract DateTime? CreatedDate { get; set; }
        public abstract DateTime? LastUpdatedDate { get; set; }
        public abstract string LastUpdatedByName { get; set; }
        public abstract bool IsArchived { get; set; }
        public abstract DateTime? SentDate { get; set; }
        public abstract bool IsActiveDossier { get; set; }
        public abstract long? DocumentNumber { get; set; }
        public abstract bool NoAccessToDossier { get; set; }
        public abstract int DossierIndex { get; set; }
        public abstract List<long> ReplyDossierIds { get; set; }
        public abstract bool AreEqual(ICollectionViewItemIdentifier obj);
        public abstract int GetIdentifier();
    }
    public class MatterTaskAssignedDossierViewItem : MatterTaskDossierBaseViewItem
    {
        public override long NodeId { get; set; }
        public override string Title { get; set; }
        public override DateTime? CreatedDate { get; set; }
        public override DateTime? LastUpdatedDate { get; set; }
        public override string LastUpdatedByName { get; set; }
        public override bool IsArchived { get; set; }
        public override DateTime? SentDate { get; set; }
        /// <summary>
        /// Writes are dropped, so setting true here still reads back false.
        /// </summary>
        public override bool IsActiveDossier { get { return false; } set { } }
        public override long? DocumentNumber { get; set; }
        public override bool NoAccessToDossier { get; set; }
        public override int DossierIndex { get { return 0; } set { } }
        public AssignAsEnum AssignedAs { get; set; }
        public override List<long> ReplyDossierIds { get; set; }
        /// <summary>
        /// Equal only to another assigned row with the same NodeId, LastUpdatedDate and
        /// NoAccessToDossier. Title, AssignedAs and the other fields are not compared, so a change
        /// to them alone reads as no change.
        /// </summary>
        public override bool AreEqual(ICollectionViewItemIdentifier obj)
        {
            return obj is MatterTaskAssignedDossierViewItem rowItem &&
                   NodeId == rowItem.NodeId &&
                   LastUpdatedDate == rowItem.LastUpdatedDate &&
                   NoAccessToDossier == rowItem.NoAccessToDossier;
        }

        public override int GetIdentifier()
        {
            // The key uses ExtensionRowId rather than NodeId, so two assigned rows for the same
            // dossier with different extension rows get different keys. A null ExtensionRowId
            // formats as empty, giving every such row the same key.
            return $"{nameof(MatterTaskAssignedDossierViewItem)}-{ExtensionRowId}".GetHashCode();
        }
    }

    public class MatterTaskCreatedDossierViewItem : MatterTaskDossierBaseViewItem
    {
        public override long NodeId { get; set; }
        public override string Title { get; set; }
        public override DateTime? CreatedDate { get; set; }
        public override DateTime? LastUpdatedDate { get; set; }
        public override string LastUpdatedByName { get; set; }
        public override bool IsArchived { get; set; }
        public override DateTime? SentDate { get; set; }
        public override bool IsActiveDossier { get; set; }
        public override long? DocumentNumber { get; set; }
        public override bool NoAccessToDossier { get; set; }
        public override int DossierIndex { get; set; }
        public override List<long> ReplyDossierIds { get; set; }
        public override bool AreEqual(ICollectionViewItemIdentifier obj)
        {
            // Unlike the assigned row, IsActiveDossier is compared as well, so a change of active
            // dossier counts as a change.
            return obj is MatterTaskCreatedDossierViewItem rowItem &&
                   NodeId == rowItem.NodeId &&
                   LastUpdatedDate == rowItem.LastUpdatedDate &&
                   IsActiveDossier == rowItem.IsActiveDossier &&
                   NoAccessToDossier == rowItem.NoAccessToDossier;
        }

        public override int GetIdentifier()
        {
            // Keyed by NodeId, so created rows for the same node share a key whatever their
            // extension row.
            return $"{nameof(MatterTaskCreatedDossierViewItem)}-{NodeId}".GetHashCode();
        }
    }
}
