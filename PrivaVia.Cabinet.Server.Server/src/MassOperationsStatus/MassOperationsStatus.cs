/*
 * Maps one row of the MassOperationsStatus table, the overall progress record of a mass or batch
 * operation.
 */
using System;
using System.Web;
using PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server.MassOperationsStatus
{
    [Relation("MassOperationsStatus")]
    public class MassOperationsStatus
    {
        /// <summary>
        /// The database generates the key on insert.
        /// </summary>
        [Mapping(Field.PrimaryKey, ColumnName = "id", PrimaryKeyAutoIncrement = true)]
        public long Id { get; set; }

        public DateTime StartTime { get; set; }

        /// <summary>
        /// Null means the operation has not finished. The service checks HasValue to decide whether
        /// it is done.
        /// </summary>
        public DateTime? EndTime { get; set; }

        public string Status { get; set; }

        public string Title { get; set; }

        public int ItemNumber { get; set; }

        public int ItemsCount { get; set; }

        public long StaffId { get; set; }

        public long? LogonStaffId { get; set; }

        /// <summary>
        /// Nullable; the service reports null as not failed.
        /// </summary>
        public bool? Failed { get; set; }

        public string Result { get; set; }

        /// <summary>
        /// Compared with ItemsCount to set Failed and Result after each replayed success.
        /// </summary>
        public int ItemsSucceeded { get; set; }

        public string FatalErrorText { get; set; }

        public bool IsBatchOperation { get; set; }

        public long BatchSize { get; set; }

        public long TotalItems { get; set; }
    }
}
