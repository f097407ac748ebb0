using System;
using PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server.OutOfOffice
{
	/// <summary>Contains information which administrative users have seen that a Party has out of office settings enabled.</summary>
	[Relation("OutOfOfficeSeen")]
	public class OutOfOfficeSeen
	{
		#region Properties

		[Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true, ColumnName = "Id")]
		public int Id { get; set; }

		public int OutOfOfficeSettingsId { get; set; }

		public int SeenByStaffId { get; set; }

		public DateTime SeenDate { get; set; }

		#endregion Properties

	}
}
