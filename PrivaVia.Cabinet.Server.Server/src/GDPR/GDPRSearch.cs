using PrivaVia.Utility;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.GDPR;
using System;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.GDPR
{
    /// <summary>
    /// GDPRSearch
    /// </summary>
    [Relation("GDPRSearch")]
    public class GDPRSearch
    {

        /// <summary>
        /// Localizer
        /// </summary>
        private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        /// <summary>
        /// Id
        /// </summary>
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public int Id { get; set; }

        /// <summary>
        /// Title for what we searched for (e.g. computed by the personal number, name, etc.)
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// The date of the last log entry (e.g. last updated date)
        /// </summary>
        [Mapping(Field.Derived, Sql = "SELECT top 1 LogTime FROM GDPRSearchLogEntry WHERE GDPRSearchId = GDPRSearch.Id ORDER BY LogTime DESC")]
        public DateTime? LastUpdated { get; private set; }

        /// <summary>
        /// The title of the user doc who did the latest update (e.g. user the doc was logged as and not the potential logon user using the logon functionality)
        /// </summary>

        [Mapping(Field.Derived, Sql = @"
      SELECT 
        docTitle 
      FROM 
        [User] 
      WHERE 
        StaffId = (SELECT top 1 StaffID FROM GDPRSearchLogEntry WHERE GDPRSearchId = GDPRSearch.Id ORDER BY LogTime DESC)")]
        public string UserDocTitle { get; private set; }


        /// <summary>
        /// The title of the logon user doc who did the latest update (e.g. the logon user doc and not the user doc the user was logged as)
        /// </summary>

        [Mapping(Field.Derived, Sql = @"
      SELECT 
        docTitle 
      FROM 
        [User] 
      WHERE 
        StaffId = (SELECT TOP 1 LogOnUserStaffId FROM GDPRSearchLogEntry WHERE GDPRSearchId = GDPRSearch.Id ORDER BY LogTime DESC)")]
        public string LogOnUserDocTitle { get; private set; }

        /// <summary>
        /// The number of public disclosures that has been created from the search
        /// </summary>

        [Mapping(Field.Derived, Sql = "SELECT COUNT(id) FROM GDPRPersonalDataDisclosure WHERE GDPRSearchId = GDPRSearch.Id")]
        public int NumberOfPublicDisclosures { get; private set; }

        /// <summary>
        /// Transform to DTO
        /// </summary>
        /// <returns></returns>
        public GDPROverviewItemDTO ToDTO()
        {
            // When someone was logged on as another user, both names are shown. For example,
            // LogOnUserDocTitle "A" and UserDocTitle "B" give "A on behalf of B". Without a logon
            // user only UserDocTitle is used, which may be null for a search with no log entries.
            var updatedBy = !String.IsNullOrEmpty(LogOnUserDocTitle) ? _("{0} on behalf of {1}", LogOnUserDocTitle, UserDocTitle) : UserDocTitle;
            // LastUpdated and the user titles come from the newest GDPRSearchLogEntry row. They
            // stay empty until SaveLogEntry has run for this search.
            return new GDPROverviewItemDTO()
            {
                Id = Id,
                Title = Title,
                LastUpdated = LastUpdated,
                LastUpdatedBy = updatedBy,
                NumberOfPublicDisclosures = NumberOfPublicDisclosures
            };
        }

    }
}
