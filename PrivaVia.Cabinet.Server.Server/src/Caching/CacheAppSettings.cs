using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using PrivaVia.Product.F2.Common;
using PrivaVia.DBAppSettings;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.Caching
{
	public static class CacheAppSettings
	{
		/// <summary>
		/// Four-part default interval; the meaning of each position is set by the code that reads
		/// it.
		/// </summary>
		public static readonly AppSetting<int[]> CacheInterval = new AppSetting<int[]>("CacheInterval", new[]
		{
			0,
			0,
			5,
			0
		});

		/// <summary>
		/// Standard delay for automatic updating of touched lists
		/// </summary>
		public static readonly AppSetting<int?> DefaultAutoUpdateInterval = new AppSetting<int?>("DefaultAutoUpdateInterval", null);

		/// <summary>
		/// Customer specific delay for automatic updating of Desktop dossier list. Overrides DefaultAutoUpdateInterval.
		/// </summary>
		public static readonly AppSetting<int?> DesktopAutoUpdateInterval = new AppSetting<int?>("DesktopAutoUpdateInterval", null);

		/// <summary>
		/// Customer specific delay for automatic updating of Desktop inbox lists. Overrides DefaultAutoUpdateInterval.
		/// </summary>
		public static readonly AppSetting<int?> InboxAutoUpdateInterval = new AppSetting<int?>("InboxAutoUpdateInterval", null);

		/// <summary>
		/// Customer specific delay for automatic updating of Desktop unit load list. Overrides DefaultAutoUpdateInterval.
		/// </summary>
		public static readonly AppSetting<int?> DesktopUnitAutoUpdateInterval = new AppSetting<int?>("DesktopUnitAutoUpdateInterval", null);
		/// <summary>
		/// Customer specific delay for automatic updating of Desktop unit inbox list. Overrides DefaultAutoUpdateInterval.
		/// </summary>
		public static readonly AppSetting<int?> InboxUnitAutoUpdateInterval = new AppSetting<int?>("InboxUnitAutoUpdateInterval", null);

		/// <summary>
		/// Customer specific delay for automatic updating in Management Cabinet of the catalogs content and additional content.
		/// Overrides DefaultAutoUpdateInterval.
		/// </summary>
		public static readonly AppSetting<int?> ManagementCabinetAutoUpdateInterval = new AppSetting<int?>("ManagementCabinetAutoUpdateInterval", null);

		/// <summary>
		/// Specifies the time before the unread count is refreshed after role unread count events (with a check that it has been update since dossier active events ended)
		/// </summary>
		public static readonly AppSetting<long?> InboxesUnreadCountUpdateInterval = new AppSetting<long?>("InboxesUnreadCountUpdateInterval", null);

		//The Search modules that should auto update their searches after navigating from that module or the outlook quicktrigger, these module also have checkboxes in the Personal settings
		public static readonly AppSetting<bool> AutoRefreshDossiers = new AppSetting<bool>("IntervalSearch.AutoRefreshDossiers", false);
		/// <summary>
		/// Each flag defaults to off, so no search module auto-refreshes unless configured.
		/// </summary>
		public static readonly AppSetting<bool> AutoRefreshCases = new AppSetting<bool>("IntervalSearch.AutoRefreshCases", false);
		public static readonly AppSetting<bool> AutoRefreshDocuments = new AppSetting<bool>("IntervalSearch.AutoRefreshDocuments", false);
		public static readonly AppSetting<bool> AutoRefreshRequisitions = new AppSetting<bool>("IntervalSearch.AutoRefreshRequisitions", false);
		public static readonly AppSetting<bool> AutoRefreshPersonalFolders = new AppSetting<bool>("IntervalSearch.AutoRefreshPersonalFolders", false);
		public static readonly AppSetting<bool> AutoRefreshPublicFolders = new AppSetting<bool>("IntervalSearch.AutoRefreshPublicFolders", false);

		/// <summary>
		/// Used to control to which F2 Desktop clients SignalR push-events for dossier location actions are dispatched.
		/// </summary>
		public static readonly DBAppSetting<bool> DisableDesktopPushOfDossierLocationEvents = new DBAppSetting<bool>(
			"DisableDesktopPushOfDossierLocationEvents",
			false,
			"Disables dispatch of SignalR push-events for dossier location actions to the F2 Desktop client",
			(int) DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.General);

		/// <summary>
		/// Used to control to which F2 Desktop clients SignalR push-events for dossier last modified actions are dispatched.
		/// </summary>
		public static readonly DBAppSetting<bool> DisableDesktopPushOfDossierLastModifiedEvents = new DBAppSetting<bool>(
			"DisableDesktopPushOfDossierLastModifiedEvents",
			true,
			"Disables dispatch of SignalR push-events for dossier last modified actions to the F2 Desktop client",
			(int) DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.General);

		/// <summary>
		/// Used to control to which F2 Desktop clients SignalR push-events for dossier last modified actions are dispatched.
		/// </summary>
		public static readonly DBAppSetting<bool> OnlyPushOfDossierLastModifiedEventsForUsersWithReadAccess = new DBAppSetting<bool>(
			"OnlyPushOfDossierLastModifiedEventsForUsersWithReadAccess",
			true,
			"Dispatch of SignalR push-events for dossier last modified actions to the F2 Desktop client only pushes to users with read access",
			(int) DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.General);

		/// <summary>
		/// Used to control push delay for on-behalf-of inboxes - given in seconds.
		/// </summary>
		public static readonly DBAppSetting<int> OnBehalfOfInboxesPushDelayInterval = new DBAppSetting<int>(
			"OnBehalfOfInboxesPushDelayInterval",
			10,
			"Determines with which interval - in seconds - push messages for on-behalf-of inboxes should be delayed (and accumulated) before unread count is fetched - 0 means no delay",
			(int) DBAppSettingPrivileges.PrivaViaSetter,
			new List<DBAppSettingGroupEnum> { DBAppSettingGroupEnum.General, DBAppSettingGroupEnum.Dossier },
			DBAppSettingFlagEnum.Advanced);
	}
}
