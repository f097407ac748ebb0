using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using PrivaVia.Product.F2.Common.CleaningLists.Interfaces;
using PrivaVia.Product.F2.Common.CleaningLists.SearchCriteriaDTOs;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.CleaningLists
{
    /// <summary>
    /// Abstract base class for all cleaninglist search critia
    /// </summary>
    [XmlInclude(typeof(CleaningListDossierSearchCriteriaDTO))]
    [XmlInclude(typeof(CleaningListCaseSearchCriteriaDTO))]
    public abstract class CleaningListSearchCriteriaDTO : IEquatable<CleaningListSearchCriteriaDTO>
    {
        /// <summary>
        /// The title of a case - case search criteria property
        /// </summary>
        public string CaseTitle { get; set; }

        /// <summary>
        /// The number of months passed since a case closed - case search criteria property
        /// </summary>
        public int? CaseMonthsSinceClosed { get; set; }

        /// <summary>
        /// List of case keyword identifiers
        /// </summary>
        public List<int> CaseKeyWordIds { get; set; } = new List<int>();

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            // Null, or an object not derived from this base type, compares false.
            return Equals(obj as CleaningListSearchCriteriaDTO);
        }

        /// <inheritdoc />
        public bool Equals(CleaningListSearchCriteriaDTO other)
        {
            // "other != null" goes through the overloaded operator, which settles null before
            // Equals is reached. Keyword ids are compared regardless of order, so [1, 2] equals
            // [2, 1].
            return other != null
                   && string.Equals(CaseTitle, other.CaseTitle)
                   && CaseMonthsSinceClosed.Equals(other.CaseMonthsSinceClosed)
                   && CaseKeyWordIds.UnorderedEquals(other.CaseKeyWordIds);
        }

        /// <inheritdoc />
        public static bool operator ==(CleaningListSearchCriteriaDTO left, CleaningListSearchCriteriaDTO right)
        {
            // The checks use "is null" so the operator does not recurse into itself. Two nulls are
            // equal, and one null is unequal.
            if (left is null && right is null)
            {
                return true;
            }

            if (left is null || right is null)
            {
                return false;
            }

            return left.Equals(right);
        }

        /// <inheritdoc />
        public static bool operator !=(CleaningListSearchCriteriaDTO left, CleaningListSearchCriteriaDTO right) => !(left == right);

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // CaseKeyWordIds is left out because Equals ignores their order. Hashing the list in
            // order would give unequal hashes to objects that are equal. Keep any new field here
            // in step with Equals.
            return HashCodeHelper.CalculateHash(this.CaseTitle, this.CaseMonthsSinceClosed);
        }

        /// <summary>
        /// Returns a copy of the inheriting class
        /// </summary>
        /// <returns></returns>
        public abstract CleaningListSearchCriteriaDTO Copy();

        /// <summary>
        /// A method for filling up the object of a type implementing <see cref="IReceiveCleaningListValuesVisitor"/> with searchcriteria and field values.
        /// Used to create condition row object and to copy searchcriteria.
        /// </summary>
        /// <param name="receiver">Search criteria object</param>
        public abstract void SetValues(IReceiveCleaningListValuesVisitor receiver);
    }
}
