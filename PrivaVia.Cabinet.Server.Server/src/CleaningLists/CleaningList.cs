/*
 * Holds a cleaning list whose ListType selects case or dossier criteria, together with its stored
 * search criteria rows, and turns both into transfer objects. ToDTO builds the list DTO and,
 * through ToSearchCriteriaDTO, a criteria DTO of the matching kind. Each base row is wrapped in a
 * typed item chosen by its SearchCriteriaItemType, and each typed item then writes into the
 * criteria DTO through AddSearchCriteriaItemDTO. Dossier lists reuse the case wrapping and add the
 * dossier-only kinds on top. Name and LastUpdated are set together in the constructor and in
 * Update, so every rename also refreshes the timestamp.
 */
using System;
using System.Collections.Generic;
using PrivaVia.Cabinet.Server.Server.CleaningLists.SearchCriteriaItems.Base;
using PrivaVia.Cabinet.Server.Server.CleaningLists.SearchCriteriaItems.Case;
using PrivaVia.Cabinet.Server.Server.CleaningLists.SearchCriteriaItems.DBObject;
using PrivaVia.Cabinet.Server.Server.CleaningLists.SearchCriteriaItems.Dossier;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.CleaningLists;
using PrivaVia.Product.F2.Common.CleaningLists.SearchCriteriaDTOs;
using PrivaVia.Product.F2.Common.CleaningLists.TopLevelDTOs;

namespace PrivaVia.Cabinet.Server.Server.CleaningLists
{
    [Relation("CleaningList")]
    public class CleaningList
    {
        /// <summary>
        /// Stays 0 until the row is created; CleaningListHandler rejects Id 0 for get, update and
        /// delete.
        /// </summary>
        [Mapping(Field.PrimaryKey, ColumnName = "Id", PrimaryKeyAutoIncrement = true)]
        public long Id { get; protected set; }

        public string Name { get; protected set; }

        public CleaningListType ListType { get; protected set; }

        public DateTime LastUpdated { get; protected set; }

        /// <summary>
        /// Marked as an object relation rather than a plain column;
        /// CleaningListHandler.GetRecursive fills it with the rows whose CleaningListId matches
        /// this list.
        /// </summary>
        [Mapping(Field.ObjectRelation)]
        public List<CleaningListSearchCriteriaItem> SearchCriteriaBaseItems { get; set; } = new List<CleaningListSearchCriteriaItem>();

        public CleaningList(string name, CleaningListType listType)
        {
            Name = name;
            ListType = listType;
            // The timestamp comes from a fresh DBHandler's Now rather than from DateTime.Now.
            LastUpdated = new DBHandler().Now;
        }

        public CleaningList()
        {
            // Empty, but necessary, constructor since it's used by the database access objects
        }

        /// <summary>
        /// Changes only the name and the timestamp; the search criteria rows are rewritten
        /// separately by CleaningListHandler.UpdateRecursive.
        /// </summary>
        public void Update(string name)
        {
            Name = name;
            LastUpdated = new DBHandler().Now;
        }

        public CleaningListDTO ToDTO()
        {
            var dto = new CleaningListDTO
            {
                Id = Id,
                Name = Name,
                LastUpdated = LastUpdated,
                SearchCriteria = ToSearchCriteriaDTO(),
                Type = ListType,
            };

            return dto;
        }

        private CleaningListSearchCriteriaDTO ToSearchCriteriaDTO()
        {
            // Any ListType other than Case or Dossier falls through to return null, which leaves
            // the DTO's SearchCriteria null.
            switch(ListType)
            {
                case CleaningListType.Case:
                    var caseListSearchCriteria = new CleaningListCaseSearchCriteriaDTO();
                    var caseSearchItems = TransformCaseSearchCriteriaItemsFromBase();
                    // Every typed item is handed the same DTO instance to fill in, so the DTO is
                    // built up by mutation and returned only after all items have run.
                    caseSearchItems.ForEach(i => i.AddSearchCriteriaItemDTO(caseListSearchCriteria));
                    return caseListSearchCriteria;
                case CleaningListType.Dossier:
                    var dossierListSearchCriteria = new CleaningListDossierSearchCriteriaDTO();
                    // For base rows [DossierKeywordId, Title, KeywordId] this yields Title,
                    // KeywordId, then DossierKeywordId: the case kinds come first in stored order,
                    // and the dossier kinds are appended after them.
                    var dossierSearchItems = TransformDossierSearchCriteriaItemsFromBase();
                    dossierSearchItems.ForEach(i => i.AddSearchCriteriaItemDTO(dossierListSearchCriteria));
                    return dossierListSearchCriteria;
            }
            return null;
        }

