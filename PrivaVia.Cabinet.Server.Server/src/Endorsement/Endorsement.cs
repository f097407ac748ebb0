/*
 * Holds one remark attached to a node, mapped to the "Endorsement" relation through mapping
 * attributes. Stored columns keep the creator, last updater and seen-by user ids and times.
 * Derived columns are filled by SQL subqueries that look up user titles and the parent node's
 * type. EndorsementTypes is not mapped, so it stays empty unless code sets it. ToDTO copies the
 * record into its transport form.
 */
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Endorsements;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.Endorsement
{
    [Relation("Endorsement")]
    public class Endorsement
    {
        /// <summary>
        /// An Id of 0 means the record is not stored yet, and EndorsementHandler.Save uses that to
        /// choose create over update.
        /// </summary>
        [Mapping(ColumnName = "Id", PrimaryKeyAutoIncrement = true)]
        public long Id { get; set; }
        public long NodeId { get; set; }
        public string Description { get; set; }
        public DateTime CreatedDate { get; set; }
        public int CreatedBy { get; set; }
        public DateTime LastUpdated { get; set; }
        public int LastUpdatedBy { get; set; }
        public DateTime? SeenDate { get; set; }
        public int? SeenBy { get; set; }

        [Mapping(Field.Derived, Sql = "SELECT docTitle from [user] where userId=CreatedBy")]
        public string CreatedByUserName { get; set; }
        /// <summary>
        /// Unlike the other two name lookups, this one falls back to an empty string when no user
        /// row matches LastUpdatedBy.
        /// </summary>
        [Mapping(Field.Derived, Sql = "isnull((select docTitle from [user] where userId=LastUpdatedBy), '')")]
        public string LastUpdatedByUserName { get; set; }
        [Mapping(Field.Derived, Sql = "SELECT docTitle from [user] where userId=SeenBy")]
        public string SeenByUserName { get; set; }
        [Mapping(Field.Ignored)]
        public List<EndorsementType> EndorsementTypes { get; set; }
        /// <summary>
        /// Depends on SeenDate alone, so setting SeenBy without SeenDate does not count as seen.
        /// </summary>
        [Mapping(Field.Ignored)]
        public bool IsMarkedAsSeen
        {
            get
            {
                return this.SeenDate != null;
            }
        }

        [Mapping(Field.Derived, Sql = "select nodeType from node where id = NodeId")]
        public NodeTypes ParentNodeType { get; set; }

        public Endorsement()
        {
            // Starting with an empty list keeps ToDTO's Select from failing on a freshly built
            // object.
            this.EndorsementTypes = new List<EndorsementType>();
        }

        /// <summary>
        /// Uses local time at full precision, unlike the handler's audit stamps, which are cut to
        /// whole seconds. It only changes this object, so the change is kept only after it is
        /// saved.
        /// </summary>
        public void MarkAsSeen(int seenBy)
        {
            this.SeenDate = DateTime.Now;
            this.SeenBy = seenBy;
        }

        /// <summary>
        /// ParentNodeType and IsMarkedAsSeen are not copied. Each endorsement type is converted
        /// through its own ToDTO.
        /// </summary>
        public EndorsementDTO ToDTO()
        {
            return new EndorsementDTO
            {
                Id = this.Id,
                NodeId = this.NodeId,
                Description = this.Description,
                CreatedDate = this.CreatedDate,
                CreatedBy = CreatedBy,
                CreatedByUserName = this.CreatedByUserName,
                LastUpdated = this.LastUpdated,
                LastUpdatedBy = this.LastUpdatedBy,
                LastUpdatedByUserName = this.LastUpdatedByUserName,
                SeenDate = this.SeenDate,
                SeenBy = this.SeenBy,
                SeenByUserName = this.SeenByUserName,
                EndorsementTypes = this.EndorsementTypes.Select(t => t.ToDTO()).ToList()
            };
        }
    }
}
