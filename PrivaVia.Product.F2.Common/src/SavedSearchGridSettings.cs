/*
 * Links one saved search to one grid settings record by their ids, mapped to the
 * "SavedSearchGridSettings" relation. The SavedSearch and GridSettings navigation properties are
 * marked ignored by the mapping, so only the three ids are stored. The copy constructor and
 * CopyAllFrom copy all five properties, and the two object references end up shared between source
 * and copy.
 */
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.GridSettings;
using log4net;

namespace PrivaVia.Product.F2.Common
{
	[Relation("SavedSearchGridSettings")]
	public class SavedSearchGridSettings
	{
		[Mapping(Field.PrimaryKey, ColumnName = "id", PrimaryKeyAutoIncrement = true)]
		public long Id { get; set; }
		public long SavedSearchId { get; set; }
		public long GridSettingsId { get; set; }
		[Mapping(Field.Ignored)]
		public SavedSearch SavedSearch { get; set; }
		[Mapping(Field.Ignored)]
		public GridSettingsDTO GridSettings { get; set; }

		public SavedSearchGridSettings()
        {

        }

		public SavedSearchGridSettings(long id, long savedSearchId, long gridSettingsId)
        {
			Id = id;
			SavedSearchId = savedSearchId;
			GridSettingsId = gridSettingsId;
		}
		public SavedSearchGridSettings(SavedSearchGridSettings savedSearchGridSettings)
		{
			CopyAllFrom(savedSearchGridSettings);
		}
		/// <summary>
		/// copyFrom must not be null. The existing Id is overwritten too, so the copy points at the
		/// same row.
		/// </summary>
		public void CopyAllFrom(SavedSearchGridSettings copyFrom)
		{
			Id = copyFrom.Id;
			SavedSearchId = copyFrom.SavedSearchId;
			GridSettingsId = copyFrom.GridSettingsId;
			SavedSearch = copyFrom.SavedSearch;
			GridSettings = copyFrom.GridSettings;
		}

		public static ILog logger = LogManager.GetLogger(typeof(SavedSearchGridSettings));
	}
}
