/*
 * Records the outcome of one item in a mass operation: its state, its type, its database identity,
 * a warning message and replay arguments. Value equality compares every field, while the hash uses
 * only Id. The collection-view identifier members route to these overrides.
 */
using System;
using System.ComponentModel;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Utility.StringExtensions;

namespace PrivaVia.Product.F2.Common.MassOperationsStatus
{
    public class MassOperationItemStatusDTO : ICollectionViewItemIdentifier
    {
        /// <summary>
        /// State is nullable, so an item can also be in neither state.
        /// </summary>
        public enum ItemState
        {
            Failed = 0,
            Success = 1
        }
        /// <summary>
        /// The Description attributes hold each type's display text; TemporaryDocument is shown as
        /// "document".
        /// </summary>
        public enum ItemTypes
        {
            [Description("dossier")] Dossier,
            [Description("folder")] Folder,
            [Description("other")] Other,
            [Description("case")] Case,
            [Description("document")] TemporaryDocument,
            [Description("case template")] CaseTemplate,
            [Description("party#ItemType")] Party, 
            [Description("requisition")]Requisition,
            [Description("meeting")] Meeting
        }
        public long Id { get; set; }

        public string Title { get; set; }

        public object DisplayId { get; set; }

        public string Status { get; set; }

        public ItemState? State { get; set; }

        public long? ItemDBId { get; set; }

        public Guid? ItemDBGuid { get; set; }

        public ItemTypes ItemType { get; set; }

        public string WarningMessage { get; set; }

        public ReplayableActionArgs ReplayArgs { get; set; }

        #region ICollectionViewItemIdentifier

        /// <summary>
        /// Returns the Id-based hash, so two items with the same Id get the same identifier.
        /// </summary>
        int ICollectionViewItemIdentifier.GetIdentifier()
        {
            return GetHashCode();
        }

        /// <summary>
        /// Uses the full Equals, so items with the same Id but a changed Status or State count as
        /// different.
        /// </summary>
        bool ICollectionViewItemIdentifier.AreEqual(ICollectionViewItemIdentifier obj)
        {
            return Equals(obj);
        }

        #endregion

        #region EqualsGetHashCode

        /// <summary>
        /// Every field must match; an argument of another type or null gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as MassOperationItemStatusDTO;
            return  
                other != null && 
                Id == other.Id && 
                Title == other.Title && 
                Equals(DisplayId, other.DisplayId) &&
                Status == other.Status && 
                State == other.State && 
                ItemDBId == other.ItemDBId &&
                Equals(ItemDBGuid, other.ItemDBGuid) &&
                ItemType == other.ItemType && 
                WarningMessage == other.WarningMessage &&
                Equals(ReplayArgs, other.ReplayArgs);
        }

        /// <summary>
        /// Only Id is hashed, which keeps equal objects on equal hashes because Equals also
        /// requires equal Ids.
        /// </summary>
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        #endregion
    }
}
