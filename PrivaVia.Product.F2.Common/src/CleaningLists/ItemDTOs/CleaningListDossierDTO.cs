using System;
using System.Collections.Generic;
using PrivaVia.Product.F2.Common.CleaningLists.Interfaces;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.CleaningLists.ItemDTOs
{
    /// <summary>
    /// DTO class representing a cleaning list dossier item
    /// </summary>
    public class CleaningListDossierDTO : CleaningListItemDTO, IEquatable<CleaningListDossierDTO>
    {
        /// <summary>
        /// The document number of the dossier
        /// </summary>
        public long DossierDocumentNumber { get; set; }

        /// <summary>
        /// Part of the entire identifier
        /// </summary>
        public override string Id => DossierDocumentNumber.ToString();

        /// <inheritdoc cref="CleaningListItemDTO.ToViewModel(ICleaningListsModelWrapperBuilder,IEnumerable{CleaningListItemDTO},bool)"/>
        public override void ToViewModel(ICleaningListsModelWrapperBuilder builder, IEnumerable<CleaningListItemDTO> sameCaseItems, bool sameCaseItemsAreMany) => builder.ToViewModel(this, sameCaseItemsAreMany);

        /// <inheritdoc cref="object.Equals(object)"/>
        public override bool Equals(object obj)
        {
            // A case item fails this cast, so from this side it never equals a dossier item.
            return Equals(obj as CleaningListDossierDTO);
        }

        /// <inheritdoc cref="Equals(CleaningListDossierDTO)"/>
        public bool Equals(CleaningListDossierDTO other)
        {
            // The document number is compared as a number. The base comparison covers the shared
            // fields, but not CaseTitle or CaseKeyWords.
            return other is not null && DossierDocumentNumber.Equals(other.DossierDocumentNumber) && base.Equals(other);
        }

        /// <summary>
        /// Determines whether two <see cref="CleaningListDossierDTO"/> instances are equal.
        /// </summary>
        /// <param name="left">The first instance.</param>
        /// <param name="right">The second instance.</param>
        /// <returns>True if the two instances are equal, false otherwise.</returns>
        public static bool operator ==(CleaningListDossierDTO left, CleaningListDossierDTO right)
        {
            return left is null && right is null || left is not null && left.Equals(right);
        }

        /// <summary>
        /// Determines whether two <see cref="CleaningListDossierDTO"/> instances are different.
        /// </summary>
        /// <param name="left">The first instance.</param>
        /// <param name="right">The second instance.</param>
        /// <returns>True if the two instances are different, false otherwise.</returns>
        public static bool operator !=(CleaningListDossierDTO left, CleaningListDossierDTO right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Gets the hash code for this dto
        /// </summary>
        /// <returns>the hashcode</returns>
        public override int GetHashCode()
        {
            // Combines the document number with the base hash, matching the fields Equals reads.
            return HashCodeHelper.CalculateHash(DossierDocumentNumber, base.GetHashCode());
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CleaningListDossierDTO"/> class.
        /// </summary>
        public CleaningListDossierDTO() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="CleaningListDossierDTO"/> class.
        /// </summary>
        public CleaningListDossierDTO(F2Dossier dossier)
        {
            // dossier must not be null. Id is this number as text, so document number 1234 gives
            // Id "1234".
            DossierDocumentNumber = dossier.DocumentNumber;
            NodeId = dossier.NodeId;
            Name = dossier.Title;
            ResponsibleName = dossier.ResponsibleName;
            // The dossier keeps its own NodeId, title and keywords. The case number, title and
            // keywords describe the case it belongs to.
            CaseNumber = dossier.F2CaseNumber;
            CaseTitle = dossier.CaseTitle;
            CaseKeyWords = dossier.CaseKeyWords;
            ClosedDate = dossier.ClosedDate;
            CreatorName = dossier.CreatedByUserName;
            KeyWords = dossier.KeyWords;
            // The case's closed date is not taken from the dossier, so it is always null after
            // this constructor.
            CaseClosedDate = null;
        }
    }
}
