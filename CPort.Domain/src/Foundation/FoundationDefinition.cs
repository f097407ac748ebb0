using PrivaVia.Utility.StringExtensions;
using CPort.Domain.Enums;
using CPort.Domain.Foundation;
using CPort.Domain.Interfaces;
using CPort.Domain.Report;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;

namespace CPort.Domain.Foundation
{
    /// <summary>
    /// Defines a report data source
    /// </summary>
    public class FoundationDefinition : IFoundation, IDataFetchingConstraints, ITranslatable, IEquatable<FoundationDefinition>
    {
        /// <summary>
        /// The GUID for the item
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the translation key.
        /// </summary>
        /// <value>
        /// The translation key.
        /// </value>
        public string TranslationKey { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the translation context.
        /// </summary>
        /// <value>
        /// The translation context.
        /// </value>
        public string TranslationContext { get; set; } = string.Empty;

        /// <summary>
        /// Ignored in both directions, so Name is neither written to nor read from JSON.
        /// </summary>
        [JsonIgnore]
        public string Name { get; set; }

        public string LicenseKey { get; set; } = string.Empty;

        /// <summary>
        /// The underlying data source technology
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public DataSourceType DataSourceType { get; set; }

        /// <summary>
        /// A definition valid for the data source type
        /// </summary>
        public string DataSourceDefinition { get; set; }

        public List<ReportFoundationColumn> Columns { get; set; } = new List<ReportFoundationColumn>();

        public List<CustomReportOperator> CustomOperators { get; set; } = new List<CustomReportOperator>();

        public int? MaxRows { get; set; }

        public int? TimeoutSeconds { get; set; }

        public virtual FoundationType GetFoundationType()
        {
            return FoundationType.None;
        }

        /// <summary>
        /// Newtonsoft calls ShouldSerialize methods by property name; a null or empty key is left
        /// out of the JSON.
        /// </summary>
        public bool ShouldSerializeTranslationKey() => !TranslationKey.IsNullOrEmpty();

        public bool ShouldSerializeTranslationContext() => !TranslationContext.IsNullOrEmpty();

        public bool ShouldSerializeLicenseKey() => !LicenseKey.IsNullOrEmpty();
        /// <summary>
        /// A null or empty list is omitted rather than written as null or [].
        /// </summary>
        public bool ShouldSerializeCustomOperators() => CustomOperators != null && CustomOperators.Count > 0;
        /// <summary>
        /// A null MaxRows compares false, so null, zero and negative limits are all omitted;
        /// TimeoutSeconds behaves the same.
        /// </summary>
        public bool ShouldSerializeMaxRows() => MaxRows > 0;
        public bool ShouldSerializeTimeoutSeconds() => TimeoutSeconds > 0;

        public override bool Equals(object obj)
        {
            return Equals(obj as FoundationDefinition);
        }

        public bool Equals(FoundationDefinition other)
        {
            if (other == null) return false;
            // Identity is Id alone; Id must be non-null here and in GetHashCode, or a
            // NullReferenceException is thrown.
            return Id.Equals(other.Id);
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }
    }
}
