using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using PrivaVia.Utility;

namespace PrivaVia.Pdf.Common.Configuration {
    /// <summary>
    /// Class that provides access to the PdfApplications in Solution.Config Configuration File PdfApplicationConfiguration Section
    /// </summary>
    public class PdfApplicationConfiguration : ConfigurationSection {

        /// <summary>
        /// Method that returns the PdfApplicationConfiguration Section
        /// </summary>
        /// <returns>PdfApplicationConfiguration</returns>
        public static PdfApplicationConfiguration GetConfig() {
            // GetSection returns null when the section is not declared, so a blank instance is
            // returned and callers get an empty PdfApplications collection instead of null.
            var section = (PdfApplicationConfiguration)ConfigurationManager.GetSection("PdfApplicationConfiguration");
            return section ?? new PdfApplicationConfiguration();
        }

        /// <summary>
        /// Property that returns the PdfApplication for each Application
        /// </summary>
        [ConfigurationProperty("PdfApplications", IsDefaultCollection = false)]
        [ConfigurationCollection(typeof(PdfApplicationCollection), AddItemName = "PdfApplication")]
        public PdfApplicationCollection PdfApplications {
            get { return (PdfApplicationCollection)this["PdfApplications"]; }
        }
    }

    /// <summary>
    /// Collection class for PdfApplication
    /// </summary>
    public class PdfApplicationCollection : ConfigurationElementCollection {

        /// <summary>
        /// Method creates a new PdfApplication
        /// </summary>
        /// <returns>PdfApplication</returns>
        protected override ConfigurationElement CreateNewElement() {
            // Called once for each PdfApplication element while the section is read.
            return new PdfApplication();
        }

        /// <summary>
        /// Method that gets the element key
        /// </summary>
        /// <param name="element">ConfigurationElement</param>
        /// <returns>Element key</returns>
        protected override object GetElementKey(ConfigurationElement element) {
            // The key is ApplicationName, which is optional, so entries are only kept apart when
            // their names differ.
            var application = (PdfApplication)element;
            return application.ApplicationName;
        }
    }

    /// <summary>
    /// Collection class for SecondaryApplication
    /// </summary>
    public class SecondaryApplicationCollection : ConfigurationElementCollection {

        /// <summary>
        /// Method creates a new SecondaryApplication
        /// </summary>
        /// <returns>SecondaryApplication</returns>
        protected override ConfigurationElement CreateNewElement() {
            return new SecondaryApplication();
        }

        /// <summary>
        /// Method that gets the element key
        /// </summary>
        /// <param name="element">ConfigurationElement</param>
        /// <returns>Element key</returns>
        protected override object GetElementKey(ConfigurationElement element) {
            var application = (SecondaryApplication)element;
            // The key combines Name and Order, e.g. Name "A" with Order 2 gives "A:2", so one Name
            // may appear at several orders.
            return string.Format("{0}:{1}", application.Name, application.Order);
        }


        /// <summary>
        /// Ascending by Order; OrderBy is stable, so entries with equal Order keep their
        /// configuration order.
        /// </summary>
        public IEnumerable<SecondaryApplication> GetInOrder() {
            return this.Cast<SecondaryApplication>().OrderBy(app => app.Order);
        }
    }

    /// <summary>
    /// Collection class for PreConverter
    /// </summary>
    public class PreConverterCollection : ConfigurationElementCollection {

        /// <summary>
        /// Method creates a new PreConverter
        /// </summary>
        /// <returns>PreConverter</returns>
        protected override ConfigurationElement CreateNewElement() {
            return new PreConverter();
        }

        /// <summary>
        /// Method that gets the element key
        /// </summary>
        /// <param name="element">ConfigurationElement</param>
        /// <returns>Element key</returns>
        protected override object GetElementKey(ConfigurationElement element) {
            var preConverter = (PreConverter)element;
            // The key is "AssemblyName:TypeName", so one converter type cannot be listed twice,
            // even with different Order values.
            return string.Format("{0}:{1}", preConverter.AssemblyName, preConverter.TypeName);
        }


