/*
 * Maps one row of the EndorsementType relation, which links an endorsement to an enum type item
 * chosen as its remark.
 */
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.Endorsements;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.Endorsement
{
    [Relation("EndorsementType")]
    public class EndorsementType
    {
        /// <summary>
        /// The Id auto-increments on insert.
        /// </summary>
        [Mapping(Field.PrimaryKey, ColumnName = "Id", PrimaryKeyAutoIncrement = true)]
        public long Id { get; set; }
        public long EndorsementId { get; set; }
        public int EnumTypeItemId { get; set; }
        /// <summary>
        /// Title is filled by the SQL from EnumTypeItems, and ToDTO does not carry it.
        /// </summary>
        [Mapping(Field.Derived, Sql = "select Title from EnumTypeItems where Id = EndorsementType.EnumTypeItemId")]
        public string Title { get; set; }

        public EndorsementType()
        { }

        public EndorsementType(long id, long endorsementId, int enumTypeItemId)
        {
            this.Id = id;
            this.EndorsementId = endorsementId;
            this.EnumTypeItemId = enumTypeItemId;
        }

        public EndorsementTypeDTO ToDTO()
        {
            return new EndorsementTypeDTO(this.Id, this.EndorsementId, this.EnumTypeItemId);
        }
    }
}
