using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Product.F2.Common.CleaningLists.Interfaces;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.CleaningLists.SearchCriteriaDTOs
{
    /// <summary>
    /// Dossier list criteria: everything the case criteria hold, plus dossier keyword IDs and
    /// months since the dossier closed. SetValues is inherited, so the receiver gets this through
    /// the overload chosen for CleaningListCaseSearchCriteriaDTO.
    /// </summary>
    public class CleaningListDossierSearchCriteriaDTO : CleaningListCaseSearchCriteriaDTO, IEquatable<CleaningListDossierSearchCriteriaDTO>
    {
        /// <summary>
        /// All dossier keywords selected as the search criteria
        /// </summary>
        public List<int> DossierKeyWordIds { get; set; } = new List<int>();

        /// <summary>
        /// Months having passed since the dossier was closed
        /// </summary>
        public int? DossierMonthsSinceClosed { get; set; }

        /// <inheritdoc cref="CleaningListSearchCriteriaDTO.Copy"/>
        public override CleaningListSearchCriteriaDTO Copy() => new CleaningListDossierSearchCriteriaDTO
        {
            DossierKeyWordIds = DossierKeyWordIds?.ToList(),
            DossierMonthsSinceClosed = DossierMonthsSinceClosed,
            CaseKeyWordIds = CaseKeyWordIds.ToList(),
            CaseMonthsSinceClosed = CaseMonthsSinceClosed,
            CaseTitle = CaseTitle,
            JournalPlanIds = JournalPlanIds.ToList(),
            DisposalCodeIds = DisposalCodeIds.ToList()
        };

        /// <inheritdoc cref="object.Equals(object)"/>
        public override bool Equals(object obj)
        {
            // A plain CleaningListCaseSearchCriteriaDTO fails this cast, so it is unequal from
            // this side.
            return Equals(obj as CleaningListDossierSearchCriteriaDTO);
        }

        /// <inheritdoc cref="Equals(CleaningListDossierSearchCriteriaDTO)"/>
        public bool Equals(CleaningListDossierSearchCriteriaDTO other)
        {
            // The inherited case criteria are compared, together with DossierKeyWordIds and
            // DossierMonthsSinceClosed.
            return other is not null && base.Equals(other)
                && DossierMonthsSinceClosed == other.DossierMonthsSinceClosed
                && (DossierKeyWordIds ?? Enumerable.Empty<int>()).SequenceEqual(other.DossierKeyWordIds ?? Enumerable.Empty<int>());
        }

        /// <summary>
        /// Determines whether two <see cref="CleaningListDossierSearchCriteriaDTO"/> instances are equal.
        /// </summary>
        /// <param name="left">The first instance.</param>
        /// <param name="right">The second instance.</param>
        /// <returns>True if the two instances are equal, false otherwise.</returns>
        public static bool operator ==(CleaningListDossierSearchCriteriaDTO left, CleaningListDossierSearchCriteriaDTO right)
        {
            return left is null && right is null || left is not null && left.Equals(right);
        }

        /// <summary>
        /// Determines whether two <see cref="CleaningListDossierSearchCriteriaDTO"/> instances are different.
        /// </summary>
        /// <param name="left">The first instance.</param>
        /// <param name="right">The second instance.</param>
        /// <returns>True if the two instances are different, false otherwise.</returns>
        public static bool operator !=(CleaningListDossierSearchCriteriaDTO left, CleaningListDossierSearchCriteriaDTO right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Returns the hash code for the instance
        /// </summary>
        /// <returns>Hashcode</returns>
        public override int GetHashCode()
        {
            // Kept to the base hash; it stays consistent with Equals, since equal instances
            // always share equal case criteria.
            return base.GetHashCode();
        }
    }
}
