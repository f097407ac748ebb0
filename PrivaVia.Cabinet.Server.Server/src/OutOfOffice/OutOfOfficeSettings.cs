/*
 * Shared out-of-office fields mapped to the OutOfOfficeSettings table and extended by the user and
 * unit subclasses. One constructor copies the four values from the save arguments, and PopulateDTO
 * copies the same four back out for the subclasses' ToDTO methods.
 */
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.OutOfOffice;

namespace PrivaVia.Cabinet.Server.Server.OutOfOffice
{
	/// <summary>Class that contains the logic to save and retrieve out of office settings for users and other parties.</summary>
	[Relation("OutOfOfficeSettings")]
	public class OutOfOfficeSettings
	{
		#region Properties

		/// <summary>
		/// The database generates the id; 0 means not yet stored, which the service's
		/// create-or-update check relies on.
		/// </summary>
		[Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
		public int Id { get; set; }

		public string Message { get; set; }

		public System.DateTime? StartDate { get; set; }

		public System.DateTime? EndDate { get; set; }

		public bool Enabled { get; set; }

		#endregion Properties

		#region Constructor

		public OutOfOfficeSettings()
		{
		}

		public OutOfOfficeSettings(SaveOutOfOfficeSettingsArgs args)
		{
			Message = args.Message;
			StartDate = args.StartDate;
			EndDate = args.EndDate;
			Enabled = args.Enabled;
		}

		#endregion Constructor


		public void PopulateDTO(OutOfOfficeSettingsDTO dto)
		{
			dto.Message = Message;
			dto.StartDate = StartDate;
			dto.EndDate = EndDate;
			dto.Enabled = Enabled;
		}
	}
}
