using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using PrivaVia.Product.F2.Common.CleaningLists.Interfaces;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.CleaningLists.ItemDTOs
{
    /// <summary>
    /// DTO class representing a cleaning list item
    /// </summary>
    [XmlInclude(typeof(CleaningListDossierDTO))]
    [XmlInclude(typeof(CleaningListCaseDTO))]
    public abstract class CleaningListItemDTO : IEquatable<CleaningListItemDTO>
    {
        /// <summary>
        /// nodeId of the object
        /// </summary>
        public long NodeId { get; set; }

        /// <summary>
        /// Title of the case or dossier
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Caseworker for the case or dossier
        /// </summary>
        public string ResponsibleName { get; set; }

        /// <summary>
        /// case number
        /// </summary>
        public string CaseNumber { get; set; }

        /// <summary>
        /// Title of the case to which this item belongs, never set for dossiers
        /// </summary>
        public string CaseTitle { get; set; }

        /// <summary>
        /// Keywords for the case to which this item belongs, never set for dossiers
        /// </summary>
        public string CaseKeyWords { get; set; }

        /// <summary>
        /// Closed date of the case to which this item belongs, if closed, never set for dossiers
        /// </summary>
        public DateTime? CaseClosedDate { get; set; }

        /// <summary>
        /// ClosedDate for the case or dossier
        /// </summary>
        public DateTime? ClosedDate { get; set; }

        /// <summary>
        /// Creator name for the case or dossier
        /// </summary>
        public string CreatorName { get; set; }

        /// <summary>
        /// Keywords for the case or dossier
        /// </summary>
        public string KeyWords { get; set; }

        /// <summary>
        ///  Returns the unique identifier
        /// </summary>
        public abstract string Id { get; }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <returns>
        /// true if the specified object  is equal to the current object; otherwise, false.
        /// </returns>
        /// <param name="obj">The object to compare with the current object. </param>
        public override bool Equals(object obj)
        {
            // Objects that are not items cast to null and compare unequal.
            return Equals(obj as CleaningListItemDTO);
        }

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <returns>
        /// true if the current object is equal to the <paramref name="other"/> parameter; otherwise, false.
        /// </returns>
        /// <param name="other">An object to compare with this object.</param>
        public bool Equals(CleaningListItemDTO other)
        {
            // Compares only the fields every item shares and not the concrete type, so a case item
            // and a dossier item with matching values pass here. CaseTitle, CaseKeyWords and
            // CaseClosedDate do not take part. The nullable ClosedDate treats two nulls as equal
            // and null against a date as unequal.
            return other is not null && NodeId == other.NodeId && Name == other.Name && ResponsibleName == other.ResponsibleName && CaseNumber == other.CaseNumber && ClosedDate == other.ClosedDate && CreatorName == other.CreatorName && KeyWords == other.KeyWords;
        }

        /// <summary>
        /// Determines whether two <see cref="CleaningListItemDTO"/> instances are equal.
        /// </summary>
        /// <param name="left">The first instance.</param>
        /// <param name="right">The second instance.</param>
        /// <returns>True if the two instances are equal, false otherwise.</returns>
        public static bool operator ==(CleaningListItemDTO left, CleaningListItemDTO right)
        {
            // When both sides are typed as CleaningListItemDTO, left.Equals(right) binds to the
            // non-virtual overload above. Subclass fields such as JournalPlan or
            // DossierDocumentNumber are then not compared.
            return left is null && right is null || left is not null && left.Equals(right);
        }

        /// <summary>
        /// Determines whether two <see cref="CleaningListItemDTO"/> instances are different.
        /// </summary>
        /// <param name="left">The first instance.</param>
        /// <param name="right">The second instance.</param>
        /// <returns>True if the two instances are different, false otherwise.</returns>
        public static bool operator !=(CleaningListItemDTO left, CleaningListItemDTO right)
        {
            // Defined through == so both operators agree.
            return !(left == right);
        }

        /// <summary>
        /// returns the hash code for this dto
        /// </summary>
        public override int GetHashCode()
        {
            // Hashes the same seven fields Equals reads, so the two lists must be kept in step.
            return HashCodeHelper.CalculateHash(NodeId, Name, ResponsibleName, CaseNumber, ClosedDate, CreatorName, KeyWords);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CleaningListItemDTO"/> class.
        /// </summary>
        protected CleaningListItemDTO() { }

        /// <summary>
        /// Setting values in a cleaning list item
        /// </summary>
        /// <param name="builder">To which the values are set</param>
        public abstract void ToViewModel(ICleaningListsModelWrapperBuilder builder, IEnumerable<CleaningListItemDTO> sameCaseItems, bool sameCaseItemsAreMany);
    }
}
