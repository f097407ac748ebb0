/*
 * Stores a progress code as a database row in the ProgressCode relation, with a deadline pair, an
 * active flag and an optional external id. Equality compares every stored field. GetIdentifier
 * picks the first key that is present, in this order: Id, then ExternalId, then a hash of Code and
 * CreationDate. ToString shows the code. The exception type reports a clash on external id through
 * a localized message.
 */
using System;
using PrivaVia.Database.Generic;
using static PrivaVia.Database.Utility;
using PrivaVia.ErrorHandling;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.ProgressCodes
{
	[Serializable]
	[Relation("ProgressCode")]
	public class ProgressCode : ICollectionViewItemIdentifier
	{
		/// <summary>
		/// The database fills this auto-increment key when the row is inserted; it can be null
		/// before that.
		/// </summary>
		[Mapping(Field.PrimaryKey, ColumnName="id", PrimaryKeyAutoIncrement = true)]
		public long? Id { get; set; }

		public DateTime CreationDate { get; set; }

		public string Code { get; set; }

		public string Description { get; set; }

		public int FinalDeadline { get; set; }

		public int WarningDeadline { get; set; }

		public bool Active { get; set; }

		public string ExternalId { get; set; }

		/// <summary>
		/// Not mapped to a column. True only for a present Id of zero or less; a null Id gives
		/// false.
		/// </summary>
		[Mapping(Field.Ignored)]
		public bool Undefined => Id.HasValue && Id.Value <= 0;

		#region Overrides

        /// <summary>
        /// Code and Description treat null and "" as equal, but ExternalId is compared directly, so
        /// null and "" differ there.
        /// </summary>
        public override bool Equals(object other) =>
            other is ProgressCode otherObj &&
            Id == otherObj.Id &&
            CreationDate == otherObj.CreationDate &&
            (Code ?? "") == (otherObj.Code ?? "") &&
            (Description ?? "") == (otherObj.Description ?? "") &&
            FinalDeadline == otherObj.FinalDeadline &&
            WarningDeadline == otherObj.WarningDeadline &&
            Active == otherObj.Active &&
            ExternalId == otherObj.ExternalId;


        public override int GetHashCode() => base.GetHashCode();

		#endregion

		#region Interface ICollectionViewItemIdentifier

		public bool AreEqual(ICollectionViewItemIdentifier obj) => Equals(obj);

		/// <summary>
		/// Get the identifier for this obj. Identifiers are not always unique if the object is not mapped to the database
		/// and uses this functionality to detected duplicates. 
		/// </summary>
		public int GetIdentifier()
		{
			// Id first: with Id 7, the result is the hash of 7 whatever the other fields hold.
			// Without an Id, a non-empty ExternalId is used. Otherwise Code and CreationDate
			// together are hashed, and two unsaved codes with the same pair then get the same
			// identifier.
			if (Id.HasValue) return Id.GetHashCode();
			if (!string.IsNullOrEmpty(ExternalId)) return ExternalId.GetHashCode();
			return HashCodeHelper.CalculateHash(new object[] { Code, CreationDate });
		}

		#endregion

		public override string ToString() => Code;
	}

	public class ProgressCodeDuplicateExternalIdException : ValidationException
	{
        protected static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

		public string ExternalId { get; set; }

		/// <summary>
		/// The message is built each time it is read, with ExternalId put in the {0} slot of the
		/// localized text.
		/// </summary>
		public override string Message => _("A progress code with the external id '{0}' already exists.", ExternalId);

		[Obsolete("For serialization only")]
		public ProgressCodeDuplicateExternalIdException() { }

		/// <summary>
		/// Sets only ExternalId; the message comes from the Message override.
		/// </summary>
		public ProgressCodeDuplicateExternalIdException(string externalId)
		{
			ExternalId = externalId;
		}
	}
}
