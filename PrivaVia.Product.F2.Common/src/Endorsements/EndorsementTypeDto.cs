/*
 * Links one endorsement, by its id, to one enum type item id; the three-argument constructor sets
 * Id, EndorsementId and EnumTypeItemId in that order.
 */
using System;

namespace PrivaVia.Product.F2.Common.Endorsements
{
    [Serializable]
    public class EndorsementTypeDTO
    {
        public long Id { get; set; }

        public long EndorsementId { get; set; }

        public int EnumTypeItemId { get; set; }

        public EndorsementTypeDTO()
        {
        }

        public EndorsementTypeDTO(long id, long endorsmentId, int enumTypeItemId)
        {
            this.Id = id;
            this.EndorsementId = endorsmentId;
            this.EnumTypeItemId = enumTypeItemId;
        }
    }
}
