/*
 * Describes one setting change: the new value and comment, add and delete markers, the id it was
 * cloned from, and its own confirmation flag.
 */
using System;
using System.Xml.Serialization;

namespace PrivaVia.DBAppSettings.Args
{
	/// <summary>
	/// The XmlInclude attribute lets XmlSerializer handle the custom-setting subclass when it is
	/// serialized through this base type.
	/// </summary>
	[Serializable]
	[XmlInclude(typeof(UpdateCustomDBAppSettingArgs))]
	public class UpdateDBAppSettingArgs : IUserConfirmationArgs
	{
		public int Id { get; set; }
		public int ClonedFromId { get; set; }
		public string? Name { get; set; }
		public string? TargetKey { get; set; }
		public string? Value { get; set; }
		public string? Comment { get; set; }
		public bool ToBeDeleted { get; set; }
		public bool ToBeAdded { get; set; }

		public bool Confirmed { get; set; }

		public string? UserInputName { get; set; }

		/// <summary>
		/// Gives "Name (TargetKey)", for example "Timeout (A)", or Name alone when TargetKey is
		/// null, which is null if Name is also null.
		/// </summary>
		public override string ToString()
		{
			if (TargetKey != null)
			{
				return Name + " (" + TargetKey + ")";
			}
			return Name!;
		}
	}
}