        /// <summary>
        /// Ascending by Order (default 1); OrderBy is stable, so ties keep their configuration
        /// order.
        /// </summary>
        public IEnumerable<PreConverter> GetInOrder() {
            return this.Cast<PreConverter>().OrderBy(pc => pc.Order);
        }

    }

    /// <summary>
    /// Class that represents a PdfApplication from configuration
    /// </summary>
    [Serializable]
    public class PdfApplication : ConfigurationSection, ISerializable {

        /// <summary>
        /// The parameterless constructor is required because
        /// PdfApplicationCollection.CreateNewElement builds elements with it.
        /// </summary>
        public PdfApplication() {
        }

        /// <summary>
        /// Second applications offered by this application
        /// </summary>
        [ConfigurationProperty("SecondaryApplications", IsDefaultCollection = false)]
        [ConfigurationCollection(typeof(PdfApplicationCollection), AddItemName = "SecondaryApplication")]
        public SecondaryApplicationCollection SecondaryApplications {
            get { return (SecondaryApplicationCollection)this["SecondaryApplications"]; }
        }

        /// <summary>
        /// Section that contains pre conversion converters
        /// </summary>
        [ConfigurationProperty("PreConverters", IsDefaultCollection = false)]
        [ConfigurationCollection(typeof(PreConverterCollection), AddItemName = "PreConverter")]
        public PreConverterCollection PreConverters {
            get { return (PreConverterCollection)this["PreConverters"]; }
        }

        /// <summary>
        /// Gets the application name
        /// </summary>
        [ConfigurationProperty("ApplicationName", IsRequired = false)]
        public string ApplicationName {
            // "as string" yields null when the attribute is absent.
            get { return this["ApplicationName"] as string; }
        }

        /// <summary>
        /// Gets the assmbly name
        /// </summary>
        [ConfigurationProperty("AssemblyName", IsRequired = true)]
        public string AssemblyName {
            get { return this["AssemblyName"] as string; }
        }

        /// <summary>
        /// Gets the type name
        /// </summary>
        [ConfigurationProperty("TypeName", IsRequired = true)]
        public string TypeName {
            get { return this["TypeName"] as string; }
        }

        /// <summary>
        /// Gets the Display name
        /// </summary>
        [ConfigurationProperty("DisplayName", IsRequired = false)]
        public string DisplayName {
            get { return this["DisplayName"] as string; }
        }

        /// <summary>
        /// Gets whether to only save the preview
        /// </summary>
        [ConfigurationProperty("SavePreviewOnly", IsRequired = false, DefaultValue = false)]
        public bool SavePreviewOnly {
            get { return (bool)this["SavePreviewOnly"]; }
        }

        /// <summary>
        /// Gets the timeout
        /// </summary>
        [ConfigurationProperty("Timeout", IsRequired = false, DefaultValue = -2)]
        public int Timeout {
            get {
                // DisableTimeout overrides even an explicit value; int.MaxValue milliseconds is
                // about 24.8 days.
                if (PdfConfiguration.DisableTimeout) return int.MaxValue;
                var timeout = (int)this["Timeout"];
                // -2 means "not set" and is replaced by the shared default in milliseconds, e.g. a
                // 5 minute default gives 300000. Any other value, including other negatives, is
                // returned unchanged.
                if (timeout == -2 /*from .xdt*/) return (int)PdfConfiguration.DefaultNoProgressTimeout.Value.TotalMilliseconds;
                return timeout;
            }
        }

        /// <summary>
        /// Gets the with progress timeout.
        /// </summary>
        [ConfigurationProperty("WithProgressTimeout", IsRequired = false, DefaultValue = -2)]
        public int WithProgressTimeout {
            get {
                if (PdfConfiguration.DisableTimeout) return int.MaxValue;
                var timeout = (int)this["WithProgressTimeout"];
                // Same rules as Timeout, but with the with-progress default.
                if (timeout == -2 /*from .xdt*/) return (int)PdfConfiguration.DefaultWithProgressTimeout.Value.TotalMilliseconds;
                return timeout;
            }
        }

