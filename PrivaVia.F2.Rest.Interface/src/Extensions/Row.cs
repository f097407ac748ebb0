using System;
using System.Xml.Serialization;

namespace PrivaVia.F2.Rest.Interface.Extensions
{
    /// <summary>
    /// A row of a list: its fields, and the id that update, replace and delete actions name.
    /// </summary>
    [XmlRoot("Row", Namespace = "http://privavia.com/casefile/schema/")]
    public class Row : FieldSet
    {
        public Guid Id { get; set; }
    }

    /// <summary>
    /// The fields of a row to append, update or replace; Id names the row for update and replace.
    /// </summary>
    public class RowArgs : RecordArgs
    {
        public Guid? Id { get; set; }
    }
}
