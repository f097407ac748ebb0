/*
 * Reads enum type items together with extra display info. Searches go through
 * EnumSearchWhereClauseGenerator, whose query parts are handed to the generic handler. Lookups by
 * id, abbreviation or external id use fixed WHERE text instead. The AfterRead and AfterReadList
 * overrides give each EnumTypeItemInfo that is read its localized parent path. When journal plans
 * are in use they also add keyword index titles and external links, and then localize the item.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.EnumType;
using PrivaVia.Product.F2.Common;
using PrivaVia.Database;
using log4net;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.Case;

namespace PrivaVia.Cabinet.Server.Server.EnumType
{
    public class EnumTypeItemInfoHandler : NotificationReceiver
    {
        GenericHandler<EnumTypeItemInfo> Handler;

        KeywordIndexHandler KeywordIndexHandler;

		private EnumTypeItemsHandler EnumTypeItemsHandler;

        private EnumTypeItemExternalLinksHandler ExternalLinksHandler;

		public EnumTypeItemInfoHandler()
        {
            // This instance is passed to the generic handler as its NotificationReceiver; the read
            // overrides below enrich what it reads.
            Handler = new GenericHandler<EnumTypeItemInfo>(this, null, null);
            KeywordIndexHandler = new KeywordIndexHandler();
			EnumTypeItemsHandler = new EnumTypeItemsHandler();
            ExternalLinksHandler = new EnumTypeItemExternalLinksHandler();
        }
        
        public List<EnumTypeItemInfo> SearchWithInfo(EnumSearchArguments searchArguments, int maxResults)
        {
            var whereGenerator = new EnumSearchWhereClauseGenerator(searchArguments, maxResults);
            return SearchWithInfo(whereGenerator);
        }
        
        public EnumTypeItemInfo GetItemById(int id, bool useLock = false)
        {
            // Only Id is set on the template object used for the read.
            var searchArguments = new EnumTypeItemInfo { Id = id };
            return Handler.Read(searchArguments, useLock, true);
        }

        public EnumTypeItemInfo GetItemByAbbreviation(string typeId, string abbreviation, bool onlyActive)
        {
            var extraWhere = "typeId = @param1 AND abbreviation = @param2";
            // With onlyActive, the item must be flagged active and the current server time must be
            // at or after activeFromDate and before activeToDate. A null date leaves that side
            // open.
            if(onlyActive)
                extraWhere += " AND active = 1 AND (activeFromDate <= GETDATE() OR activeFromDate IS NULL) AND (GETDATE() < activeToDate OR activeToDate IS NULL)";

            var items = Handler.Read(extraWhere, typeId, abbreviation);
            // More than one match for a type and abbreviation throws; no match returns null.
            if (items.Count > 1)
                throw new Exception(string.Format("Found more than one EnumTypeItemInfo with typeId = {0} and abbreviation = {1}", typeId, abbreviation));

            if (items.Count == 0)
                return null;

            return items[0];
        }

        public EnumTypeItemInfo GetItemByExternalId(string typeId, string externalId, bool onlyActive)
        {
            var extraWhere = "typeId = @param1 AND ExternalId = @param2";
            if (onlyActive)
                extraWhere += " AND active = 1 AND (activeFromDate <= GETDATE() OR activeFromDate IS NULL) AND (GETDATE() < activeToDate OR activeToDate IS NULL)";

            var items = Handler.Read(extraWhere, typeId, externalId);
            // No uniqueness check here: the first match is returned, or null if there is none.
            return items.FirstOrDefault();
        }

        public override void AfterRead(object obj)
        {
            if (obj is EnumTypeItemInfo)
            {
                AddExtraInfoAndLocalize((EnumTypeItemInfo)obj);
            }
            base.AfterRead(obj);
        }

        public override void AfterReadList(object objectList)
        {
            if(objectList is List<EnumTypeItemInfo>)
                ((List<EnumTypeItemInfo>)objectList).ForEach(item => AddExtraInfoAndLocalize(item));
            base.AfterReadList(objectList);
        }

        private void AddExtraInfoAndLocalize(EnumTypeItemInfo item)
        {

			// The parent path is always filled. Keyword titles and external links cost two more
			// reads per item and are loaded only when journal plans are not switched off.
			item.ParentPath = EnumTypeItemsHandler.GetParentsLocalized(item.Id, false).ToList();
            if (CaseHandler.UseJournalPlan != UseJournalPlanEnum.False)
            {
                List<KeywordIndex> indexes = KeywordIndexHandler.GetByKeywordId(item.Id, true);
                item.Indices = indexes.Select(i => i.Title).ToList();
                item.ExternalLinks = ExternalLinksHandler.GetLinks(item.Id);
            }
            // Localization runs last, after the extra info is attached.
            EnumTypeLocalizer.LocalizeItem(item);
        }

        protected List<EnumTypeItemInfo> SearchWithInfo(EnumSearchWhereClauseGenerator whereGenerator)
        {
            var sqlParts = whereGenerator.BuildWhereClause();
            // All generator parts are forwarded, including PreSelect, which declares the @mytmp
            // table that ExtraSelectList and WhereSql refer to.
            return Handler.Read(sqlParts.WhereSql, sqlParts.Parameters, sqlParts.MaxResults, sqlParts.OrderBy, sqlParts.ExtraSelectList, sqlParts.PreSelect, false);
        }
    }
}
