/*
 * Field list sent when creating or updating a record. It is built either empty or from an existing
 * Record, in which case each source field is copied into a new Field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace PrivaVia.F2.Rest.Interface.Extensions
{
    public class RecordArgs
    {
        public RecordArgs()
        {
            this.Fields = new List<Field>();
        }

        public RecordArgs(Record src)
        {
            // A null src, or a src whose Fields is null, throws here rather than producing an
            // empty list.
            this.Fields = src.Fields.Select(f => new Field(f)).ToList();
        }

        [XmlArray("Fields")]
        [XmlArrayItem("Field")]
        public List<Field> Fields { get; set; }

        /// <summary>
        /// Updates or adds by exact name: the first field with that name gets the new value,
        /// otherwise a new field is appended. A null or empty name throws ArgumentNullException.
        /// </summary>
        public void SetField(string name, object value)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException(nameof(name));

            Field field = this.Fields.FirstOrDefault(f => f.Name == name);
            if (field == null)
            {
                field = new Field(name, value);
                this.Fields.Add(field);
            }
            else
            {
                field.Value = value;
            }
        }
    }
}
