/*
 * Carries a report configuration through Newtonsoft.Json. It implements IConfiguration like
 * ConfigurationDefinition, and adds IsReadOnly and zero defaults for the limits. The
 * ShouldSerialize methods follow the Json.NET convention, so each limit is written only when it is
 * positive.
 */
using PrivaVia.Product.F2.Common.Interfaces;
using CPort.Domain.Configuration.Interfaces;
using CPort.Domain.Interfaces;
using CPort.Domain.Report;
using CPort.Domain.Report.Conditions;
using JetBrains.Annotations;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace CPort.Domain.Configuration
{
    public class ConfigurationDTO : IConfiguration
    {
        public int? TimeoutSeconds { get; set; } = 0;

        public int? MaxRows { get; set; } = 0;

        /// <summary>
        /// A lifted comparison with null is false, so null, the default 0 and negative values all
        /// leave TimeoutSeconds out of the JSON.
        /// </summary>
        public bool ShouldSerializeTimeoutSeconds() => TimeoutSeconds > 0;

        public bool ShouldSerializeMaxRows() => MaxRows > 0;

        public long NodeId { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public string FoundationId { get; set; }

        public bool Pivot { get; set; }

        public List<ReportColumnConditionDTO> FilterConditions { get; set; } = new List<ReportColumnConditionDTO>();

        public List<ReportColumnConditionDTO> InputConditions { get; set; } = new List<ReportColumnConditionDTO>();

        /// <summary>
        /// Unlike the condition lists, this has no initializer, so it stays null until assigned.
        /// </summary>
        public List<string> OutputColumnIds { get; set; }

        [JsonIgnore]
        public bool InheritAccessFromParentHieracy { get; set; }

        public List<AccessParty> AccessParties { get; set; } = new List<AccessParty>();

        public ReportExcelTemplateInfo Template { get; set; }

        public bool IsReadOnly { get; set; }
    }
}
