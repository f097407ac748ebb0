using System;
using System.Collections.Generic;
using PrivaVia.Product.F2.Common.CleaningLists.ItemDTOs;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.CleaningLists.TopLevelDTOs
{
    /// <summary>
    /// DTO class representing a list of cleaning list items
    /// </summary>
    public class CleaningListItemsDTO : IEquatable<CleaningListItemsDTO>
    {
        /// <summary>
        /// Gets or sets the items of the list
        /// </summary>
        public List<CleaningListItemDTO> Items { get; set; } = new List<CleaningListItemDTO>();

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <returns>
        /// true if the specified object  is equal to the current object; otherwise, false.
        /// </returns>
        /// <param name="obj">The object to compare with the current object. </param>
        public override bool Equals(object obj)
        {
            // Any object that is not a CleaningListItemsDTO casts to null here, and the typed
            // overload then returns false.
            return Equals(obj as CleaningListItemsDTO);
        }

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <returns>
        /// true if the current object is equal to the <paramref name="other"/> parameter; otherwise, false.
        /// </returns>
        /// <param name="other">An object to compare with this object.</param>
        public bool Equals(CleaningListItemsDTO other)
        {
            // Items starts as an empty list, so a new instance always has a list to compare. The
            // lists themselves are compared with UnorderedEquals.
            return other is not null && Items.UnorderedEquals(other.Items);
        }

        /// <summary>
        /// Determines whether two <see cref="CleaningListItemsDTO"/> instances are equal.
        /// </summary>
        /// <param name="left">The first instance.</param>
        /// <param name="right">The second instance.</param>
        /// <returns>True if the two instances are equal, false otherwise.</returns>
        public static bool operator ==(CleaningListItemsDTO left, CleaningListItemsDTO right)
        {
            // Two nulls are equal, and a null left side equals nothing else. A null right side
            // reaches Equals, which returns false.
            return left is null && right is null || left is not null && left.Equals(right);
        }

        /// <summary>
        /// Determines whether two <see cref="CleaningListItemsDTO"/> instances are different.
        /// </summary>
        /// <param name="left">The first instance.</param>
        /// <param name="right">The second instance.</param>
        /// <returns>True if the two instances are different, false otherwise.</returns>
        public static bool operator !=(CleaningListItemsDTO left, CleaningListItemsDTO right)
        {
            // Defined through == so the two operators can never disagree.
            return !(left == right);
        }

        /// <summary>
        /// Returns the hash code for this object
        /// </summary>
        public override int GetHashCode()
        {
            // Built from Items alone, the only field Equals reads, so equal instances hash alike.
            return HashCodeHelper.CalculateHash(Items);
        }
    }
}
