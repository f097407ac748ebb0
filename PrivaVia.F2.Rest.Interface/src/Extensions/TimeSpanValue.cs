/*
 * Wraps a TimeSpan so that it serializes as XML Schema duration text; for example, 90 minutes
 * becomes PT1H30M. Setting Text parses it through XmlConvert and stores both the text and Value.
 * The TimeSpan constructor goes the other way, formatting the text from the value.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace PrivaVia.F2.Rest.Interface.Extensions
{
    [XmlType(TypeName = "duration", Namespace = "http://www.w3.org/2001/XMLSchema")]
    public class TimeSpanValue
    {
        [XmlIgnore]
        private string _Text;

        [XmlText]
        public string Text
        {
            get
            {
                return this._Text;
            }
            set
            {
                // Value is assigned before _Text, so a failed parse leaves both unchanged. A
                // FormatException passes through as is, while any other parse error is wrapped in
                // a FormatException naming the rejected text.
                try
                {
                    this.Value = XmlConvert.ToTimeSpan(value);
                    this._Text = value;
                }
                catch (Exception ex) when (!(ex is FormatException))
                {
                    throw new FormatException("The value '" + value + "' is not a valid timespan value.", ex);
                }
            }
        }

        [XmlIgnore]
        public TimeSpan Value { get; protected set; }

        public TimeSpanValue(TimeSpan t)
        {
            Value = t;
            _Text = XmlConvert.ToString(t);
        }

        public TimeSpanValue() { }
    }
}
