using System;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.CPR
{
    /// <summary>
    /// Represents a CPR lookup result
    /// </summary>
    public class CPRResultDTO : IEquatable<CPRResultDTO>, ICollectionViewItemIdentifier
    {
        /// <summary>
        /// The full name of the person including middle names and including any initials, prefixes and suffixes
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// CPR
        /// </summary>
        public string CPR { get; set; }

        /// <summary>
        /// Collection view identity uses the full value equality below. An item of any other type
        /// becomes null and so compares false.
        /// </summary>
        public bool AreEqual(ICollectionViewItemIdentifier obj)
        {
            return Equals(obj as CPRResultDTO);
        }

        /// <summary>
        /// The full address including door, floor, prefix URN
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// Postal code
        /// </summary>
        public string PostalCode { get; set; }

        /// <summary>
        /// City
        /// </summary>
        public string City { get; set; }

        public override bool Equals(object obj)
        {
            return Equals(obj as CPRResultDTO);
        }

        public bool Equals(CPRResultDTO other)
        {
            if (other == null)
                return false;

            // All five fields must match exactly, case included. GetHashCode hashes the same five
            // fields, so change both together.
            return this.Name == other.Name &&
                   this.CPR == other.CPR &&
                   this.Address == other.Address &&
                   this.PostalCode == other.PostalCode &&
                   this.City == other.City;
        }

        public static bool operator ==(CPRResultDTO left, CPRResultDTO right)
        {
            // The checks use "is null" rather than "==" because "==" would call this operator
            // again and never return.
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

        public static bool operator !=(CPRResultDTO left, CPRResultDTO right) => !(left == right);

        public override int GetHashCode()
        {
            return HashCodeHelper.CalculateHash(this.Name, this.CPR, this.Address, this.PostalCode, this.City);
        }

        public int GetIdentifier()
        {
            // A missing CPR gives identifier 0.
            if (this.CPR == null)
                return 0;

            // Dashes are removed before parsing, so "010190-1234" gives 101901234. Text that
            // parses as neither Int32 nor UInt32 leaves identifier at 0 from the failed TryParse.
            if (Int32.TryParse(this.CPR.Replace("-", ""), out int identifier))
                return identifier;

            if (UInt32.TryParse(this.CPR.Replace("-", ""), out uint uIdentifier))
                // Revers numbers and get complete bit coverage
                identifier = ((int)uIdentifier - int.MaxValue) * -1;

            return identifier;
        }
    }
}
