/*
 * Records one change to a setting: the user, old and new values, time and comment.
 */
using System;

namespace PrivaVia.DBAppSettings.DTOs
{
	public class DBAppSettingLogEntryDTO : ICollectionViewItemIdentifier
	{
		public int Id { get; set; }
		public string? UserName { get; set; }
		public string? OldValue { get; set; }
		public string? NewValue { get; set; }
		public DateTime LogTime { get; set; }
		public string? Comment { get; set; }

		public int GetIdentifier()
		{
			return Id.GetHashCode();
		}

		/// <summary>
		/// Uses reference equality, because this class does not override Equals, so two entries
		/// with the same Id still count as different.
		/// </summary>
		public bool AreEqual(ICollectionViewItemIdentifier obj)
		{
			return Equals(obj);
		}
	}
}
