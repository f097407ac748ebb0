/*
 * A database row, bound through the Relation and Mapping attributes, holding generic typed slots
 * of extension search values together with a node id: nullable bool, int, string and DateTime
 * columns numbered from 1. Which slot holds which process column is set outside this class, by a
 * field reference that pairs a type with a number.
 */
using System;
using PrivaVia.Database.Generic;

namespace PrivaVia.Product.F2.Common
{
    [Relation("ExtensionSearchData")]
    public class ExtensionSearchData
    {
        /// <summary>
        /// This equals the count of Text columns; the Bool, Int and DateTime groups have five
        /// columns each.
        /// </summary>
        public static readonly int NumberOfSearchDataColumns = 10;

        [Mapping(Field.PrimaryKey)]
        public long Id { get; set; }
        public long NodeId { get; set; }
        /// <summary>
        /// Every slot is nullable, so a slot that no mapping uses can be stored as null.
        /// </summary>
        public bool? Bool1 { get; set; }
        public bool? Bool2 { get; set; }
        public bool? Bool3 { get; set; }
        public bool? Bool4 { get; set; }
        public bool? Bool5 { get; set; }
        public int? Int1 { get; set; }
        public int? Int2 { get; set; }
        public int? Int3 { get; set; }
        public int? Int4 { get; set; }
        public int? Int5 { get; set; }
        public string Text1 { get; set; }
        public string Text2 { get; set; }
        public string Text3 { get; set; }
        public string Text4 { get; set; }
        public string Text5 { get; set; }
        public string Text6 { get; set; }
        public string Text7 { get; set; }
        public string Text8 { get; set; }
        public string Text9 { get; set; }
        public string Text10 { get; set; }
        public DateTime? DateTime1 { get; set; }
        public DateTime? DateTime2 { get; set; }
        public DateTime? DateTime3 { get; set; }
        public DateTime? DateTime4 { get; set; }
        public DateTime? DateTime5 { get; set; }
    }
}
