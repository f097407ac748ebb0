/*
 * Reads, caches and edits enumeration items stored in the EnumTypeItems table. Plain row reads and
 * writes go through a generic handler, while priority shifts and the sort-key stored procedures
 * use raw SQL. Lookups by type, abbreviation, external id and ancestor path share one static cache
 * that is filled on a miss; some lookups localize before caching, and all but the by-type lookup
 * hand out copies. Each method that writes clears that whole cache, so a later lookup reloads from
 * the database. Moves shift sibling Priority values before saving the moved item, and Update then
 * recomputes sort keys for the item's type unless sort-key updates are suspended.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Product.F2.Common.EnumType;
using PrivaVia.Database;
using PrivaVia.Caching;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.ErrorHandling;
using System.IO;
using PrivaVia.Utility;
using System.Data.SqlClient;
using log4net;

namespace PrivaVia.Cabinet.Server.Server.EnumType
{
	public class EnumTypeItemsHandler
	{
		/// <summary>
		/// Localizer shorthand, called as _("...") to translate the validation messages raised by
		/// moves.
		/// </summary>
		private static readonly LocalizeFormatDelegate _ = new LocalizeFormatDelegate(FileLocalizer.Default.Localize);

		private GenericHandler<EnumTypeItem> handler;
		/// <summary>
		/// Appended to a where clause to keep only rows flagged active whose validity window
		/// contains the current time; a null activeFromDate or activeToDate leaves that side open,
		/// and the leading AND needs a non-empty clause before it.
		/// </summary>
		private const string ActiveSQL = " AND active = 1 AND (activeFromDate <= GETDATE() OR activeFromDate IS NULL) AND (GETDATE() < activeToDate OR activeToDate IS NULL)";
		/// <summary>
		/// Static, so all handler instances read from and clear the same cache; keys come from
		/// GetCacheKey or from the Parents: prefix in GetParentsUnlocalized.
		/// </summary>
		private static ICache ItemsCache;

		/// <summary>
		/// Creates the shared cache once per process and registers it with the cache synchronizer
		/// over a bus resolved from the container, before any instance can use it.
		/// </summary>
		static EnumTypeItemsHandler()
		{
			var cacheFactory = CacheFactory.GetCacheFactory();
			ItemsCache = cacheFactory.GetCache("EnumTypeItems");

			var sb = PrivaVia.Castle.ObjectContainer.Instance.Resolve<ICSyncBus>();
			PrivaVia.Rebus.CacheSynchronizer.CacheSynchronizer.RegisterCache(ItemsCache, sb);
		}

		public EnumTypeItemsHandler()
		{
			string relationName = GenericHandler<EnumTypeItem>.GetRelationName(typeof(EnumTypeItem));
			handler = new GenericHandler<EnumTypeItem>();
		}

		/// <summary>
		/// Builds a key with one slot per filter, writing --- for a null slot so lookups by
		/// different filters get different keys; for example type Color, abbreviation Red and only
		/// active rows give Color:Red:---:active.
		/// </summary>
		private static string GetCacheKey(string typeId, string abbreviation, string externalId, bool onlyActive)
		{
			return (typeId ?? "---") + ":" + (abbreviation ?? "---") + ":" + (externalId ?? "---") + ":" + (onlyActive ? "active" : "all");
		}

		public static void ClearCache()
		{
			ItemsCache.Clear();
		}
		
		/// <summary>
		/// Returns a new array holding a copy of each element, so callers can
		/// change items without touching the cached instances.
		/// </summary>
		static EnumTypeItem[] Clone(EnumTypeItem[] items)
		{
			var copies = new EnumTypeItem[items.Length];
			for (int i = 0; i < items.Length; i++)
			{
				copies[i] = new EnumTypeItem(items[i]);
			}

			return copies;
		}

		/// <summary>
		/// Per-instance switch read by UpdateSortKey; SuspendSortKeyUpdates and
		/// ResumeSortKeyUpdates toggle it around bulk edits.
		/// </summary>
		private bool updateSortKeys = true;
		public List<EnumTypeItem> GetAllItems()
		{
			return handler.ReadAll();
		}

		/// <summary>
		/// Reads straight from the database without the cache or localization; useLock is passed
		/// through to the generic handler's read.
		/// </summary>
		public EnumTypeItem GetItemByIdUnlocalized(int id, bool useLock)
		{
			EnumTypeItem item = new EnumTypeItem();
			item.Id = id;
            return handler.Read(item, useLock, true);
		}

		public EnumTypeItem GetItemByIdLocalized(int id, bool useLock = false)
		{
		    var item = GetItemByIdUnlocalized(id, useLock);
			
			return EnumTypeLocalizer.LocalizeItem(item);
		}

		public string GetItemTitle(int id)
		{
			var item = GetItemByIdLocalized(id, false);

			return item?.Title;
		}

		public List<EnumTypeItem> GetItemsById(List<long> ids)
		{
		    return handler.ReadFromIds(ids, "id");
		}

		/// <summary>
		/// Not cached; when several rows share the type and title, only the first one read is
		/// localized and returned.
		/// </summary>
		public EnumTypeItem GetItem(string typeId, string title)
		{
			List<EnumTypeItem> items = handler.Read("typeId = @param1 AND title = @param2", typeId, title);
			return (items.Count > 0) ? EnumTypeLocalizer.LocalizeItem(items[0]) : null;
		}
		
		/// <summary>
		/// Unlike the other cached lookups, the cached array itself is returned, neither copied nor
		/// localized, so callers receive the shared instances.
		/// </summary>
		public EnumTypeItem[] GetItemsByTypeIdUnlocalized(string typeId, bool onlyActive = false)
		{
			var key = GetCacheKey(typeId, null, null, onlyActive);

			var items = ItemsCache.Get(key, EnumAppSettings.EnumItemsCacheTime, () =>
			{
				string whereClause = "typeId = @param1";
				if (onlyActive)
				{
					whereClause += ActiveSQL;
				}

				return handler.Read(whereClause, typeId).ToArray();
			});

			return items;
		}
		/// <summary>
		/// Returns the first element of the copied, localized array, or null when nothing matches.
		/// </summary>
		public EnumTypeItem GetItemByExternalId(string typeId, string externalId, bool onlyActive)
		{
			var items = GetItemsByExternalId(typeId, externalId, onlyActive);

			if (items.Length == 0)
			{
				return null;
			}

			return items[0];
		}

		/// <summary>
		/// Cached per type, external id and active flag; the loader localizes the rows before they
		/// are stored, and each caller gets fresh copies so its edits do not reach the cache.
		/// </summary>
		internal EnumTypeItem[] GetItemsByExternalId(string typeId, string externalId, bool onlyActive)
		{
			var key = GetCacheKey(typeId, null, externalId, onlyActive);

			var items = ItemsCache.Get(key, EnumAppSettings.EnumItemsCacheTime, () =>
			{
				string whereClause = "ExternalId = @param1 and typeId = @param2";
				if (onlyActive)
				{
					whereClause += ActiveSQL;
				}

				var result = handler.Read(whereClause, externalId, typeId).ToArray();
				return EnumTypeLocalizer.LocalizeItems(result);
			});
			return Clone(items);
		}

		public EnumTypeItem GetItemByExternalId(string externalId, bool onlyActive)
		{
			var items = GetItemsByExternalId(externalId, onlyActive);

			if (items.Length == 0)
			{
				return null;
			}

			return items[0];
		}

		/// <summary>
		/// Same as the typed overload but searches across all types, keyed with --- in the type
		/// slot.
		/// </summary>
		internal EnumTypeItem[] GetItemsByExternalId(string externalId, bool onlyActive)
		{
			var key = GetCacheKey(null, null, externalId, onlyActive);

			var items = ItemsCache.Get(key, EnumAppSettings.EnumItemsCacheTime, () =>
			{
				string whereClause = "ExternalId = @param1";
				if (onlyActive)
				{
					whereClause += ActiveSQL;
				}

				var result = handler.Read(whereClause, externalId).ToArray();
				return EnumTypeLocalizer.LocalizeItems(result);
			});
			return Clone(items);
		}

		/// <summary>
		/// An abbreviation is expected to be unique within a type: more than one match throws, none
		/// returns null.
		/// </summary>
		public EnumTypeItem GetItemByAbbreviation(string typeId, string abbreviation, bool onlyActive)
		{
			EnumTypeItem[] items = GetItemsByAbbreviation(typeId, abbreviation, onlyActive);
			if (items.Length > 1)
			{
				throw new Exception(string.Format("Found more than one enumtypeitem with typeId = {0} and abbreviation = {1}",  typeId, abbreviation));
			}

			if (items.Length == 0)
			{
				return null;
			}

			return items[0];
		}


		public List<EnumTypeItem> GetEnumTypeChildren(string typeId)
		{
			return handler.Read("typeId = @param1 AND parentId is null", typeId);
		}

		public List<EnumTypeItem> GetEnumTypeItemChildren(int enumTypeItemId)
		{
			return handler.Read("parentId = @param1", enumTypeItemId);
		}

		/// <summary>
		/// Selects the rows whose ids the database function dbo.EnumTypeItemChildren returns for
		/// this item; Deactivate uses it to reach the items below the one it deactivates.
		/// </summary>
		public List<EnumTypeItem> GetEnumTypeItemDescendents(int enumTypeItemId)
		{
			return handler.Read("id IN (SELECT id FROM dbo.EnumTypeItemChildren(@param1, 1))", enumTypeItemId);
		}

		internal EnumTypeItem[] GetItemsByAbbreviation(string typeId, string abbreviation, bool onlyActive)
		{
			var key = GetCacheKey(typeId, abbreviation, null, onlyActive);

			var items = ItemsCache.Get(key, EnumAppSettings.EnumItemsCacheTime, () =>
			{
				string whereClause = "typeId = @param1 AND abbreviation = @param2";
				if (onlyActive)
				{
					whereClause += ActiveSQL;
				}

				var result = handler.Read(whereClause, typeId, abbreviation).ToArray();
				return EnumTypeLocalizer.LocalizeItems(result);
			});
			return Clone(items);
		}

		/// <summary>
		/// A null abbreviation gives null at once; an empty one also ends as null, because
		/// GetEnumItemFromAbbreviation skips the lookup for it, even when throwOnMissing is true.
		/// </summary>
		public int? GetEnumItemIdFromAbbreviation(string enumType, string abbreviation, bool onlyActive, bool throwOnMissing = true)
		{
			if (abbreviation == null)
			{
				return null;
			}

			var item = GetEnumItemFromAbbreviation(enumType, abbreviation, onlyActive, throwOnMissing);
			if (item == null)
			{
				return null;
			}

			return item.Id;
		}

		/// <summary>
		/// Throws ValidationException for an unknown non-empty abbreviation only when
		/// throwOnMissing is set; more than one match still throws from GetItemByAbbreviation.
		/// </summary>
		public EnumTypeItem GetEnumItemFromAbbreviation(string enumType, string abbreviation, bool onlyActive, bool throwOnMissing = true)
		{
			if (!string.IsNullOrEmpty(abbreviation))
			{
				var item = GetItemByAbbreviation(enumType, abbreviation, onlyActive);
				if (item == null && throwOnMissing)
				{
					throw new ValidationException("Unknown enumeration code '{0}' for '{1}'.", abbreviation, enumType);
				}
				return item;
			}

			return null;
		}

		/// <summary>
		/// Localized read that turns a missing id into ApplicationException; used by the edit paths
		/// that need an existing item.
		/// </summary>
		private EnumTypeItem GetItemByIdOrThrow(int id, bool useLock = false)
		{
			EnumTypeItem item = GetItemByIdLocalized(id, useLock);
			if (item == null)
			{
				string msg = string.Format("EnumTypeItem with id {0} not found", id);
				throw new ApplicationException(msg);
			}
			return item;
		}

		/// <summary>
		/// The cache is cleared before the insert; the id the generic handler returns is cast to
		/// int.
		/// </summary>
		public int Create(EnumTypeItem newItem)
		{
			ClearCache();
			return (int)handler.Create(newItem);
		}

		/// <summary>
		/// Saves the item, then lets the stored procedure recompute sort keys for its whole type;
		/// pass false to skip that when the caller will recompute later.
		/// </summary>
		public void Update(EnumTypeItem item, bool updateSortKey = true)
		{
			handler.Update(item);
			if (updateSortKey)
				UpdateSortKey(item.TypeId);
			ClearCache();
        }

		/// <summary>
		/// An empty or null title throws ArgumentNullException; the item is read with useLock set
		/// and saved through Update, which also recomputes sort keys.
		/// </summary>
		public void RenameItem(int itemId, string newTitle)
		{
			if (string.IsNullOrEmpty(newTitle))
				throw new ArgumentNullException("newTitle");

			var item = GetItemByIdOrThrow(itemId, useLock: true);
			item.Title = newTitle;
			Update(item);
		}

		/// <summary>
		/// Does nothing while updates are suspended; otherwise runs the stored procedure for one
		/// type and clears the cache.
		/// </summary>
		public void UpdateSortKey(string typeId)
		{
			if (!updateSortKeys)
				return;
			var query = "exec dbo.SetEnumTypeItemSortKey @typeId";

			DBHandler dbHandler = new DBHandler();
			SqlCommand command = dbHandler.BuildCommand(query);
			command.Parameters.AddWithValue("@typeId", typeId);
			dbHandler.ExecuteNonQuery(command);
			ClearCache();
        }

		/// <summary>
		/// Runs the same procedure with no type argument, which ResumeSortKeyUpdates uses to cover
		/// every type at once.
		/// </summary>
		private void UpdateAllSortKeys()
		{
			var query = "exec dbo.SetEnumTypeItemSortKey";

			DBHandler dbHandler = new DBHandler();
			SqlCommand command = dbHandler.BuildCommand(query);
			dbHandler.ExecuteNonQuery(command);
			ClearCache();
		}

		/// <summary>
		/// An unknown id returns quietly. The item and then each non-null descendant are saved
		/// inactive through the generic handler directly, so sort keys are not recomputed, and the
		/// cache is cleared once at the end.
		/// </summary>
		public void Deactivate(int itemId)
		{
			EnumTypeItem item = GetItemByIdLocalized(itemId, true);
			if (item != null)
			{
				item.Active = false;
				handler.Update(item);
			}
			else
			{
				return;
			}

			List<EnumTypeItem> itemsToDeactivate = GetEnumTypeItemDescendents(itemId);
			foreach (EnumTypeItem childItem in itemsToDeactivate.Where(descendant => descendant != null))
			{
				childItem.Active = false;
				handler.Update(childItem);
			}

			ClearCache();
		}

		/// <summary>
		/// Reactivates only this item, not its descendants; an unknown id throws.
		/// </summary>
		public void Activate(int itemId)
		{
			EnumTypeItem item = GetItemByIdOrThrow(itemId, true);
			item.Active = true;
			Update(item);
		}

		/// <summary>
		/// Walks from the reference item's parent up to the root, loading each ancestor; if the
		/// moved item is among them, placing it beside or under the reference would put it inside
		/// its own subtree, so the move is rejected. A missing ancestor throws
		/// ApplicationException.
		/// </summary>
		private void TestForCyclesInTree(EnumTypeItem refItem, EnumTypeItem moveItem)
		{
			for (int? currentId = refItem.ParentId; currentId != null; currentId = GetItemByIdOrThrow(currentId.Value).ParentId)
				if (currentId == moveItem.Id)
					throw new ValidationException(_("The move cannot be executed. An enum value cannot be moved so that it becomes a subvalue to itself."));

		}

		/// <summary>
		/// Positions an item relative to a reference by shifting sibling priorities in the
		/// database, then saves the item's new Priority and ParentId through Update. Before and
		/// After read refItem, so they need refId; LastChildOf with a null refId moves the item to
		/// the top level.
		/// </summary>
		public void Move(int itemId, int? refId, PositionType newPosition)
		{
			EnumTypeItem item = GetItemByIdOrThrow(itemId, true);

			EnumTypeItem refItem = null;

			if (refId.HasValue)
			{
				refItem = GetItemByIdOrThrow(refId.Value);
				TestForCyclesInTree(refItem, item);
				// The ancestor walk starts at the reference's parent, so making an item its own
				// child is checked separately here.
				if (newPosition == PositionType.LastChildOf && refItem.Id == item.Id)
					throw new ValidationException(_("The move cannot be executed. An enum value cannot be moved so that it becomes a subvalue to itself."));
			}

			switch (newPosition)
			{
				case PositionType.Before:
					// Compares the item's parent with the reference's parent.
					if (item.ParentId == refItem.ParentId)
					{
						// Moving up within one parent: with the item at 5 and the reference at 2,
						// rows 2 through 5 shift to 3 through 6 and the item then takes 2, just
						// ahead of the reference.
						IncrementPriority(item.TypeId, item.ParentId, refItem.Priority, item.Priority);
					}
					else
					{
						// From another parent, the reference and every later sibling under the new
						// parent shift up by one to free the reference's slot.
						IncrementPriority(item.TypeId, refItem.ParentId, refItem.Priority, int.MaxValue);
					}

					item.Priority = refItem.Priority;
					item.ParentId = refItem.ParentId;
					break;
				case PositionType.After:
					if (item.ParentId == refItem.ParentId)
					{
						// Moving down within one parent: with the item at 2 and the reference at
						// 5, rows 2 through 5 become 1 through 4 and the item takes 5, so it
						// follows the reference now at 4.
						DecrementPriority(item.TypeId, item.ParentId, item.Priority, refItem.Priority);
						item.Priority = refItem.Priority;
					}
					else
					{
						// From another parent, the item takes the slot after the reference and the
						// siblings from that slot onward shift up by one.
						item.Priority = refItem.Priority + 1;
						IncrementPriority(item.TypeId, refItem.ParentId, item.Priority, int.MaxValue);
					}
					item.ParentId = refItem.ParentId;
					break;
				case PositionType.LastChildOf:
					// Appends after the highest priority among the target parent's children, or at
					// 0 when it has none.
					item.Priority = GetNextPriority(item.TypeId, refId); ;  
					item.ParentId = refId;
					break;
			}
			Update(item);


		}

		public void Delete(EnumTypeItem item)
		{
			handler.Delete(item);

			ClearCache();
		}

		private void IncrementPriority(string typeId, long? parentId, int fromPriority, int toPriority)
		{
			var query = "update EnumTypeItems set Priority = Priority+1 where typeId=@param1 and ParentId" +
								   (parentId.HasValue ? "=@param2" : " is null") +
								   " and Priority BETWEEN @param3 and @param4";

			DBHandler dbHandler = new DBHandler();
			var command = dbHandler.BuildCommand(query);

			command.Parameters.AddWithValue("@param1", typeId);

			if (parentId != null)
				command.Parameters.AddWithValue("@param2", parentId.Value);

			command.Parameters.AddWithValue("@param3", fromPriority);
			command.Parameters.AddWithValue("@param4", toPriority);
			dbHandler.ExecuteNonQuery(command);

			ClearCache();
		}

		/// <summary>
		/// Mirror of IncrementPriority that subtracts one over the same inclusive range.
		/// </summary>
		private void DecrementPriority(string typeId, long? parentId, int fromPriority, int toPriority)
		{
			var query = "update EnumTypeItems set Priority = Priority-1 where typeId=@param1 and ParentId" +
								   (parentId.HasValue ? "=@param2" : " is null") +
								   " and Priority BETWEEN @param3 and @param4";

			DBHandler dbHandler = new DBHandler();
			var command = dbHandler.BuildCommand(query);

			command.Parameters.AddWithValue("@param1", typeId);

			if (parentId != null)
				command.Parameters.AddWithValue("@param2", parentId.Value);

			command.Parameters.AddWithValue("@param3", fromPriority);
			command.Parameters.AddWithValue("@param4", toPriority);
			dbHandler.ExecuteNonQuery(command);

			ClearCache();
		}

		/// <summary>
		/// Turns off per-update sort-key recomputation on this instance; ResumeSortKeyUpdates turns
		/// it back on and recomputes for all types at once.
		/// </summary>
		public void SuspendSortKeyUpdates()
		{
			this.updateSortKeys = false;
		}

		public void ResumeSortKeyUpdates()
		{
			this.updateSortKeys = true;
			this.UpdateAllSortKeys();
		}

		/// <summary>
		/// Checks only the given collection, not the database, for a direct child of id that is not
		/// flagged deleted.
		/// </summary>
		public bool HasChildrenThatAreNotDeleted(int id, IEnumerable<EnumTypeItem> items)
		{
			foreach (var item in items)
			{
				if (item.ParentId == id && !item.Deleted)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Overwrites OrderBy on the caller's arguments object before searching.
		/// </summary>
		public List<EnumTypeItem> SearchOrderByRankThenTitle(EnumSearchArguments searchArguments, int maxResults)
		{
			searchArguments.OrderBy = EnumSearchArguments.SortOrderType.RankThenTitle;
			return this.Search(searchArguments, maxResults);
		}

		/// <summary>
		/// The generator builds the where clause, parameters, ordering, extra select columns and a
		/// pre-select batch from the arguments; results are not cached and are localized before
		/// return.
		/// </summary>
		public List<EnumTypeItem> Search(EnumSearchArguments searchArguments, int maxResults)
		{
			var queryParts = new EnumSearchWhereClauseGenerator(searchArguments, maxResults).BuildWhereClause();
			var result = handler.Read(queryParts.WhereSql, queryParts.Parameters, maxResults, queryParts.OrderBy, queryParts.ExtraSelectList, queryParts.PreSelect, false);
			return EnumTypeLocalizer.LocalizeItems(result);
		}

		public EnumTypeItem[] GetParentsLocalized(int enumTypeItemId, bool includeSelf)
		{
			return EnumTypeLocalizer.LocalizeItems(GetParentsUnlocalized(enumTypeItemId, includeSelf));
		}

		/// <summary>
		/// Cached under its own Parents: key. The pre-select fills a table variable with the path
		/// rows from dbo.PathToEnumTypeItem, the extra select column carries each row's position
		/// into the result, and rows come back ordered by position descending, then copied for the
		/// caller.
		/// </summary>
		public EnumTypeItem[] GetParentsUnlocalized(int enumTypeItemId, bool includeSelf)
		{
			var key = "Parents:" + enumTypeItemId.ToString() + ":" + includeSelf.ToString();

			var items = ItemsCache.Get(key, EnumAppSettings.EnumItemsCacheTime, () =>
			{
				string preSelect = "\r\ndeclare @mytmp table (enumTypeItemId int primary key, position int)\r\n\r\ninsert into @mytmp(enumTypeItemId, position)\r\nselect * from dbo.PathToEnumTypeItem(@enumTypeItemId, @includeSelf)\r\n";
				string selectList = "(select position from @mytmp where enumTypeItemId = enumtypeitems.id) position";
				string whereSql = "id in (select enumTypeItemId from @mytmp)";
				Dictionary<string, object> param = new Dictionary<string, object>();
				param["@enumTypeItemId"] = enumTypeItemId;
				param["@includeSelf"] = includeSelf;
				
				var result = handler.Read(whereSql, param, int.MaxValue, "position desc", selectList, preSelect, false);

				return result.ToArray();
			});
			return Clone(items);
		}

		/// <summary>
		/// MAX over no matching rows is NULL, which comes back as DBNull, so a parent without
		/// children yields 0; otherwise the result is one more than the highest priority, for
		/// example 4 when the children use 0 to 3.
		/// </summary>
		public int GetNextPriority(string typeId, int? parentId)
		{
			DBHandler dbHandler = new DBHandler();

			string sqlCommand = "select MAX(priority) + 1 from EnumTypeItems where typeId = @typeId";
			if (parentId == null)
				sqlCommand += " and parentId is null";
			else
				sqlCommand += " and parentId = @parentId";
			SqlCommand command = dbHandler.BuildCommand(sqlCommand);
			command.Parameters.AddWithValue("@typeId", typeId);
			if (parentId != null)
				command.Parameters.AddWithValue("@parentId", parentId);

			object res = dbHandler.ExecuteScalar(command);

			return (res == DBNull.Value) ? 0 : (int)res;
		}
	}
}
