using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.Party;

namespace PrivaVia.Cabinet.Server.Server.Party
{
	[Relation("PartyRelation")]
	public class PartyRelation
	{
		/// <summary>
		/// Marked as an auto-increment primary key, so Id is normally generated on insert rather
		/// than chosen by the caller.
		/// </summary>
		[Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
		public long Id { get; protected set; }
		public int FromDocId { get; protected set; }
        /// <summary>
        /// Nullable, so a target can be held by ToPersonalNumber alone.
        /// </summary>
        public int? ToDocId { get; protected set; }
        public string ToPersonalNumber { get; protected set; }
		public PartyRelationType Relation { get; protected set; }
	    public string DisplayTitle { get; protected set; }

        /// <summary>
        /// Parameterless constructor for the generic mapping layer, which fills the protected
        /// setters.
        /// </summary>
        public PartyRelation() { }
	    public PartyRelation(int fromDocId, int? toDocId, string toPersonalNumber, PartyRelationType relation, string displayTitle)
	    {
            FromDocId = fromDocId;
            ToDocId = toDocId;
            ToPersonalNumber = toPersonalNumber;

	        Relation = relation;
            // Stored as "" instead of null, so readers need no null check.
            DisplayTitle = displayTitle ?? "";
	    }

        public void SetId(long id)
        {
            Id = id;
        }

        public void SetToDocId(int? docId)
        {
            ToDocId = docId;
        }

        public void SetToPersonalNumber(string toPersonalNumber)
        {
            ToPersonalNumber = toPersonalNumber;
        }
	}
}
