using PrivaVia.Database.Generic;
using System;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// One row per dossier and document pair, recording whether it is unread and when it was first
    /// read.
    /// </summary>
    [Relation("F2DossierUnread")]
    public class DossierUnread : GenericBase
    {
        /// <summary>
        /// PK, AutoIncrement
        /// </summary>
        [NonUIProperty]
        [Mapping(Field.PrimaryKey, ColumnName = "id", PrimaryKeyAutoIncrement = true)]
        public int Id { get; set; }

        public long DossierId { get; set; }
        public int DocId { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime? FirstReadDate { get; set; }
        public bool Unread { get; set; }

        public DossierUnread()
        {
            // Local time, not UTC, matching the time SetUnread uses.
            this.CreatedDate = DateTime.Now;
        }

        /// <summary>
        /// Any status other than Read or Unread leaves the record unchanged.
        /// </summary>
        public void SetUnread(UnreadStatus status)
        {
            if (status == UnreadStatus.Read)
            {
                this.Unread = false;
                // FirstReadDate is set once and kept through later unread and read cycles.
                if (!this.FirstReadDate.HasValue)
                    this.FirstReadDate = DateTime.Now;
            }
            else if (status == UnreadStatus.Unread)
            {
                this.Unread = true;
            }
        }

    }

}
