/*
 * Thin wrapper over the generic handler for unit settings that reads by DocId and passes updates
 * and creates through unchanged.
 */
using PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server.OutOfOffice
{
	public class OutOfOfficeSettingsForUnitHandler
	{
		#region Properties

		private GenericHandler<OutOfOfficeSettingsForUnit> Handler { get; set; }

		#endregion Properties

		#region Constructor

		public OutOfOfficeSettingsForUnitHandler()
		{
			Handler = new GenericHandler<OutOfOfficeSettingsForUnit>();
		}

		#endregion Constructor

		public OutOfOfficeSettingsForUnit GetSettings(int docId)
		{
			var list = Handler.Read("DocId = @param1", docId);
			// Zero rows and several rows both yield a fresh unsaved object with Id 0 and the
			// requested DocId, which callers treat as nothing stored.
			var settings = list.Count != 1
				? new OutOfOfficeSettingsForUnit { DocId = docId }
				: list[0];
			return settings;
		}

		public void Update(OutOfOfficeSettingsForUnit settings)
		{
			Handler.Update(settings);
		}

		public void Create(OutOfOfficeSettingsForUnit settings)
		{
			Handler.Create(settings);
		}
	}
}
