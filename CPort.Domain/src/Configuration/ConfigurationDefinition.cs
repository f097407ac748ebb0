/*
 * Holds a report configuration as a plain object with a small JSON form. Json.NET calls each
 * ShouldSerialize method before writing the matching property and drops the property when the
 * method returns false. A missing field then reads back as the property default: a MaxRows of 0,
 * for instance, is omitted and comes back as null.
 */
using PrivaVia.Product.F2.Common.Interfaces;
using CPort.Domain.Configuration.Interfaces;
using CPort.Domain.Interfaces;
using CPort.Domain.Report;
using CPort.Domain.Report.Conditions;
using JetBrains.Annotations;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace CPort.Domain.Configuration
{
    /// <summary>
    /// Describes properties of a report configuration.
    /// Semantically important properties may not be serialized due to the POCO nature of this class.
    /// It's up to the serializer to decide what is semantically important an what is not.
    /// </summary>
    public class ConfigurationDefinition : IConfiguration
    {
        public long NodeId { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public string FoundationId { get; set; }

        public bool Pivot { get; set; }

        public bool ShouldSerializePivot() => Pivot;

        public bool ShouldSerializeDescription() => !string.IsNullOrEmpty(Description);

        [NotNull]
        public List<ReportColumnConditionDTO> FilterConditions { get; set; } = new List<ReportColumnConditionDTO>();

        [NotNull]
        public List<ReportColumnConditionDTO> InputConditions { get; set; } = new List<ReportColumnConditionDTO>();

        [NotNull]
        public List<string> OutputColumnIds { get; set; }

        /// <summary>
        /// Excluded from JSON in both directions, so a deserialized instance has this false.
        /// </summary>
        [JsonIgnore]
        public bool InheritAccessFromParentHieracy { get; set; }

        [NotNull]
        public List<AccessParty> AccessParties { get; set; } = new();

        public ReportExcelTemplateInfo Template { get; set; }

        /// <summary>
        /// These have no initializer, unlike ConfigurationDTO, so an unset limit is null, which
        /// IDataFetchingConstraints treats as no limit.
        /// </summary>
        public int? MaxRows { get; set; }
        public int? TimeoutSeconds { get; set; }

        /// <summary>
        /// Expects the list to be non-null, as annotated, since Any() is called on it directly.
        /// </summary>
        public bool ShouldSerializeFilterConditions() => FilterConditions.Any();

        public bool ShouldSerializeInputConditions() => InputConditions.Any();

        public bool ShouldSerializeAccessParties() => AccessParties.Any();

        public bool ShouldSerializeTemplate() => Template != null;

        public bool ShouldSerializeMaxRows() => MaxRows > 0;
        public bool ShouldSerializeTimeoutSeconds() => TimeoutSeconds > 0;
    }
}
