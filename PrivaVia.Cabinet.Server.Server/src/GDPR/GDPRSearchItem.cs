using System;
using PrivaVia;
using PrivaVia.Utility;
using PrivaVia.Database;
using log4net;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.GDPR;
using System.Data.SqlClient;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.GDPR
{
    /// <summary>
    /// GDPR search item
    /// </summary>
    [Relation("GDPRSearchItem")]
    public class GDPRSearchItem
    {

        /// <summary>
        /// Id
        /// </summary>
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public long Id { get; set; }

        /// <summary>
        /// GDPRSearchId
        /// </summary>
        public int GDPRSearchId { get; set; }

        /// <summary>
        /// Identifier (NodeId or DocumentDocId)
        /// </summary>
        public long? Identifier { get; set; }

        /// <summary>
        /// The type of result that we search found, - if its a case, dossier etc.
        /// </summary>
        public GDPRSearchResultType Type { get; set; }

        /// <summary>
        /// Should the result be included when creating public disclosures
        /// </summary>
        public bool IsIncluded { get; set; }

        /// <summary>
        /// Used to keep track of which items have been resolved to be included/excluded by the user
        /// </summary>
        public bool IsHandled { get; set; }


        /// <summary>
        /// Transform to DTO
        /// </summary>
        /// <returns></returns>
        public GDPRSavedSearchItemDTO ToDTO()
        {
            // Id and GDPRSearchId are left out of the DTO; Identifier together with Type is what
            // the client uses to tell items apart.
            return new GDPRSavedSearchItemDTO()
            {
                Identifier = Identifier,
                ResultType = Type,
                IsIncluded = IsIncluded,
                IsHandled = IsHandled
            };
        }

    }
}
