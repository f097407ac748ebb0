using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Product.F2.Common.CleaningLists.Interfaces;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.CleaningLists.SearchCriteriaDTOs
{
    /// <summary>
    /// Search criteria for the case list. Adds journal plan and disposal code IDs to the title,
    /// case keyword IDs and months since closed held by the base class.
    /// </summary>
    public class CleaningListCaseSearchCriteriaDTO : CleaningListSearchCriteriaDTO, IEquatable<CleaningListCaseSearchCriteriaDTO>
    {
        /// <summary>
        /// IDs of all selected journal plans
        /// </summary>
        public List<int> JournalPlanIds { get; set; } = new List<int>();

        /// <summary>
        /// IDs of all selected disposal codes
        /// </summary>
        public List<int> DisposalCodeIds { get; set; } = new List<int>();

        /// <inheritdoc cref="CleaningListSearchCriteriaDTO.SetValues"/>
        public override void SetValues(IReceiveCleaningListValuesVisitor receiver) => receiver.Receive(this);

        /// <inheritdoc cref="CleaningListSearchCriteriaDTO.Copy"/>
        public override CleaningListSearchCriteriaDTO Copy() => new CleaningListCaseSearchCriteriaDTO
        {
            CaseTitle = CaseTitle,
            CaseKeyWordIds = CaseKeyWordIds.ToList(),
            CaseMonthsSinceClosed = CaseMonthsSinceClosed,
            DisposalCodeIds = DisposalCodeIds.ToList(),
            JournalPlanIds = JournalPlanIds.ToList()
        };

        /// <inheritdoc cref="object.Equals(object)"/>
        public override bool Equals(object obj)
        {
            // A CleaningListDossierSearchCriteriaDTO also passes this cast, since it derives from
            // this class.
            return Equals(obj as CleaningListCaseSearchCriteriaDTO);
        }

        /// <inheritdoc cref="Equals(CleaningListCaseSearchCriteriaDTO)"/>
        public bool Equals(CleaningListCaseSearchCriteriaDTO other)
        {
            // SequenceEqual is order sensitive, so IDs [1, 2] and [2, 1] are unequal. A null ID
            // list throws rather than comparing. The base criteria are checked last.
            return other is not null && JournalPlanIds.SequenceEqual(other.JournalPlanIds) && DisposalCodeIds.SequenceEqual(other.DisposalCodeIds) && base.Equals(other);
        }

        /// <summary>
        /// Determines whether two <see cref="CleaningListCaseSearchCriteriaDTO"/> instances are equal.
        /// </summary>
        /// <param name="left">The first instance.</param>
        /// <param name="right">The second instance.</param>
        /// <returns>True if the two instances are equal, false otherwise.</returns>
        public static bool operator ==(CleaningListCaseSearchCriteriaDTO left, CleaningListCaseSearchCriteriaDTO right)
        {
            return left is null && right is null || left is not null && left.Equals(right);
        }

        /// <summary>
        /// Determines whether two <see cref="CleaningListCaseSearchCriteriaDTO"/> instances are different.
        /// </summary>
        /// <param name="left">The first instance.</param>
        /// <param name="right">The second instance.</param>
        /// <returns>True if the two instances are different, false otherwise.</returns>
        public static bool operator !=(CleaningListCaseSearchCriteriaDTO left, CleaningListCaseSearchCriteriaDTO right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Returns the hash code for the instance
        /// </summary>
        /// <returns>Hashcode</returns>
        public override int GetHashCode()
        {
            // Only the base hash is used, so criteria that differ only in journal plan or disposal
            // code IDs share a hash. Equals still tells them apart.
            return HashCodeHelper.CalculateHash
            (
                base.GetHashCode()
            );
        }
    }
}
