/*
 * Describes one foundation column for display, translation and filtering. Its JSON leaves out
 * empty optional text and an empty operator list.
 */
using CPort.Domain.Enums;
using CPort.Domain.Interfaces;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;

namespace CPort.Domain.Report
{
    public class ReportFoundationColumn : ITranslatable
    {
        public string Id { get; set; }

        /// <summary>
        /// Defaults to empty and, unlike TranslationContext, is written even when empty.
        /// </summary>
        public string TranslationKey { get; set; } = string.Empty;

        public string TranslationContext { get; set; } = string.Empty;

        public bool ShouldSerializeTranslationContext() => !string.IsNullOrEmpty(TranslationContext);

        public string Name { get; set; }

        public string Function { get; set; }

        public bool ShouldSerializeFunction() => !string.IsNullOrEmpty(Function);

        /// <summary>
        /// Derived from Function and excluded from JSON, so it is never stored separately.
        /// </summary>
        [JsonIgnore]
        public bool IsFunctionColumn => !string.IsNullOrEmpty(Function);

        public string FormatString { get; set; }

        public bool ShouldSerializeFormatString() => !string.IsNullOrEmpty(FormatString);

        /// <summary>
        /// The true argument makes Json.NET write the enum name in camel case, for example
        /// dateTime.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter), true)]
        public ReportColumnDataType ColumnType { get; set; } = ReportColumnDataType.Text;

        [NotNull]
        public List<string> AvailableOperators { get; set; } = new List<string>();

        public bool ShouldSerializeAvailableOperators() => AvailableOperators.Count > 0;
    }
}
