using System;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.CleaningLists.TopLevelDTOs
{
    /// <summary>
    /// Represent the top level cleaninglist DTO
    /// </summary>
    public class CleaningListDTO : IEquatable<CleaningListDTO>
    {
        /// <summary>
        /// Id of the table on which the cleaninglist returns results
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// Name of the clean inglist
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Date of the last time the results of the cleaninglist got updated
        /// </summary>
        public DateTime LastUpdated { get; set; }

        /// <summary>
        /// The cleaninglist type
        /// </summary>
        public CleaningListType Type { get; set; }

        /// <summary>
        /// The searchcriteria belonging to the cleaninglist
        /// </summary>
        public CleaningListSearchCriteriaDTO SearchCriteria { get; set; }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            // Null, or an object of any other type, compares false.
            return Equals(obj as CleaningListDTO);
        }

        /// <inheritdoc />
        public bool Equals(CleaningListDTO other)
        {
            // Only Id and Name decide equality. Two lists that differ only in LastUpdated, Type or
            // SearchCriteria compare equal.
            return other != null
                   && Id.Equals(other.Id)
                   && string.Equals(Name, other.Name);
        }

        /// <inheritdoc />
        public static bool operator ==(CleaningListDTO left, CleaningListDTO right)
        {
            // The checks use "is null" rather than "==", which would re-enter this operator. Two
            // nulls count as equal.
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
        public static bool operator !=(CleaningListDTO left, CleaningListDTO right) => !(left == right);

        /// <inheritdoc />           
        public override int GetHashCode()
        {
            return HashCodeHelper.CalculateHash(this.Id, this.Name);
        }
    }
}
