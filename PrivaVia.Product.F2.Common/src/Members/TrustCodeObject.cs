/*
 * TrustCodeObject is a trust-code row holding a code, its name, description, category and flags.
 * It can be cloned through the base copy helper, shows its name as text, and tests its category
 * against the security-group constant. The nested comparer sorts trust codes by name.
 */
using System.Collections.Generic;
using PrivaVia.Database.Generic;
using PrivaVia.Utility;
using System;

namespace PrivaVia.Product.F2.Common.Members
{
    [Relation("TrustCode")]
    public class TrustCodeObject : GenericBase
    {
        /// <summary>
        /// Category value matched case-insensitively by IsSecurityGroupMemberCategory.
        /// </summary>
        public const string SecurityGroupMemberCategory = "SecurityGroupMember";

        /// <summary>
        /// This is the auto-incremented row key, kept apart from the TrustCode value itself.
        /// </summary>
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public int Id { get; set; }
        public int TrustCode { get; set; }
        public string TrustName { get; set; }
        public string TrustDescription { get; set; }
        public string TrustCategory { get; set; }
        public bool TrustActive { get; set; }
        public string SynchronizationKey { get; set; }
        public bool IsDecentral { get; set; }

        public TrustCodeObject() {}

        /// <summary>
        /// Copies every member of the source into this instance.
        /// </summary>
        public TrustCodeObject(TrustCodeObject copyFrom)
        {
            CopyAllUsingIL(this, copyFrom);
        }

        public override string ToString()
        {
            // Returns null when no name has been set.
            return TrustName;
        }

        public static TrustCodeObjectComparer<TrustCodeObject> GetTrustCodeObjectComparer()
        {
            // Returns a new comparer each call; the comparer holds no state.
            return new TrustCodeObjectComparer<TrustCodeObject>();
        }

        [Mapping(Field.Ignored)]
        public bool IsSecurityGroupMemberCategory { get => SecurityGroupMemberCategory.Equals(TrustCategory, StringComparison.InvariantCultureIgnoreCase); }

        public class TrustCodeObjectComparer<T> : IComparer<TrustCodeObject>
        {
            #region IComparer Members

            /// <summary>
            /// Sorts by trust name in the current culture, ignoring case; the type parameter is not
            /// used.
            /// </summary>
            public int Compare(TrustCodeObject x, TrustCodeObject y)
            {
                // A null name sorts before any non-null name, but a null x or y object throws.
                return string.Compare(x.TrustName, y.TrustName, StringComparison.CurrentCultureIgnoreCase);
            }

            #endregion
        }

    }
}
