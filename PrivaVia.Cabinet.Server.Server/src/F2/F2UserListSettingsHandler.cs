/*
 * Stores and reads per-staff list layout settings through a generic database handler, keyed by
 * staffId and listId; rows with a null staffId act as the shared layout for a list. The staff
 * identity is fixed at construction, either passed in or taken from the current user service.
 * Every save path goes through CreateOrUpdateSetup, which looks up the matching row and either
 * creates it or updates it. An update happens only when the incoming LastUpdated is not older than
 * the stored one, and each write stamps LastUpdated with the current time. Reads return DTOs
 * converted from the stored rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Castle;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.F2UserSettings;
using PrivaVia.Utility;
using log4net;

namespace PrivaVia.Cabinet.Server.Server.F2;

public class F2UserListSettingsHandler
{
	private readonly EsdhUserInfo UserInfo;

	private readonly ILog Logger;

	private GenericHandler<F2UserListSettings> Handler { get; set; }

	public F2UserListSettingsHandler()
		: this(ObjectContainer.Instance.Resolve<ICurrentUserService>().Context.CurrentUserInfo)
	{
	}

	public F2UserListSettingsHandler(EsdhUserInfo uinf)
	{
		Handler = new GenericHandler<F2UserListSettings>();
		UserInfo = uinf;
		Logger = LogManager.GetLogger(typeof(F2UserListSettings));
	}

	public List<F2UserListSettingsDTO> GetListSettingsForUser()
	{
		Logger.Debug("Getting F2UserSimplePreviewSettings for user " + UserInfo.Username);
		Dictionary<string, object> stringParameters = new Dictionary<string, object> { 
		{
			"@staffId",
			UserInfo.StaffId
		} };
		List<F2UserListSettings> settings = Handler.Read("staffId = @staffId", stringParameters);
		return settings.Select((F2UserListSettings s) => s.ToDTO()).ToList();
	}

	public void OverwriteListSettingsForUser(F2UserListSettings listSettings, int? staffId)
	{
		// The given staffId only steers the lookup for settings that carry a StaffId; null falls
		// back to the current user, and settings with a null StaffId are checked against the
		// shared row instead.
		CreateOrUpdateSetup(listSettings, staffId);
	}

	public void SaveListSettingsForUser(IEnumerable<F2UserListSettingsDTO> listSettings)
	{
		Logger.Debug("Updating or creating F2UserListSettings for user " + UserInfo.Username);
		foreach (F2UserListSettingsDTO setting in listSettings)
		{
			// Each DTO becomes an entity bound to the current user's StaffId, so a caller cannot
			// write another staff member's rows through this method.
			CreateOrUpdateSetup(new F2UserListSettings(UserInfo.StaffId, setting));
		}
	}

	public List<F2UserListSettingsDTO> SaveAndReturnListSettingsForUser(IEnumerable<F2UserListSettingsDTO> listSettings)
	{
		SaveListSettingsForUser(listSettings);
		return GetListSettingsForUser();
	}

	public List<F2UserListSettingsDTO> SaveListSettingsForAllUsers(IEnumerable<F2UserListSettingsDTO> listSettings)
	{
		Logger.DebugFormat("Updating or creating F2UserListSettings for all users");
		foreach (F2UserListSettingsDTO setting in listSettings)
		{
			// A null staffId marks the layout as shared, and the existence check looks up the
			// shared row.
			CreateOrUpdateSetup(new F2UserListSettings(null, setting));
		}
		// The result is the current user's rows, read by staffId, and not the shared rows just
		// written.
		return GetListSettingsForUser();
	}

	public F2UserListSettings GetListSettingsFromUserAndListId(int staffId, string listId)
	{
		List<F2UserListSettings> listSettings = Handler.Read("staffId = @param1 and listId = @param2", staffId, listId);
		// No match and more than one match both yield null.
		if (listSettings.Count == 1)
		{
			return listSettings.First();
		}
		return null;
	}

	public F2UserListSettingsDTO GetSharedListSetting(string listId)
	{
		List<F2UserListSettings> result = Handler.Read("staffId is null and listId = @listId", new Dictionary<string, object> { 
		{
			"@listId",
			listId
		} });
		if (result.Count > 1)
		{
			throw new Exception("Found more than one ListSetting for listId: " + listId + " and no staffId.");
		}
		// A missing shared layout gives an empty DTO rather than null, so callers always get an
		// object back.
		return (result.Count == 1) ? result[0].ToDTO() : new F2UserListSettingsDTO();
	}

	private F2UserListSettings GetListSettingsHelper(string listId, int? staffId = null)
	{
		Dictionary<string, object> stringParameters = new Dictionary<string, object>
		{
			{
				"@staffId",
				staffId ?? UserInfo.StaffId
			},
			{ "@listId", listId }
		};
		// If several rows match, the first one returned by the read is used.
		return Handler.Read("staffId = @staffId and listId = @listId", stringParameters).FirstOrDefault();
	}

	private void CreateOrUpdateSetup(F2UserListSettings listSettings, int? staffId = null)
	{
		// Settings without a ListId cannot be matched to a row, so nothing is written for them.
		if (listSettings == null || string.IsNullOrEmpty(listSettings.ListId))
		{
			return;
		}
		Handler.ConvertDuplicateKeyViolation(delegate
		{
			// A layout without a staffId is the shared one, so the shared row is looked up.
			F2UserListSettings dbSettings = listSettings.StaffId == null
				? Handler.Read("staffId is null and listId = @listId", new Dictionary<string, object> { { "@listId", listSettings.ListId } }).FirstOrDefault()
				: GetListSettingsHelper(listSettings.ListId, staffId);
			// An Id of 0 is treated as a row that was never stored.
			if (dbSettings != null && dbSettings.Id != 0L)
			{
				// Nullable.Compare orders null before any value, so the update runs when incoming
				// is newer or equal, or stored is null. With incoming 10:00 and stored 10:05 the
				// result is -1 and the write is dropped silently, as it is when incoming is null
				// and stored is set.
				if (Nullable.Compare(listSettings.LastUpdated, dbSettings.LastUpdated) > -1)
				{
					// Copying the stored Id makes Update target the existing row instead of a new
					// one.
					listSettings.Id = dbSettings.Id;
					listSettings.LastUpdated = DateTimeUtility.GetPrivaViaNow();
					Handler.Update(listSettings);
				}
			}
			else
			{
				listSettings.LastUpdated = DateTimeUtility.GetPrivaViaNow();
				Handler.Create(listSettings);
			}
		});
	}
}
