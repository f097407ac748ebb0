/*
 * Maps one row of the RelatedCase table: an auto-incremented key, two case node ids and a relation
 * kind. The row has a direction. The handler reads it from either end, and the service stores a
 * child link as a parent link with the two ids swapped.
 */
using PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server.RelatedCase
{
    [Relation("RelatedCase")]
    public class RelatedCase
    {
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public long Id { get; set; }

        /// <summary>
        /// The property names differ from the columns, so raw SQL must use CaseNodeId and
        /// RelatedCaseNodeId, as the handler's queries do.
        /// </summary>
        [Mapping(ColumnName = "CaseNodeId")]
        public long CaseId { get; set; }

        [Mapping(ColumnName = "RelatedCaseNodeId")]
        public long RelatedCaseId { get; set; }

        public Relations Relation { get; set; }

        public RelatedCase()
        {
        }

        public RelatedCase(long caseId, long relatedCaseId, Relations relation)
        {
            CaseId = caseId;
            RelatedCaseId = relatedCaseId;
            Relation = relation;
        }

        /// <summary>
        /// This overload carries an existing Id, which lets an update target the stored row.
        /// </summary>
        public RelatedCase(long id, long caseId, long relatedCaseId, Relations relation)
        {
            Id = id;
            CaseId = caseId;
            RelatedCaseId = relatedCaseId;
            Relation = relation;
        }
    }
}
