/*
 * Request payload for changing an existing case relation, identified by Id, to a new related case
 * and relation type.
 */
namespace PrivaVia.Product.F2.Common.RelatedCase
{
	public class UpdateCaseRelationArgs
	{
		public long Id { get; set; }
		public long SelfCaseId { get; set; }
		public long NewRelatedCaseId { get; set; }
		public RelatedCaseDTO.RelationType NewRelation { get; set; }

        public UpdateCaseRelationArgs() {}
		/// <summary>
		/// Parameter order differs from property order: selfCaseId comes last.
		/// </summary>
		public UpdateCaseRelationArgs(long id, long newRelatedCaseId, RelatedCaseDTO.RelationType newRelation, long selfCaseId)
		{
            Id = id;
            NewRelatedCaseId = newRelatedCaseId;
            NewRelation = newRelation;
            SelfCaseId = selfCaseId;
		}
	}
}
