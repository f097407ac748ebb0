/*
 * A stored row that links a requisition to a document and an optional membership, mapped by the
 * generic database layer, with Id assigned by auto-increment.
 */
using PrivaVia.Database.Generic;
using PrivaVia.StringUtility;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.Requisition
{
    [Relation("RequisitionContributors")]
    public class Contributor
    {
        /// <summary>
        /// Zero until the row is created; ContributorHandler.Save uses zero to choose an insert
        /// over an update.
        /// </summary>
        [Mapping(Field.PrimaryKey, ColumnName = "id", PrimaryKeyAutoIncrement = true)]
        public long Id { get; protected set; }
        public long Requisition_Id { get; protected set; }
        
        public int DocId { get; protected set; }
        public int? MembershipId { get; protected set; }

        public Contributor() { }
        public Contributor(long requisitionId, int docId, int? membershipId)
        {
            Requisition_Id = requisitionId;
            DocId = docId;
            MembershipId = membershipId;
        }
    }
}