        // Convert search criteria items from base-level to the correct type depending on the type of list
        internal List<ICleaningListSearchCriteriaItem> TransformDossierSearchCriteriaItemsFromBase()
        {
            // Starting from the case wrapping means a dossier list also honours all five case
            // kinds, not only the two dossier kinds.
            var dossierSearchCriteriaItems = TransformCaseSearchCriteriaItemsFromBase();
            AddDossierSearchCriteriaItemsFromBase(dossierSearchCriteriaItems);
            return dossierSearchCriteriaItems;
        }

        // Convert search criteria items from base-level to the correct type depending on the type of list
        internal List<ICleaningListSearchCriteriaItem> TransformCaseSearchCriteriaItemsFromBase()
        {
            var caseSearchCriteriaItems = new List<ICleaningListSearchCriteriaItem>();
            foreach (var searchCriteriaBaseItem in SearchCriteriaBaseItems)
            {
                // Row kinds not listed here, including the two dossier kinds, are skipped, so a
                // case list ignores any dossier rows it holds.
                switch (searchCriteriaBaseItem.SearchCriteriaItemType)
                {
                    case CleaningListSearchCriteriaItemType.Title:
                        caseSearchCriteriaItems.Add(new CleaningListCaseTitleSearchCriteriaItem(searchCriteriaBaseItem));
                        break;
                    case CleaningListSearchCriteriaItemType.KeywordId:
                        caseSearchCriteriaItems.Add(new CleaningListCaseKeywordSearchCriteriaItem(searchCriteriaBaseItem));
                        break;
                    case CleaningListSearchCriteriaItemType.JournalPlanId:
                        caseSearchCriteriaItems.Add(new CleaningListCaseJournalPlanSearchCriteriaItem(searchCriteriaBaseItem));
                        break;
                    case CleaningListSearchCriteriaItemType.DisposalCode:
                        caseSearchCriteriaItems.Add(new CleaningListCaseDisposalCodeSearchCriteriaItem(searchCriteriaBaseItem));
                        break;
                    case CleaningListSearchCriteriaItemType.MonthsSinceClosed:
                        caseSearchCriteriaItems.Add(new CleaningListCaseTimeSinceClosedSearchCriteriaItem(searchCriteriaBaseItem));
                        break;
                }
            }
            return caseSearchCriteriaItems;
        }

        // Add dossier search criteria items from base-level to existing list of search criteria items.
        // Done when creating dossier list search criteria items
        internal void AddDossierSearchCriteriaItemsFromBase(List<ICleaningListSearchCriteriaItem> dossierSearchCriteriaItems)
        {
            // This is a second pass over the same rows; matches are appended after whatever the
            // caller's list already holds, and that list is changed in place.
            foreach (var searchCriteriaBaseItem in SearchCriteriaBaseItems)
            {
                switch (searchCriteriaBaseItem.SearchCriteriaItemType)
                {
                    case CleaningListSearchCriteriaItemType.DossierKeywordId:
                        dossierSearchCriteriaItems.Add(new CleaningListDossierKeywordSearchCriteriaItem(searchCriteriaBaseItem));
                        break;
                    case CleaningListSearchCriteriaItemType.DossierMonthsSinceClosed:
                        dossierSearchCriteriaItems.Add(new CleaningListDossierTimeSinceClosedSearchCriteriaItem(searchCriteriaBaseItem));
                        break;
                }
            }
        }
    }
}
