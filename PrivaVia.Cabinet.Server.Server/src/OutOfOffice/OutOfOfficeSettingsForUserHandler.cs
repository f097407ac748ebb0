/*
 * Thin wrapper over the generic handler for user settings that reads by staff id and passes
 * updates and creates through unchanged.
 */
using PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server.OutOfOffice
{
	public class OutOfOfficeSettingsForUserHandler
	{
		#region Properties

		private GenericHandler<OutOfOfficeSettingsForUser> Handler { get; set; }

		#endregion Properties

		#region Constructor

		public OutOfOfficeSettingsForUserHandler()
		{
			Handler = new GenericHandler<OutOfOfficeSettingsForUser>();
		}

		#endregion Constructor

		public OutOfOfficeSettingsForUser GetSettings(int staffId)
		{
			var list = Handler.Read("staffId = @param1", staffId);
			// Zero rows and several rows both give an unsaved object with Id 0 and the requested
			// StaffId; for example, a user with nothing saved gets Enabled false.
			var settings = list.Count != 1
				? new OutOfOfficeSettingsForUser { StaffId = staffId }
				: list[0];
			return settings;
		}

		public void Update(OutOfOfficeSettingsForUser settings)
		{
			Handler.Update(settings);
		}

		public void Create(OutOfOfficeSettingsForUser settings)
		{
			Handler.Create(settings);
		}
	}
}
