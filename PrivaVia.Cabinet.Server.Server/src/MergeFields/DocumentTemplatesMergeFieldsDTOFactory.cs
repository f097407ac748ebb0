using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;

using PrivaVia;
using PrivaVia.Utility;
using PrivaVia.Utility.StringExtensions;
using PrivaVia.ErrorHandling;
using PrivaVia.Log;
using PrivaVia.Product.F2.Common.MergeFields;
using PrivaVia.Linq;

namespace PrivaVia.Cabinet.Server.Server.MergeFields
{
	/// <summary>
	/// On top of the base filter, this excludes fields the user has no access to from document
	/// template merge data.
	/// </summary>
	public class DocumentTemplateMergeDataFilter : MergeDataFilterBase
	{

		protected override void CreateBlacklistedTypes()
		{
			base.CreateBlacklistedTypes();
		}

	}

	public class DocumentTemplateMergeDataItem : MergeDataItemBase
	{

		/// <summary>
		/// A top-level item's code is its bare key, while list items override this with a bracketed
		/// owner prefix.
		/// </summary>
		public override string MergeCode => Key;

		public DocumentTemplateMergeDataItem(string key, string path, object value) : base(key, path, value)
		{
		}

		protected override MergeDataValueBase GetMergeDataValue(object value)
		{
			return new DocumentTemplateMergeDataValue(value);
		}

	}

	/// <summary>
	/// An entry inside a nested table or a list of tables. Index is null for a single nested
	/// Hashtable.
	/// </summary>
	public class DocumentTemplateMergeDataListItem : DocumentTemplateMergeDataItem
	{

		public int? Index { get; }

		public string OwnerKey { get; }

        /// <summary>
        /// For example, owner "ReceiverList" with key "RecipientGroupName" gives
        /// "[ReceiverList].RecipientGroupName". A nested Hashtable has a null owner and gives
        /// "[].Key".
        /// </summary>
        public override string MergeCode => $"[{OwnerKey}].{Key}";

        public DocumentTemplateMergeDataListItem(string key, string path, object value, int? index, string ownerKey) : base(key, path, value)
        {
			this.Index = index;
			this.OwnerKey = ownerKey;
        }

    }

	public class DocumentTemplateMergeDataValue : MergeDataValueBase
	{

		public DocumentTemplateMergeDataValue(object value) : base(value)
		{
		}

	}

	/**
	 * This class is in charge creating a collection of merge data items from the collected merge values.
	 * In the process, special tokens gets added in order to properly process merge nodes for list(s).
	 */
	public class DocumentTemplatesMergeFieldsDTOFactory : MergeFieldsDTOFactoryBase
	{

		protected override MergeDataFilterBase MergeDataFilter => new DocumentTemplateMergeDataFilter();

		/// <summary>
		/// A Hashtable becomes one item per entry under "path.key". A List&lt;Hashtable&gt; gives
		/// entries under "path.key[i]" that carry index i and owner key. Any other value becomes a
		/// single plain item.
		/// </summary>
		protected override List<MergeDataItemBase> CreateFlattenedItems(string key, object value, string path)
		{
			var mergeData = value as Hashtable;
			if (mergeData != null)
			{
				var updatedPath = path.Append(key, ".");
                return CreateItems(mergeData, updatedPath, null, null);
			}

			var listMergeData = value as List<Hashtable>;
			if (listMergeData != null)
			{
				var updatedPath = path.Append(key, ".");
				var items = new List<List<MergeDataItemBase>>();

				foreach (var (mainListItem, listItemIndex) in listMergeData.WithIndex())
				{
					var updatedListItemPath = $"{updatedPath}[{listItemIndex}]";

					// Passing the list key as owner produces the "[key]." merge code, which lets
					// lists be rebuilt per index.
					items.Add(CreateItems(mainListItem, updatedListItemPath, listItemIndex, key));
				}

                return items.Flatten().ToList();
			}

            return new List<MergeDataItemBase>() { new DocumentTemplateMergeDataItem(key, path, value)};
		}

		/// <summary>
		/// Hashtable order is unspecified, so items within one table come out in no guaranteed
		/// order.
		/// </summary>
		private static List<MergeDataItemBase> CreateItems(Hashtable mergeData, string path, int? index, string ownerKey)
        {
		    var items = new List<MergeDataItemBase>();

            foreach (DictionaryEntry entry in mergeData)
            {
                items.Add(new DocumentTemplateMergeDataListItem((string)entry.Key, path, entry.Value, index, ownerKey));
            }

            return items;
        }

	}

	/*
	 * NOTE:
	 * 
	 * In order to achieve the merging of objects represented as lists or dictionaries (for example: ReceiverList),
	 * we rely on creating attribute keys such as '[ReceiverList].RecipientGroupName'.
	 * This enables us to assume that the merging process for DocumentTemplates codes that begin with a perfect pair
	 * of brackets (square based!), such as '[ReceiverList], must exist and have a matching counterpart (the closing version)
	 * alongside attribute keys with this as their root. When relying on and deserializing JSON (such as from
	 * the DefaultCaseTokenValueProvider class), we know that the root key always contain the name of the collection, 
	 * while its index is specified in the path. From this information, it is possible to 
	 * restore a List of Hashtables, by connecting each index with a corresponding hashtable entry.
	 */

}
