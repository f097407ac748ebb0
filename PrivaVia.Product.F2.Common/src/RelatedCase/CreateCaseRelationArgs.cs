/*
 * Request payload for relating one case to another with a RelationType from RelatedCaseDTO.
 */
using PrivaVia.Product.F2.Common.RelatedCase;

namespace PrivaVia.Product.F2.Common.RelatedCase
{
	public class CreateCaseRelationArgs
	{
		public long CaseId { get; set; }
		public long RelatedCaseId { get; set; }
		public RelatedCaseDTO.RelationType Relation { get; set; }

        public CreateCaseRelationArgs() {}
        /// <summary>
        /// Arguments come in the same order as the properties: case, related case, relation.
        /// </summary>
        public CreateCaseRelationArgs(long caseId, long relatedCaseId, RelatedCaseDTO.RelationType relation)
        {
	        CaseId = caseId;
	        RelatedCaseId = relatedCaseId;
	        Relation = relation;
        }
	}
}
