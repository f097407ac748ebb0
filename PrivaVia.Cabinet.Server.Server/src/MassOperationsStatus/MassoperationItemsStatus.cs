/*
 * Maps one row of the MassoperationItemsStatus table: the outcome of a single item inside a mass
 * operation, linked to its parent by MassoperationId.
 */
using System;
using System.Web;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.MassOperationsStatus;

namespace PrivaVia.Cabinet.Server.Server.MassOperationsStatus
{
    [Relation("MassoperationItemsStatus")]
    public class MassoperationItemsStatus
    {
        [Mapping(Field.PrimaryKey, ColumnName = "id", PrimaryKeyAutoIncrement = true)]
        public long Id { get; set; }

        public long MassoperationId { get; set; }

        public MassOperationItemStatusDTO.ItemTypes ItemType { get; set; }

        /// <summary>
        /// The enum state is stored in the ItemStatusEnum column. The ItemStatus column instead
        /// holds the OperationStatus text below.
        /// </summary>
        [Mapping(ColumnName ="ItemStatusEnum")]
        public MassOperationItemStatusDTO.ItemState? ItemStatus { get; set; }

        public long? ItemDBId { get; set; }

        public Guid? ItemDBGuid { get; set; }

        public string ItemTitle { get; set; }

        /// <summary>
        /// Stored in the ItemId column. When it is null, a case number found from ItemDBId is shown
        /// in its place.
        /// </summary>
        [Mapping(ColumnName = "ItemId")]
        public long? DisplayId { get; set; }

        [Mapping(ColumnName = "ItemStatus")]
        public string OperationStatus { get; set; }

        public string WarningMessage { get; set; }

        /// <summary>
        /// Together with ReplayArgsTypeInfo, this holds a serialized replay argument object. A
        /// non-null value is what marks the row as replayable.
        /// </summary>
        public string ReplayArgsXml { get; set; }

        public string ReplayArgsTypeInfo { get; set; }
    }
}