        //Note: Different applications have different limits on the number of PDF pages they can be converted, due to memory constraints
        [ConfigurationProperty("MaxPdfPages", IsRequired = false, DefaultValue = 500)]
        public int MaxPdfPages {
            // Falls back to 500 pages when the attribute is absent.
            get { return (int)this["MaxPdfPages"]; }
        }

        /// <summary>
        /// Validity of the element
        /// </summary>
        /// <returns>TRUE if valid FALSE otherwise</returns>
        public bool IsValid() {
            // Check for empty
            return !(string.IsNullOrEmpty(AssemblyName) || string.IsNullOrEmpty(TypeName));
        }

        /// <summary>
        /// Gets the converter type
        /// </summary>
        public Type ConverterType {
            // Resolved again on every access; the result is not cached.
            get { return CommonUtils.GetReflectionOnlyType(AssemblyName, TypeName); }
        }

        #region Serialization

        /// <summary>
        /// Method that gets the object data for serialization
        /// </summary>
        /// <param name="info">Serialization Info</param>
        /// <param name="context">Streaming Context</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context) {
            // Only the element's XML text is stored in the serialization info, under the name
            // "xml".
            var sb = new System.Text.StringBuilder();
            using (var xmlWriter = XmlWriter.Create(sb)) {
                xmlWriter.WriteStartDocument();
                // The wrapper element is what the deserializing constructor lands on after
                // MoveToContent.
                xmlWriter.WriteStartElement("PdfApplication");
                // PreSerialize must run before SerializeElement, matching PostDeserialize after
                // DeserializeElement on the reading side.
                this.PreSerialize(xmlWriter);
                this.SerializeElement(xmlWriter, false);
                xmlWriter.WriteEndElement();
            }
            info.AddValue("xml", sb.ToString());
        }

        /// <summary>
        /// ISerializable deserialization constructor; it must mirror GetObjectData.
        /// </summary>
        protected PdfApplication(SerializationInfo info, StreamingContext context) {
            var xml = info.GetString("xml");
            var xmlReader = XmlReader.Create(new StringReader(xml));
            // MoveToContent skips the XML declaration written by WriteStartDocument and positions
            // on the PdfApplication element.
            xmlReader.MoveToContent();
            this.DeserializeElement(xmlReader, false);
            this.PostDeserialize();
        }
        #endregion

    }

    /// <summary>
    /// A configuration section that contains the configuration for a PreConverter
    /// </summary>
    public class PreConverter : ConfigurationElement {

        /// <summary>
        /// Gets the assmbly name
        /// </summary>
        [ConfigurationProperty("AssemblyName", IsRequired = true)]
        public string AssemblyName {
            get { return this["AssemblyName"] as string; }
        }

        /// <summary>
        /// Gets the type name
        /// </summary>
        [ConfigurationProperty("TypeName", IsRequired = true)]
        public string TypeName {
            get { return this["TypeName"] as string; }
        }

        /// <summary>
        /// Gets the timeout
        /// </summary>
        [ConfigurationProperty("Timeout", IsRequired = false, DefaultValue = 10000)]
        public int Timeout {
            get {
                if (PdfConfiguration.DisableTimeout) return int.MaxValue;
                // DisableTimeout overrides the value; otherwise the default is 10000 ms.
                return (int)this["Timeout"];
            }
        }

        /// <summary>
        /// Gets the order that the converters should be processed in
        /// </summary>
        [ConfigurationProperty("Order", IsRequired = false, DefaultValue = 1)]
        public int Order {
            // Defaults to 1, so converters without an Order all tie and keep their configuration
            // order.
            get { return (int)this["Order"]; }

        }

        /// <summary>
        /// Returns the type given the various configuration setting
        /// </summary>
        public Type PreConverterType {
            get { return CommonUtils.GetReflectionOnlyType(AssemblyName, TypeName); }
        }

    }
}
