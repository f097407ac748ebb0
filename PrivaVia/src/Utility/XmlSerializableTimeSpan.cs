using System;
using System.Xml;
using System.Xml.Serialization;

namespace PrivaVia.Utility
{
    /// <summary>
    /// A TimeSpan that XmlSerializer writes as an xs:duration text (it cannot write TimeSpan).
    /// </summary>
    [Serializable]
    public class XmlSerializableTimeSpan
    {
        [XmlIgnore]
        public TimeSpan Value { get; set; }

        [XmlText]
        public string Duration
        {
            get => XmlConvert.ToString(Value);
            set => Value = XmlConvert.ToTimeSpan(value);
        }
    }
}
