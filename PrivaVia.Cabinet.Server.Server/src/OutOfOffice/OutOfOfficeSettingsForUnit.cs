/*
 * Unit variant of the settings, stored in its own table that links to the base row through
 * OutOfOfficeSettingsId and is keyed by the unit's DocId.
 */
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.OutOfOffice;

namespace PrivaVia.Cabinet.Server.Server.OutOfOffice
{
	/// <summary>
	/// OutOfOfficeSettings for parties that are not users (e.g. units or groups)
	/// </summary>
	/// <seealso cref="PrivaVia.Cabinet.Server.Server.OutOfOffice.OutOfOfficeSettings" />
	[Relation("OutOfOfficeSettingsForUnit", BaseTypeRelationColumn = "OutOfOfficeSettingsId")]
	public class OutOfOfficeSettingsForUnit : OutOfOfficeSettings
	{
		public int DocId { get; set; }

		public OutOfOfficeSettingsForUnit() { }

		public OutOfOfficeSettingsForUnit(SaveOutOfOfficeSettingsForUnitArgs args) : base(args)
		{
			DocId = args.DocId;
		}

		/// <summary>
		/// Sets DocId directly and leaves the shared fields to the base class's PopulateDTO.
		/// </summary>
		public OutOfOfficeSettingsForUnitDTO ToDTO()
		{
			var dto = new OutOfOfficeSettingsForUnitDTO
			{
				DocId = DocId
			};
			PopulateDTO(dto);
			
			return dto;
		}
	}
}
