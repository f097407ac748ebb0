using System;

namespace PrivaVia.DBAppSettings
{
	/// <summary>
	/// The values are powers of two, so flags can be combined. The bits up to 1 << 30 are taken.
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
		Path = 128,
		Advanced = 1 << 8,
		Cached = 1 << 9,
		CanBePlacedInSelfServiceLogin = 1 << 10,
		CustomType = 1 << 11,
		DefaultsToOptIn = 1 << 12,
		DefaultsToOptOut = 1 << 13,
		DisplayAppSetting = 1 << 14,
		EnableSetAll = 1 << 15,
		Guide = 1 << 16,
		Hidden = 1 << 17,
		Incomming = 1 << 18,
		IsTranslated = 1 << 19,
		IsValueOverridable = 1 << 20,
		MultiLine = 1 << 21,
		NoChangeTracking = 1 << 22,
		ObjectSpecific = 1 << 23,
		Office = 1 << 24,
		OnlyInsert = 1 << 25,
		ParseAsArray = 1 << 26,
		ReadOnly = 1 << 27,
		RequiresRestart = 1 << 28,
		ToolOnly = 1 << 29,
		UxCompatible = 1 << 30
	}
}
