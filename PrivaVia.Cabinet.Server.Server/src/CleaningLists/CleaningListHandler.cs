/*
 * Stores, loads, updates and deletes cleaning lists together with their search criteria rows,
 * which point at their list through a CleaningListId column. Two generic handlers are used, one
 * for each table. Each recursive method touches the list row and its criteria rows in a fixed
 * order, and rejects Id 0 where an existing list is required.
 */
using System;
using System.Collections.Generic;
using PrivaVia.Cabinet.Server.Server.CleaningLists.SearchCriteriaItems.DBObject;
using PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server.CleaningLists
{
    public class CleaningListHandler
    {
        GenericHandler<CleaningList> Handler { get; set; }
        GenericHandler<CleaningListSearchCriteriaItem> SearchCriteriaItemHandler { get; set; }

        public CleaningListHandler()
        {
            Handler = new GenericHandler<CleaningList>();
            SearchCriteriaItemHandler = new GenericHandler<CleaningListSearchCriteriaItem>();
        }

        public long CreateRecursive(CleaningList list, List<CleaningListSearchCriteriaItem> searchCriteriaItems)
        {
            // The Id returned by Create is cast to long and written into each criteria item before
            // that item is stored; the items come from the parameter, not from
            // list.SearchCriteriaBaseItems.
            long newListId = (long) Handler.Create(list);
            foreach (var item in searchCriteriaItems) {
                item.UpdateForeignKey(newListId);
                SearchCriteriaItemHandler.Create(item);
            }
            return newListId;
        }
        
        public List<CleaningList> GetAll()
        {
            // The always-true filter returns every list; criteria rows are loaded explicitly only
            // by GetRecursive.
            return Handler.Read("1 = 1");
        }

        public CleaningList GetRecursive(long listId)
        {
            if (listId == 0)
                throw new ArgumentException("No cleaning list with Id=0");

            var list = Handler.Get(listId);
            list.SearchCriteriaBaseItems = GetSearchCriteriaItemsFromListId(listId);
            return list;
        }

        private List<CleaningListSearchCriteriaItem> GetSearchCriteriaItemsFromListId(long listId)
        {
            return SearchCriteriaItemHandler.Read("CleaningListId = @param1", listId);
        }

        public void UpdateRecursive(CleaningList list)
        {
            if (list == null || list.Id == 0)
                throw new ArgumentException("Non-existing cleaning lists or lists with Id=0 cannot be updated");

            Handler.Update(list);
            // All stored criteria rows are deleted before the current ones are recreated, so items
            // dropped from SearchCriteriaBaseItems disappear; reversing the order would delete the
            // fresh rows as well.
            SearchCriteriaItemHandler.Delete("CleaningListId = @param1", list.Id);
            foreach (var item in list.SearchCriteriaBaseItems)
            {
                item.UpdateForeignKey(list.Id);
                SearchCriteriaItemHandler.Create(item);
            }
        }

        public void DeleteRecursive(long cleaningListId)
        {
            if (cleaningListId == 0)
                throw new ArgumentException("Cleaning lists with Id=0 cannot be deleted");
            // Criteria rows are removed first, so no row is left referring to a list that no
            // longer exists.
            SearchCriteriaItemHandler.Delete("CleaningListId = @param1", cleaningListId);
            Handler.DeleteById(cleaningListId);
        }
    }
}
