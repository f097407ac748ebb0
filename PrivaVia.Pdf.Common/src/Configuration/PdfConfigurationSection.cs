/*
 * Maps a custom configuration section that lists named PDF worker pools, plus engine elements
 * whose type attribute is loaded as a reflection-only Type. When the section is missing, GetConfig
 * builds one pool named "default". A section that was read from config must mark exactly one pool
 * as default, or loading fails. Before parsing, the section replaces its pool collection with an
 * empty one so parsed pools are not mixed with the built-in default pool.
 */
using System;
using System.Configuration;
using PrivaVia.Windows.Configuration;
using PrivaVia.Utility;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace PrivaVia.Pdf.Common.Configuration
{
	/// <summary>
	/// Converts between an assembly-qualified type name string and a Type loaded for reflection
	/// only.
	/// </summary>
	internal class ReflectionOnlyTypeNameConverter : ConfigurationConverterBase
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType == typeof(string);
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			// Returns true for Type itself and for any type derived from it.
			return typeof(Type).IsAssignableFrom(destinationType);
		}

		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
		{
			// Ignores destinationType and always returns the string name; a value that is not a
			// Type fails the cast.
			return ((Type)value).AssemblyQualifiedName;
		}

		public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
		{
			return CommonUtils.GetReflectionOnlyType((string)value);
		}
	}

	public class PdfSlavePoolsConfiguration : ConfigurationSection
	{
        public PdfSlavePoolsConfiguration()
        {}

        public PdfSlavePoolsConfiguration(bool initDefault)
        {
            if (initDefault)
                InitializeDefault();
        }

        /// <summary>
        /// GetSection returns null when no such section exists, and that case falls back to a fresh
        /// default configuration.
        /// </summary>
        public static PdfSlavePoolsConfiguration GetConfig()
        {
            return
                ((PdfSlavePoolsConfiguration) ConfigurationManager.GetSection("PdfSlavePoolsConfiguration")) ??
                new PdfSlavePoolsConfiguration(true);
        }

        public PdfSlavePoolElement Default
        {
            get
            {
                // First throws InvalidOperationException when no pool is marked default;
                // PostDeserialize prevents this for sections loaded from config.
                return PdfSlavePools.First(p => p.IsDefault);
            }
        }

        /// <summary>
        /// With an empty name and IsDefaultCollection, the pool elements sit directly inside the
        /// section element.
        /// </summary>
        [ConfigurationProperty("", IsDefaultCollection = true)]
        public PdfSlavePoolCollection PdfSlavePools
        {
            get
            {
                return (PdfSlavePoolCollection) this[""];
            }
        }

        protected override void DeserializeSection(System.Xml.XmlReader reader)
        {
            this[""] = new PdfSlavePoolCollection(false);

            base.DeserializeSection(reader);
        }

        protected override void PostDeserialize()
        {
            base.PostDeserialize();

            // For example, zero pools marked isDefault or two of them both throw here.
            if (PdfSlavePools.Count(p => p.IsDefault) != 1)
                throw new InvalidDataException("Exactly one pool marked as isDefault must be defined.");
        }

        /// <summary>
        /// The empty override stops the base class from making the section read-only, so properties
        /// can still be changed after loading.
        /// </summary>
        protected override void SetReadOnly()
        {
        }

        protected override void InitializeDefault()
        {
            this[""] = new PdfSlavePoolCollection(true);
        }

        /// <summary>
        /// Read only when a default pool collection is built, so a change affects only defaults
        /// created after it.
        /// </summary>
        public static bool DefaultPoolIs64Bit { get; set; } = true;
    }

	public class PdfSlavePoolCollection : ConfigurationElementList<PdfSlavePoolElement>
	{
        public PdfSlavePoolCollection()
        {}

        public PdfSlavePoolCollection(bool initDefault) : this()
        {
            if (initDefault)
                InitializeDefault();
        }

        /// <summary>
        /// The built-in collection holds a single default pool named "default" with 5 processes.
        /// </summary>
        protected override void InitializeDefault()
        {
            base.InitializeDefault();

            PdfSlavePoolElement e = new PdfSlavePoolElement
            {
                Name = "default",
                MaxProcesses = 5,
                IsDefault = true,
                Is64Bit = PdfSlavePoolsConfiguration.DefaultPoolIs64Bit
            };

            this.BaseAdd(e);
        }

        protected override PdfSlavePoolElement CreateNewElement()
        {
            return new PdfSlavePoolElement();
        }

        public override ConfigurationElementCollectionType CollectionType
        {
            // As a BasicMap, the pools are written as plain "pool" elements, with no add, remove
            // or clear directives.
            get { return ConfigurationElementCollectionType.BasicMap; }
        }

        protected override object GetElementKey(PdfSlavePoolElement element)
        {
            return element.Name;
        }

        protected override string ElementName
        {
            get { return "pool"; }
        }
    }

	public class PdfEnginesCollection : ConfigurationElementList<PdfEngineElement>
	{
        public PdfEnginesCollection()
        {}

        protected override PdfEngineElement CreateNewElement()
        {
            return new PdfEngineElement();
        }

        public override ConfigurationElementCollectionType CollectionType
        {
            get { return ConfigurationElementCollectionType.BasicMap; }
        }

        protected override object GetElementKey(PdfEngineElement element)
        {
            // Engines are keyed by the Type resolved from their type attribute.
            return element.Type;
        }

        protected override string ElementName
        {
            get { return "engine"; }
        }
    }

	public class PdfEngineElement : ConfigurationElement
	{
        /// <summary>
        /// The attribute is required, and the converter turns its text into a reflection-only Type.
        /// </summary>
        [ConfigurationProperty("type", IsRequired = true), TypeConverter(typeof(ReflectionOnlyTypeNameConverter))]
        public Type Type
        {
            get
            {
                return (Type) base["type"];
            }
            set
            {
                base["type"] = value;
            }
        }

        public PdfEngineElement()
        {}
    }
}
