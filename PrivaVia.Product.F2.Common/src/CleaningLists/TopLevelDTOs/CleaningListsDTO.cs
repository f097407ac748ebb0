using System;
using System.Collections.Generic;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.CleaningLists.TopLevelDTOs
{
    /// <summary>
    /// DTO class represeting a list of cleaning lists
    /// </summary>
    public class CleaningListsDTO : IEquatable<CleaningListsDTO>
    {
        /// <summary>
        /// Gets or sets the individual cleaning lists
        /// </summary>
        public List<CleaningListDTO> CleaningLists { get; set; }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <returns>
        /// true if the specified object  is equal to the current object; otherwise, false.
        /// </returns>
        /// <param name="obj">The object to compare with the current object. </param>
        public override bool Equals(object obj)
        {
            // Objects of any other type cast to null and are therefore unequal.
            return Equals(obj as CleaningListsDTO);
        }

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <returns>
        /// true if the current object is equal to the <paramref name="other"/> parameter; otherwise, false.
        /// </returns>
        /// <param name="other">An object to compare with this object.</param>
        public bool Equals(CleaningListsDTO other)
        {
            // CleaningLists has no initializer, so it is null until set. How a null list compares
            // is left to UnorderedEquals.
            return other is not null && CleaningLists.UnorderedEquals(other.CleaningLists);
        }

        /// <summary>
        /// Determines whether two <see cref="CleaningListsDTO"/> instances are equal.
        /// </summary>
        /// <param name="left">The first instance.</param>
        /// <param name="right">The second instance.</param>
        /// <returns>True if the two instances are equal, false otherwise.</returns>
        public static bool operator ==(CleaningListsDTO left, CleaningListsDTO right)
        {
            // Both null is equal, and a null left side equals only null. Otherwise Equals decides,
            // and it handles a null right side.
            return left is null ? right is null : left.Equals(right);
        }

        /// <summary>
        /// Determines whether two <see cref="CleaningListsDTO"/> instances are different.
        /// </summary>
        /// <param name="left">The first instance.</param>
        /// <param name="right">The second instance.</param>
        /// <returns>True if the two instances are different, false otherwise.</returns>
        public static bool operator !=(CleaningListsDTO left, CleaningListsDTO right)
        {
            // Defined through == so the two operators always agree.
            return !(left == right);
        }

        /// <summary>
        /// returns the hashcode for this object
        /// </summary>
        /// <returns>the hashcode</returns>
        public override int GetHashCode()
        {
            // Uses only CleaningLists, the one field Equals compares, summed so that the same
            // lists in any order, which Equals takes as equal, share a hash.
            return CleaningLists?.Aggregate(0, (hash, list) => unchecked(hash + (list?.GetHashCode() ?? 0))) ?? 0;
        }
    }
}
