using PrivaVia.DBAppSettings;
using PrivaVia.Utility;
namespace PrivaVia.Cabinet.Server.Server
{
	#region MergeFieldAppSettings

	/// <summary>
	/// Database-backed settings for merge fields and merge data dumps.
	/// </summary>
	public static class MergeFieldAppSettings
	{
		#region DefaultMergeFields

		/// <summary>
		/// Determines whether or not date merge fields are truncated, i.e. whether
		/// the time is cut off or not, this setting will not affect merge fields
		/// used when merging documents.
		/// </summary>
		public static readonly DBAppSetting<bool> TruncateDateMergeFields = new DBAppSetting<bool>(
			"TruncateDateMergeFields",
			false,
			"Determines whether or not date merge fields are truncated, i.e. whether the time is cut off or not, this setting will not affect merge fields used when merging documents.",
			35, DBAppSettingGroupEnum.MergeFields);

		#endregion

		#region stgHtmlMergeFields

		/// <summary>
		/// Null by default, in which case no dump file path is set.
		/// </summary>
		public static readonly DBAppSetting<string> FilePath = new DBAppSetting<string>(
			"MergeFieldFilePath",
			null,
			"If a file path is added, the stg html merge dump the datafile to the data path",
			35, DBAppSettingGroupEnum.MergeFields);

		/// <summary>
		/// Prefix of merge fields that are not merged on initial merging, but only
		/// on dedicated post-merging actions (e.g. from task guides).
		/// </summary>
		public static readonly DBAppSetting<string> PostMergePrefix = new DBAppSetting<string>(
			"PostMergePrefix",
			"postmerge_",
			"Prefix of merge fields that are not merged on initial merging, but only on dedicated post-merging actions (e.g. from task guides)",
			35, DBAppSettingGroupEnum.MergeFields);

		#endregion
	}
	#endregion
}
