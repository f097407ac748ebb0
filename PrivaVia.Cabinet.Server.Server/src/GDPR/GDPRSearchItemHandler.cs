using System;
using System.Collections.Generic;
using PrivaVia;
using PrivaVia.Utility;
using PrivaVia.Database;
using log4net;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.GDPR;
using System.Data.SqlClient;
using System.Data;

namespace PrivaVia.Cabinet.Server.Server.GDPR
{
    /// <summary>
    /// GDPRSearchItemHandler
    /// </summary>
    public class GDPRSearchItemHandler
    {
        /// <summary>
        /// Logger
        /// </summary>
        private readonly log4net.ILog Logger;

        /// <summary>
        /// Generic Handler
        /// </summary>
        private GenericHandler<GDPRSearchItem> Handler;

        /// <summary>
        /// Constructor
        /// </summary>
        public GDPRSearchItemHandler()
        {
            Logger = LogManager.GetLogger(GetType());
            Handler = new GenericHandler<GDPRSearchItem>();
        }

        /// <summary>
        /// Get search items for a given GDPR search
        /// </summary>
        /// <param name="gdprSearchId"></param>
        /// <returns></returns>
        public List<GDPRSearchItem> GetSearchItems(int gdprSearchId)
        {
            return Handler.Read("GDPRSearchId = @param1", gdprSearchId);
        }

        /// <summary>
        /// Gets included dossier items
        /// </summary>
        /// <param name="gdprSearchId"></param>
        /// <returns></returns>
        public List<GDPRSearchItem> GetIncludedDossierItems(int gdprSearchId)
        {
            // Type is compared with the enum value and IsIncluded must be 1. Items left unhandled
            // count as excluded unless IsIncluded was set.
            return Handler.Read("GDPRSearchId = @param1 AND Type = @param2 AND IsIncluded = 1", gdprSearchId, GDPRSearchResultType.Dossier);
        }

        /// <summary>
        /// Gets included document items
        /// </summary>
        /// <param name="gdprSearchId"></param>
        /// <returns></returns>
        public List<GDPRSearchItem> GetIncludedDocumentItems(int gdprSearchId)
        {
            return Handler.Read("GDPRSearchId = @param1 AND Type = @param2 AND IsIncluded = 1", gdprSearchId, GDPRSearchResultType.Document);
        }

        /// <summary>
        /// Save a given search item
        /// </summary>
        /// <param name="searchItem"></param>
        public void SaveSearchItem(GDPRSearchItem searchItem)
        {
            // Always inserts a new row, so re-saving a search needs DeleteSearchItems first to
            // avoid duplicate items.
            Handler.Create(searchItem);
        }

        /// <summary>
        /// Deletes all search items for a target search
        /// </summary>
        /// <param name="gdprSearchId"></param>
        public void DeleteSearchItems(int gdprSearchId)
        {
            Handler.Delete("GDPRSearchId = @param1", gdprSearchId);
        }

        /// <summary>
        /// Gets saved dossier node ids where the case has been excluded
        /// </summary>
        /// <param name="gdprSearchId"></param>
        /// <returns></returns>
        public List<long> GetSavedDossierNodeIdsWithoutCase(int gdprSearchId)
        {
            var db = new DBHandler();
            // Returns saved dossier items whose parent node is a draft folder. A dossier
            // whose node no longer exists is skipped by the EXISTS test.
            var sql =
                $@"
                    SELECT Identifier 
                    FROM GDPRSearchItem 
                    WHERE GDPRSearchId = @gdprSearchId 
                        AND Type = @dossierType 
                        AND EXISTS (
		                    SELECT TOP 1 1 
		                    FROM Node N 
		                    WHERE id = Identifier 
			                    AND (
				                    (SELECT nodetype FROM Node P WHERE P.id = N.parentId) = @draftType
			                    )
                        )
                     ";
            // All values are sent as parameters. The enum values are cast to int so they compare
            // with the stored integer columns.
            SqlCommand cmd = db.BuildCommand(sql);
            cmd.Parameters.AddWithValue("@gdprSearchId", gdprSearchId);
            cmd.Parameters.AddWithValue("@dossierType", (int)GDPRSearchResultType.Dossier);
            cmd.Parameters.AddWithValue("@draftType", (int)PrivaVia.Product.F2.Common.NodeTypes.EsdhDraftFolder);
            DataSet set = db.SqlQuery(cmd);

            var dt = set.Tables[0];
            var nodeIds = new List<long>();
            foreach (DataRow row in dt.Rows)
            {
                // Identifier is nullable in the table, so null rows are skipped instead of failing
                // the cast to long.
                if (row["Identifier"] != DBNull.Value)
                    nodeIds.Add((long)row["Identifier"]);
            }

            // The list is empty, never null, when nothing matches.
            return nodeIds;
        }
    }
}
