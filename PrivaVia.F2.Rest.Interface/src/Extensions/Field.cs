/*
 * A named field whose value is any object. XmlInclude lets the serializer write a SetValue as the
 * value, and a null value is written as a nil element. The copy constructor shares the source's
 * Value object rather than cloning it. The two-argument constructor rejects a null or empty name.
 */
using PrivaVia.F2.Rest.Interface.Utilities;
using System;
using System.Xml;
using System.Xml.Serialization;

namespace PrivaVia.F2.Rest.Interface.Extensions
{
    [XmlInclude(typeof(SetValue))]
    public class Field
    {
        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }

        [XmlElement(IsNullable = true)]
        public object Value { get; set; }

        public Field()
        { }

        public Field(Field src)
        {
            if (src == null)
                throw new ArgumentNullException(nameof(src));

            Name = src.Name;
            Value = src.Value;
        }

        public Field(string name, object value)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException(nameof(name));

            Name = name;
            Value = value;
        }
    }
}
