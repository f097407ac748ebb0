using System;
using System.Collections.Generic;
using PrivaVia.Product.F2.Common.CleaningLists.Interfaces;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.CleaningLists.ItemDTOs
{
    /// <summary>
    /// DTO class representing a cleaning list case item
    /// </summary>
    public class CleaningListCaseDTO : CleaningListItemDTO, IEquatable<CleaningListCaseDTO>
    {
        /// <summary>
        /// journal plan for the case
        /// </summary>
        public string JournalPlan { get; set; }

        /// <summary>
        /// disposal code for the case
        /// </summary>
        public string DisposalCode { get; set; }

        /// <summary>
        /// The case number
        /// </summary>
        public override string Id => CaseNumber;

        /// <inheritdoc cref="CleaningListItemDTO.ToViewModel(ICleaningListsModelWrapperBuilder,IEnumerable{CleaningListItemDTO},bool)"/>
        public override void ToViewModel(ICleaningListsModelWrapperBuilder builder, IEnumerable<CleaningListItemDTO> sameCaseItems, bool sameCaseItemsAreMany) => builder.ToViewModel(this, sameCaseItems);

        /// <inheritdoc cref="object.Equals(object)"/>
        public override bool Equals(object obj)
        {
            // A dossier item fails this cast, so from this side it never equals a case item.
            return Equals(obj as CleaningListCaseDTO);
        }

        /// <inheritdoc cref="Equals(CleaningListCaseDTO)"/>
        public bool Equals(CleaningListCaseDTO other)
        {
            // String == is ordinal and treats two nulls as equal. The shared item fields are left
            // to the base comparison.
            return other is not null && JournalPlan == other.JournalPlan && DisposalCode == other.DisposalCode && base.Equals(other);
        }

        /// <summary>
        /// Determines whether two <see cref="CleaningListCaseDTO"/> instances are equal.
        /// </summary>
        /// <param name="left">The first instance.</param>
        /// <param name="right">The second instance.</param>
        /// <returns>True if the two instances are equal, false otherwise.</returns>
        public static bool operator ==(CleaningListCaseDTO left, CleaningListCaseDTO right)
        {
            return left is null && right is null || left is not null && left.Equals(right);
        }

        /// <summary>
        /// Determines whether two <see cref="CleaningListCaseDTO"/> instances are different.
        /// </summary>
        /// <param name="left">The first instance.</param>
        /// <param name="right">The second instance.</param>
        /// <returns>True if the two instances are different, false otherwise.</returns>
        public static bool operator !=(CleaningListCaseDTO left, CleaningListCaseDTO right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Returns the hash code for this dto
        /// </summary>
        /// <returns>the hash code</returns>
        public override int GetHashCode()
        {
            // Combines the two case fields with the base hash, matching the fields Equals reads.
            return HashCodeHelper.CalculateHash(JournalPlan, DisposalCode, base.GetHashCode());
        }

        /// <summary>
        ///Initializes a new instance of the <see cref="CleaningListCaseDTO"/> class.
        /// </summary>
        public CleaningListCaseDTO(){}

        /// <summary>
        /// Initialized a new instance of the <see cref="CleaningListCaseDTO"/> class.
        /// </summary>
        public CleaningListCaseDTO(F2Case f2Case)
        {
            // f2Case must not be null. CaseTitle, CaseKeyWords and CaseClosedDate are not filled
            // for a case item and stay null.
            JournalPlan = f2Case.JournalPlan;
            DisposalCode = f2Case.DisposalCodeName;
            NodeId = f2Case.NodeId;
            Name = f2Case.Title;
            ResponsibleName = f2Case.ResponsibleName;
            // Id returns CaseNumber, so this also sets the item's identifier.
            CaseNumber = f2Case.F2CaseNumber;
            ClosedDate = f2Case.ClosedDate;
            CreatorName = f2Case.CreatedByUserName;
            KeyWords = f2Case.Keywords;
        }
    }
}
