/*
 * Passes user settings reads and saves through to a handler that is resolved from the object
 * container on first use; reads first turn the caller's user document id into a staff id.
 */
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Castle;
using PrivaVia.Product.F2.Common.F2UserSettings;

namespace PrivaVia.Cabinet.Server.Server.F2UserSettingsService
{
	public class F2UserSettingsService
	{
		private IF2UserSettingsHandler _f2UserSettingsHandler;

		private IF2UserSettingsHandler F2UserSettingsHandler
		{
			get
			{
				// Resolved on first access and kept in the field for later calls.
				if (_f2UserSettingsHandler == null)
				{
					_f2UserSettingsHandler = ObjectContainer.Instance.Resolve<IF2UserSettingsHandler>();
				}
				return _f2UserSettingsHandler;
			}
		}

		public F2UserSettingsService()
		{
		}

		public F2UserSettings GetSettingsForUser(GetF2UserSettingsArgs args)
		{
			// With no UserDocId the handler is asked for staff id 0, for example
			// GetSettingsForUser(0, null).
			var userDocId = args.UserDocId.HasValue
						? UserHandler.GetStaffId(args.UserDocId.Value)
						: 0;
			var settings = F2UserSettingsHandler.GetSettingsForUser(userDocId, null);
			return settings;
		}

		public void SaveSettingsForUser(F2UserSettings f2UserSettings)
		{
			F2UserSettingsHandler.SaveSettingsForUser(f2UserSettings);
		}
	}
}
