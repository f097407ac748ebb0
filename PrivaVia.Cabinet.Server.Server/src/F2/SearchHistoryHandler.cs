/*
 * Records each dossier search a user runs as a SearchEntry row and returns that user's recent
 * history. CreateSearchEntry turns the search arguments into an XML string. If the same user has
 * already stored that exact string, the row is overwritten; otherwise a new row is inserted and
 * the user's older rows are trimmed. It then returns the newest entries through GetSearchHistory.
 * All reads and writes go through the one GenericHandler built in the constructor, and every query
 * is limited to the user id derived from the userInfo passed in.
 */
using PrivaVia.Cabinet.Server.LoggingProvider;
using PrivaVia.Cabinet.Server.Server.Users;
using PrivaVia.Cabinet.Server.LoggingProvider;
using PrivaVia.Product.F2.Common;
using log4net;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using PrivaVia.Database.Generic;
using PrivaVia.Database.Generic.LoggingProvider;

namespace PrivaVia.Cabinet.Server.Server.F2
{
    public class SearchHistoryHandler : NotificationReceiver
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(SearchHistoryHandler));

        /// <summary>
        /// Identifies the user whose history is read and written; every query filters on the id
        /// that UserHandler derives from it.
        /// </summary>
        private EsdhUserInfo userInfo;

        private readonly GenericHandler<SearchEntry> handler;

        public SearchHistoryHandler(EsdhUserInfo userInfo)
        {
            this.userInfo = userInfo;
            var relationName = GenericHandler<SearchEntry>.GetRelationName(typeof(SearchEntry));
            // The handler is given this instance as its notification receiver and a logging
            // provider built from the SearchEntry relation name and this user.
            handler = new GenericHandler<SearchEntry>(this, LoggingProviderFactory.Construct(relationName, this.userInfo), null);
        }

        public List<F2SearchEntry> CreateSearchEntry(F2DossierSearchArguments searchArguments, string searchScopeID)
        {
            var se = new SearchEntry();

            // The arguments are serialized, loaded into an XmlDocument and read back as OuterXml,
            // and that exact string is both stored and compared against existing rows below.
            var sw = new StringWriter(new StringBuilder());
            se.SearchSerializer.Serialize(sw, searchArguments);
            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(sw.ToString());
            se.SearchString = xmlDoc.OuterXml;
            // The hash only narrows the database lookup. Different strings can share a hash, so
            // the exact string comparison in the lookup decides whether two searches are the same.
            se.HashCode = se.SearchString.GetHashCode();
            se.SearchScopeId = searchScopeID;
            se.Date = DateTime.Now;
            se.UserId = UserHandler.GetUserId(userInfo);
            // The lookup filters on the hash, the user and the search string, so only this
            // user's identical search is updated.
            var existingParameters = new Dictionary<string, object>();
            existingParameters["@userId"] = se.UserId;
            existingParameters["@hashCode"] = se.HashCode;
            // Read returns every row of this user with the same hash, and FirstOrDefault keeps the
            // one whose stored string matches exactly, or null.
            var existing = handler.Read("userId = @userId AND hashCode = @hashCode", existingParameters).FirstOrDefault(e => e.SearchString == se.SearchString);
            var existingEntry = existing != null ? existing.Id : -1;
            if (existingEntry != -1)
            {
                // Reusing the found Id makes Update overwrite that row with the new date and
                // scope, so a repeated search moves to the top of the history instead of appearing
                // twice.
                se.Id = existingEntry;
                handler.Update(se);
            }
            else
            {
                handler.Create(se);
                // Keeps the user's 100 newest rows by date and deletes the rest. It runs only
                // after an insert, since an update does not add a row; with 100 rows stored, the
                // insert makes 101 and the oldest one is removed.
                var clause = " id not in (\r\n                select Top 100 id\r\n                from [SearchEntry] where userid=@userid\r\n                order by [date] desc\r\n              ) and userid=@userid";
                var parameters = new Dictionary<string, object>();
                parameters["@userId"] = UserHandler.GetUserId(userInfo);
                handler.Delete(clause, parameters);
            }
            return GetSearchHistory();
        }

        private int CountEntries(string sql)
        {
            var dbHandler = new PrivaVia.Database.DBHandler();
            var cmd = dbHandler.BuildCommand(sql);
            var result = (int)dbHandler.ExecuteScalar(cmd);
            return result;
        }

        private long GetExistingSearchEntryID(long hashCode)
        {
            var entryID = (long)-1;
            var sql = "Select id from SearchEntry where hashCode = @param1";
            var dbHandler = new PrivaVia.Database.DBHandler();
            var result = dbHandler.ExecuteScalar(sql, hashCode);
            if (result != null) entryID = (long)result;
            return entryID;
        }

        /// <summary>
        /// Returns at most 20 of the user's newest entries, ordered by date descending, each with
        /// its arguments deserialized from the stored XML. Only 20 are shown even though up to 100
        /// are kept.
        /// </summary>
        public List<F2SearchEntry> GetSearchHistory()
        {
            var number = 20;
            var userId = UserHandler.GetUserId(userInfo);
            var condition = "userId = @userId";
            var orderBy = "date desc";
            var parameters = new Dictionary<string, object>();
            parameters["@userId"] = userId;
            var entries = handler.Read(condition, parameters, number, orderBy);

            var entries2 = new List<F2SearchEntry>();
            foreach (var se in entries)
            {
                var f2se = new F2SearchEntry(se.Id, se.DeserializeSearchArguments(se.SearchString), se.SearchScopeId, se.searchScopeName);
                entries2.Add(f2se);
            }
            return entries2;
        }

        public F2DossierSearchArguments GetSearchArgumentsFromEntry(long id)
        {
            var userId = UserHandler.GetUserId(userInfo);
            var condition = "userId = @userId AND id = @id";
            var parameters = new Dictionary<string, object>();
            parameters["@userId"] = userId;
            parameters["@id"] = id;
            // The condition includes the user id, so an id owned by another user matches nothing,
            // and First then throws instead of returning that user's arguments.
            var entry = handler.Read(condition, parameters).First();
            return entry.DeserializeSearchArguments(entry.SearchString);
        }
    }
}
