using PrivaVia.Product.F2.Common.Interfaces;
using CPort.Domain.Interfaces;
using CPort.Domain.Report;
using JetBrains.Annotations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace CPort.Domain.Configuration
{
    /// <summary>
    /// A set of relevant properties intended for high performance browsing.
    /// Intended for sorting and readability to user.
    /// </summary>
    public class ConfigurationMetaDataDTO : INodeAccessInfoProvider
    {
        /// <inheritdoc />
        public long NodeId { get; set; }

        /// <summary>
        /// Title is not unique and is meant for display and sorting.
        /// </summary>
        public string Title { get; set; }

        public string ReportType { get; set; }

        /// <inheritdoc />
        [JsonIgnore]
        public bool InheritAccessFromParentHieracy { get; set; }

        /// <summary>
        /// Marked CanBeNull here even though INodeAccessInfoProvider declares it NotNull.
        /// </summary>
        [CanBeNull]
        public List<AccessParty> AccessParties { get; set; }

        public DateTime UpdatedDate { get; set; }

        /// <summary>
        /// Updater and Author may be null.
        /// </summary>
        [CanBeNull]
        public AccessParty Updater { get; set; }

        public DateTime CreatedDate { get; set; }

        [CanBeNull]
        public AccessParty Author { get; set; }
    }
}
