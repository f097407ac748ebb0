using System;
using System.Collections.Generic;
using System.Text;

using PrivaVia.Product.F2.Common;

using log4net;

namespace PrivaVia.Cabinet.Server.Server.F2
{
    /// <summary>
    /// Handler for CRUD operations on <see cref="KeywordIndex"/> objects
    /// </summary>
    public class KeywordIndexHandler
    {
        /// <summary>
        /// An entry counts as active only when the flag is set and the current database time lies
        /// inside the optional from/to window, with both ends inclusive. A null bound is treated as
        /// open.
        /// </summary>
        private static readonly string OnlyActiveSql = @"active = 1 and (activeFromDate is null or getdate() >= activeFromDate)
                  and (activeToDate is null or getdate() <= activeToDate)";

        private static readonly ILog logger = LogManager.GetLogger(typeof(KeywordIndexHandler));

        private Database.Generic.GenericHandler<KeywordIndex> Handler;

        public KeywordIndexHandler()
        {
            Handler = new Database.Generic.GenericHandler<KeywordIndex>();
        }

        /// <summary>
        /// Persist a <see cref="KeywordIndex"/> object
        /// </summary>
        /// <param name="keywordIndex">The object to persist</param>
        public void Create(KeywordIndex keywordIndex)
        {
            Handler.Create(keywordIndex);
        }

        /// <summary>
        /// Update a <see cref="KeywordIndex"/> object in the database
        /// </summary>
        /// <param name="keywordIndex">The object to update</param>
        public void Update(KeywordIndex keywordIndex)
        {
            Handler.Update(keywordIndex);
        }

        /// <summary>
        /// Find <see cref="KeywordIndex"/> objects with a matching keyword title. An object is only returned if its associated keyword is a match and,
        /// if provided, its associated action code is a match also. If the associated keyword and action code are to be matching objects, they
        /// must also be of the same id.
        /// </summary>
        /// <param name="title">The title of the keyword to match</param>
        /// <param name="keywordId">The id of the keyword record that should be matched</param>
        /// <param name="actionCodeId">The id of the action code record that should be matched</param>
        /// <returns>List of <see cref="KeywordIndex"/> objects that match the given parameters</returns>
        public List<KeywordIndex> FindByTitle(String title, int? keywordId, int? actionCodeId, bool onlyActive)
        {
            // A null keywordId or actionCodeId is not a wildcard. It matches only rows where that
            // column is NULL.
            var filter = new StringBuilder("title = @title");
            var parameters = new Dictionary<String, Object>();
            parameters["@title"] = title;
            if (onlyActive) filter.AppendFormat(" and {0}", OnlyActiveSql);
            if (!keywordId.HasValue)
                filter.Append(" AND keywordId IS NULL");
            else
            {
                filter.Append(" AND keywordId = @keywordId");
                parameters["@keywordId"] = keywordId;
            }

            if (!actionCodeId.HasValue)
                filter.Append(" AND actionCodeId IS NULL");
            else
            {
                filter.Append(" AND actionCodeId = @actionCodeId");
                // This key is added without the "@" prefix that the other parameter keys use.
                parameters["actionCodeId"] = actionCodeId;
            }

            return Handler.Read(filter.ToString(), parameters);
        }

        /// <summary>
        /// Returns a list of all <see cref="KeywordIndex"/> objects
        /// </summary>
        /// <returns>A list of all <see cref="KeywordIndex"/> objects</returns>
        public List<KeywordIndex> Get(bool onlyActive)
        {
            // When onlyActive is false the empty filter returns every row.
            var filter = onlyActive ? OnlyActiveSql : "";
            return Handler.Read(filter);
        }

        /// <summary>
        /// Gets an object with a handler
        /// </summary>
        /// <param name="id">If this object usese a lock valid objects id</param>
        /// <param name="useLock">Use or do not use a application lock</param>
        public KeywordIndex Get(long id, bool useLock)
        {
            // Only the Id is set, because the read looks the record up by its key. useLock decides
            // whether an application lock is taken.
            var keywordIndex = new KeywordIndex() { Id = id };
            return Handler.Read(keywordIndex, useLock);
        }

        /// <summary>
        /// Sets the <see cref="KeywordIndex"/> as inactive and sets the activeToDate to the current date
        /// </summary>
        /// <param name="id">Id of the object to deactivate.</param>
        public void Deactivate(long id)
        {
            // The record is read with a lock before it is changed. A missing id is silently
            // ignored.
            var keywordIndex = Get(id, true);
            if (keywordIndex != null)
            {
                keywordIndex.Active = false;
                // This uses the application server's local clock, while the active filter compares
                // against the database's getdate().
                keywordIndex.ActiveToDate = DateTime.Now;
                Update(keywordIndex);
            }
        }

        /// <summary>
        /// Get all <see cref="KeywordIndex"/> objects that belongs to a <see cref="Keyword"/> object
        /// </summary>
        /// <param name="keywordId">The id of the owning <see cref="Keyword"/> object</param>
        /// <returns>A list of <see cref="KeywordIndex"/> objects</returns>
        public List<KeywordIndex> GetByKeywordId(int keywordId, bool onlyActive)
        {
            var filter = new StringBuilder("keywordId = @param1");
            if (onlyActive) filter.AppendFormat(" and {0}", OnlyActiveSql);
            return Handler.Read(filter.ToString(), keywordId);
        }
    }
}
