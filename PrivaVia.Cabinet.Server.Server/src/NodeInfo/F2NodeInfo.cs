/*
 * Stores a note attached to a node, optionally tied to one document id, with its type, source,
 * timestamp and localized description. The description is kept in two forms: as a
 * LazyLocalizedString, and as its XML serialization, which is stored in the Description column.
 * The public constructor fills both forms. Rows built through the parameterless constructor carry
 * only the serialized text until a handler deserializes it. Instances order by creation date and
 * convert to a DTO that carries the description as a plain string.
 */
using System;
using PrivaVia.Comparison;
using PrivaVia.Database.Generic;
using PrivaVia.Functional;
using PrivaVia.Log;
using PrivaVia.Product.F2.Common;
using PrivaVia.Localization;
using PrivaVia.Cabinet.Server.Server.Localization;

namespace PrivaVia.Cabinet.Server.Server.NodeInfo
{
    public sealed class F2NodeInfo : IComparable<F2NodeInfo>
    {
    [Mapping(Field.PrimaryKey, ColumnName = "Id", PrimaryKeyAutoIncrement = true)]
    public long Id { get; set; }

    public long NodeId { get; set; }

    public int? DocId { get; set; }

    public NodeInfoTypes NodeInfoType { get; set; }

    public string InfoFrom { get; set; }

    public DateTime? CreatedDate { get; set; }

    /// <summary>
    /// Mapped as a simple field, while SerializedDescription owns the "Description" column, so
    /// after a database read this stays empty until the handler's read hooks rebuild it.
    /// </summary>
    [Mapping(Field.Simple)]
        public LazyLocalizedString Description { get; set; }

        [Mapping(ColumnName = "Description")]
        public string SerializedDescription { get; set; }

        [Obsolete("For GenericHandler only!")]
        public F2NodeInfo()
        {
        }

        public F2NodeInfo(
            long nodeId,
            int? docId,
            NodeInfoTypes nodeInfoType,
            string infoFrom,
            LazyLocalizedString description,
            DateTime? createdDate = null)
        {
            NodeId = nodeId;
            DocId = docId;
            NodeInfoType = nodeInfoType;
            InfoFrom = infoFrom ?? throw new ArgumentNullException(nameof(infoFrom));
            Description = description ?? throw new ArgumentNullException(nameof(description));
            // Serializing here lets an insert or update write SerializedDescription straight away.
            SerializedDescription = LazyLocalizedStringXmlSerializer.Serialize(Description);

            // With no date supplied, the local time at construction is used.
            CreatedDate = createdDate ?? DateTime.Now;
        }


        /// <summary>
        /// Ordering uses CreatedDate alone; id, node, type and text take no part.
        /// </summary>
        public int CompareTo(F2NodeInfo other)
        {
            return CreatedDate.CompareTo(other.CreatedDate);
        }

        /// <summary>
        /// The description reaches the DTO through LazyLocalizedString's explicit string
        /// conversion.
        /// </summary>
        public NodeInfoDTO ToDTO() =>
            new NodeInfoDTO(
                Id,
                NodeId,
                DocId,
                NodeInfoType,
                InfoFrom,
                CreatedDate,
                description: (string)this.Description);
    }
}
