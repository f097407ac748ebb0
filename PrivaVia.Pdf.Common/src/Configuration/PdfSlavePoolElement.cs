/*
 * Defines one named pool in the configuration file, with its process limit, flags, working-set
 * size, process priority and the engine entries nested inside it. Through ISerializable, the
 * element is written out as an XML string stored under the "xml" key. The protected constructor
 * reads that string back into a new element, so the same configuration can be rebuilt after
 * serialization.
 */
using System;
using System.Text;
using System.Configuration;
using System.Xml;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization;

namespace PrivaVia.Pdf.Common.Configuration
{
    [Serializable]
    public class PdfSlavePoolElement : ConfigurationElement, ISerializable
    {
        #region Constructors

        public PdfSlavePoolElement()
        { }
        #endregion

        #region Properties

        /// <summary>
        /// The name is the collection key, so two pools with the same name clash in the enclosing
        /// collection.
        /// </summary>
        [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
        public string Name
        {
            get { return (string)this["name"]; }
            set { this["name"] = value; }
        }

        /// <summary>
        /// Values outside 1 to 100 fail validation when set or loaded.
        /// </summary>
        [ConfigurationProperty("maxProcesses", DefaultValue = 1, IsRequired = true)]
        [IntegerValidator(MinValue = 1, MaxValue = 100)]
        public int MaxProcesses
        {
            get { return (int)this["maxProcesses"]; }
            set { this["maxProcesses"] = value; }
        }

        [ConfigurationProperty("isDefault", DefaultValue = false, IsRequired = false)]
        public bool IsDefault
        {
            get { return (bool)this["isDefault"]; }
            set { this["isDefault"] = value; }
        }

        [ConfigurationProperty("is64Bit", DefaultValue = false, IsRequired = false)]
        public bool Is64Bit
        {
            get { return (bool)this["is64Bit"]; }
            set { this["is64Bit"] = value; }
        }

        [ConfigurationProperty("maxWorkingSetSize", DefaultValue = 0, IsRequired = false)]
        public int MaxWorkingSetSize
        {
            get { return (int)this["maxWorkingSetSize"]; }
            set { this["maxWorkingSetSize"] = value; }
        }

        /// <summary>
        /// When the attribute is absent, the priority is Idle.
        /// </summary>
        [ConfigurationProperty("processPriority", DefaultValue = ProcessPriorityClass.Idle, IsRequired = false)]
        public ProcessPriorityClass ProcessPriority
        {
            get { return (ProcessPriorityClass)this["processPriority"]; }
            set { this["processPriority"] = value; }
        }

        [ConfigurationProperty("desktopIsolation", DefaultValue = false, IsRequired = false)]
        public bool DesktopIsolation
        {
            get { return (bool)this["desktopIsolation"]; }
            set { this["desktopIsolation"] = value; }
        }

        /// <summary>
        /// With an empty name and IsDefaultCollection, engine entries sit directly inside the pool
        /// element, with no wrapper element.
        /// </summary>
        [ConfigurationProperty("", IsDefaultCollection = true)]
        public PdfEnginesCollection Engines
        {
            get { return (PdfEnginesCollection)this[""]; }
        }

        #endregion

        #region Serialization

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The XML is built in memory so it can travel as a single string value.
            StringBuilder sb = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(sb))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("pool");
                this.PreSerialize(writer);
                // On Windows NT, SerializeElement writes attributes and nested engines. The other
                // branch writes only properties that are not elements, so the Engines collection
                // is left out there.
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                    this.SerializeElement(writer, false);
                else // Mono serializes elements only while saving a configuration file: the attributes are written here.
                    foreach (ConfigurationProperty property in this.Properties)
                        if (!(this[property] is ConfigurationElement))
                            writer.WriteAttributeString(property.Name, property.Converter.ConvertToInvariantString(this[property]));
                writer.WriteEndElement();
            }
            // The key "xml" must match the one read in the deserializing constructor.
            info.AddValue("xml", sb.ToString());
        }

        protected PdfSlavePoolElement(SerializationInfo info, StreamingContext context)
            : base()
        {
            string xml = info.GetString("xml");
            XmlReader reader = XmlReader.Create(new StringReader(xml));
            // MoveToContent skips the XML declaration and lands on the "pool" element, which
            // DeserializeElement expects as its start.
            reader.MoveToContent();
            this.DeserializeElement(reader, false);
            this.PostDeserialize();

        }
        #endregion
    }
}
