using System;
using PrivaVia.Database.Generic;

namespace PrivaVia.Product.F2.Common.Reminder
{
	/// <summary>
	/// A user's reminder on a dossier, one row of the F2Reminder table. It falls due at RemindDate
	/// plus SnoozeTime minutes, until it is dismissed.
	/// </summary>
	[Serializable]
	[Relation("F2Reminder")]
	public class F2Reminder
	{
		[Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
		public int Id { get; set; }

		public int UserId { get; set; }

		public long DossierId { get; set; }

		public string Description { get; set; }

		public DateTime RemindDate { get; set; }

		public DateTime CreatedDate { get; set; }

		public DateTime? Dismissed { get; set; }

		public int? SnoozeTime { get; set; }

		public string SoundFile { get; set; }

		public bool SentToSignalR { get; set; }

		/// <summary>
		/// True while the reminder's dossier lies in the bin.
		/// </summary>
		[Mapping(Field.Derived, Sql = "cast(case when (select BinnedDate from Node where Node.Id = F2Reminder.DossierId) is null then 0 else 1 end as bit)")]
		public bool DossierBinned { get; set; }
	}
}
