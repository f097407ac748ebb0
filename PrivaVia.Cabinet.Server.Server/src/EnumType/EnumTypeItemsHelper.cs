/*
 * Generates external ids for enumeration items in a batch, taking the abbreviation when present or
 * else a path built from the type title and ancestor titles. A caller builds an id-to-item map
 * with CreateItemsDictionary and passes one set of already used ids across calls, which
 * CreateUniqueExternalId extends; clashing ids get a numbered suffix and can be reported in a
 * duplicates list.
 */
using System.Collections.Generic;
using System.Text;
using PrivaVia.Database;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.EnumType
{
	public class EnumTypeItemsHelper
	{
		/// <summary>
		/// Records an item whose generated id collided, with the truncated base id and the suffixed
		/// id it received.
		/// </summary>
		public class DuplicateExternalId
		{
			public int Id { get; set; }
			public string OriginalExternalId { get; set; }
			public string NewUniqueExternalId { get; set; }
			public bool IsActive { get; set; }	
		}

		/// <summary>
		/// Sets item.ExternalId; a blank or whitespace abbreviation falls back to the title path.
		/// </summary>
		public static void CreateExternalId(EnumTypeItem item, HashSet<string> createdExternalIds, Dictionary<int, EnumTypeItem> itemsFromId, List<DuplicateExternalId> duplicates, bool isActive, string enumTypeTitle)
		{
			string nonUniqueExternalId;
			if (!string.IsNullOrWhiteSpace(item.Abbreviation))
				nonUniqueExternalId = item.Abbreviation;
			else
				nonUniqueExternalId = CreateExternalIdFromTitles(item, itemsFromId, enumTypeTitle);
			
			item.ExternalId = CreateUniqueExternalId(nonUniqueExternalId, createdExternalIds, duplicates, isActive, item);
		}

		/// <summary>
		/// Prepends ancestor titles while the parent is in the map, stopping at an unknown parent
		/// or a null entry; for type Color, ancestors Warm then Red and title Crimson it returns
		/// Color_Warm_Red_Crimson.
		/// </summary>
		private static string CreateExternalIdFromTitles(EnumTypeItem item, Dictionary<int, EnumTypeItem> itemsFromId, string enumTypeTitle)
		{
			StringBuilder builder = new StringBuilder();

			int? parentId = item.ParentId;
			while (parentId.HasValue && itemsFromId.ContainsKey(parentId.Value))
			{
				var parentItem = itemsFromId[parentId.Value];
				if (parentItem != null)
				{
					builder.Insert(0, parentItem.Title + "_");
					parentId = parentItem.ParentId;
				}
				else
				{
					parentId = null;
				}
			}

			if (!string.IsNullOrWhiteSpace(enumTypeTitle))
				builder.Insert(0, enumTypeTitle + "_");

			builder.Append(item.Title);

			return builder.ToString();
		}

		private static string CreateUniqueExternalId(string externalId, HashSet<string> createdExternalIds, List<DuplicateExternalId> duplicates, bool isActive, EnumTypeItem item) 
		{
			// The base is cut to 249 characters before any suffix is added, so a suffixed id can
			// be longer.
			string nonUniqueExternalId = externalId.Length > 249 ? externalId.Substring(0, 249) : externalId;
			string uniqueExternalId = nonUniqueExternalId;

			bool wasDuplicate = false;
			int i = 0;
			// HashSet.Add returns false for an id already taken; Red then becomes Red(0), then
			// Red(1) and so on until one is free.
			while (!createdExternalIds.Add(uniqueExternalId))
			{
				wasDuplicate = true;
				uniqueExternalId = $"{nonUniqueExternalId}({i++})";

				// Safety net for infinite loop, shouldn't happen but if it does something is very wrong
				if (i == 1000)
					throw new ValidationException("We have too many instances of the equivalent external id, something must be wrong!");
			}

			// Duplicates are recorded only when a list is supplied.
			if (duplicates != null && wasDuplicate)
			{
				duplicates.Add(new DuplicateExternalId { Id = item.Id, IsActive = isActive, OriginalExternalId = nonUniqueExternalId, NewUniqueExternalId = uniqueExternalId });
			}

			return uniqueExternalId;
		}

		/// <summary>
		/// A repeated id keeps the last item listed.
		/// </summary>
		public static Dictionary<int, EnumTypeItem> CreateItemsDictionary(List<EnumTypeItem> items)
		{ 
			Dictionary<int, EnumTypeItem> itemsFromId = new Dictionary<int, EnumTypeItem>();
			foreach (var item in items)
				itemsFromId[item.Id] = item;
			return itemsFromId;
		}

    }
}
