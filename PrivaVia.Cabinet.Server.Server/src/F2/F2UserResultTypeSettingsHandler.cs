/*
 * Keeps one result type settings row per staff member and result type. Saves stamp each item with
 * the current user's StaffId and then create or update it, and reads return the stored entities
 * unchanged. Unlike list settings, an existing row is overwritten with no timestamp check.
 */
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.F2UserSettings;
using log4net;

namespace PrivaVia.Cabinet.Server.Server.F2;

public class F2UserResultTypeSettingsHandler
{
	private readonly EsdhUserInfo UserInfo;

	private readonly ILog Logger;

	private GenericHandler<F2UserResultTypeSettings> Handler { get; set; }

	public F2UserResultTypeSettingsHandler(EsdhUserInfo uinf)
	{
		Handler = new GenericHandler<F2UserResultTypeSettings>();
		UserInfo = uinf;
		Logger = LogManager.GetLogger(typeof(F2UserResultTypeSettings));
	}

	public List<F2UserResultTypeSettings> GetResultTypeSettingsForUser()
	{
		Logger.DebugFormat("Getting F2UserSimplePreviewSettings for user {0}", UserInfo.Username);
		Dictionary<string, object> stringParameters = new Dictionary<string, object> { 
		{
			"@staffId",
			UserInfo.StaffId
		} };
		return Handler.Read("staffId = @staffId", stringParameters);
	}

	public void SaveResultTypeSettingsForUser(IEnumerable<F2UserResultTypeSettings> resultTypeSettings)
	{
		Logger.Debug("Updating or creating F2UserResultTypeSettings for user " + UserInfo.Username);
		foreach (F2UserResultTypeSettings setting in resultTypeSettings)
		{
			// This changes the caller's objects, and any StaffId they carried is replaced by the
			// current user's.
			setting.StaffId = UserInfo.StaffId;
			CreateOrUpdateSetup(setting);
		}
	}

	public List<F2UserResultTypeSettings> SaveAndReturnResultTypeSettingsForUser(IEnumerable<F2UserResultTypeSettings> resultTypeSettings)
	{
		SaveResultTypeSettingsForUser(resultTypeSettings);
		return GetResultTypeSettingsForUser();
	}

	private F2UserResultTypeSettings GetResultTypeSetting(int resultType)
	{
		Dictionary<string, object> stringParameters = new Dictionary<string, object>
		{
			{
				"@staffId",
				UserInfo.StaffId
			},
			{ "@resultType", resultType }
		};
		// Only the first match is used if more than one row shares the staff and result type.
		return Handler.Read("staffId = @staffId and resultType = @resultType", stringParameters).FirstOrDefault();
	}

	private void CreateOrUpdateSetup(F2UserResultTypeSettings resultTypeSettings)
	{
		Handler.ConvertDuplicateKeyViolation(delegate
		{
			// ResultType is cast to int so it can be passed as the query parameter.
			F2UserResultTypeSettings dbSettings = GetResultTypeSetting((int)resultTypeSettings.ResultType);
			if (dbSettings == null)
			{
				Handler.Create(resultTypeSettings);
			}
			else
			{
				// The stored Id is copied so the whole incoming entity replaces the existing row.
				resultTypeSettings.Id = dbSettings.Id;
				Handler.Update(resultTypeSettings);
			}
		});
	}
}
