/*
 * User variant of the settings, stored in its own table that links to the base row through
 * OutOfOfficeSettingsId and is tied to a staff id.
 */
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.OutOfOffice;

namespace PrivaVia.Cabinet.Server.Server.OutOfOffice
{
	/// <summary>Out of office settings for users</summary>
	[Relation("OutOfOfficeSettingsForUser", BaseTypeRelationColumn = "OutOfOfficeSettingsId")]
	public class OutOfOfficeSettingsForUser : OutOfOfficeSettings
	{
		#region Properties

		public int StaffId { get; set; }

		#endregion Properties

		#region Constructor

		public OutOfOfficeSettingsForUser()
		{

		}

		/// <summary>
		/// StaffId stays 0 here; the service fills it from the current user before saving.
		/// </summary>
		public OutOfOfficeSettingsForUser(SaveOutOfOfficeSettingsArgs args)
			: base(args)
		{

		}

		public OutOfOfficeSettingsDTO ToDTO()
		{
			var dto = new OutOfOfficeSettingsDTO();
			PopulateDTO(dto);

			return dto;
		}

		#endregion Constructor
	}
}
