using System;

namespace PrivaVia.DBAppSettings
{
	/// <summary>
	/// The values are powers of two, so flags can be combined. A new flag needs the next free bit,
	/// which is 256.
	/// </summary>
	[Flags]
	public enum DBAppSettingFlagEnum
	{
		Empty = 0,
		HighRisk = 1,
		ClientSetting = 2,
		EnvironmentSetting = 4,
		Rest = 8,
		DoNotSupportMergeKeys = 16,
		ValueMappedBySystem = 32,
		DoNotExport = 64,
		Path = 128
	}
}
