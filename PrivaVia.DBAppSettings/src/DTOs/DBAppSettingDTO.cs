/*
 * Carries one setting's display and edit data: value, default, type, flags, groups, possible
 * values and custom-type payload. Identity rests only on Name and TargetKey, because Equals,
 * GetHashCode and GetIdentifier all hash the string "Name_TargetKey", so Id, Value and the other
 * fields play no part.
 */
using System;
using System.Collections.Generic;

namespace PrivaVia.DBAppSettings.DTOs
{
	public class DBAppSettingDTO : ICollectionViewItemIdentifier
	{
		public int Id { get; set; }
		public string? Name { get; set; }
		public string? Description { get; set; }
		public string? Value { get; set; }
		public string? ChangedInF2Version { get; set; }
		public bool IsCustomType { get; set; }
		public string? TypeName { get; set; }
		public string? TypeAssemblyQualifiedName { get; set; }
		public string? DefaultValue { get; set; }
		public bool CanEdit { get; set; }
		public string? TargetKey { get; set; }
		public List<int>? Privileges { get; set; }
		public List<string>? Flags { get; set; }
		public List<string> Groups { get; set; }
		public List<string>? PossibleValues { get; set; }
		public bool MultiValueType { get; set; }
		public DateTime? LatestLogTime { get; set; }
		public string? CustomDTOTypeName { get; set; }
		public string? CustomDTOTypeValue { get; set; }

		/// <summary>
		/// Starts Flags, Groups and PossibleValues as empty lists, while Privileges stays null.
		/// </summary>
		public DBAppSettingDTO()
		{
			Flags = new List<string>();
			Groups = new List<string>();
			PossibleValues = new List<string>();
		}

		/// <summary>
		/// Builds an unsaved copy by setting Id to 0 and clearing LatestLogTime; Groups, Flags and
		/// PossibleValues reuse the source's list instances, so a change to one list shows in both
		/// objects, and Privileges is not copied and stays null.
		/// </summary>
		public DBAppSettingDTO(DBAppSettingDTO copyFrom)
		{
			Id = 0; // New setting
			Name = copyFrom.Name;
			Description = copyFrom.Description;
			DefaultValue = copyFrom.DefaultValue;
			Value = copyFrom.Value;
			ChangedInF2Version = copyFrom.ChangedInF2Version;
			IsCustomType = copyFrom.IsCustomType;
			TypeName = copyFrom.TypeName;
			TypeAssemblyQualifiedName = copyFrom.TypeAssemblyQualifiedName;
			CanEdit = copyFrom.CanEdit;
			Groups = copyFrom.Groups;
			Flags = copyFrom.Flags;
			PossibleValues = copyFrom.PossibleValues;
			MultiValueType = copyFrom.MultiValueType;
			TargetKey = copyFrom.TargetKey;
			LatestLogTime = null;
			CustomDTOTypeName = copyFrom.CustomDTOTypeName;
			CustomDTOTypeValue = copyFrom.CustomDTOTypeValue;
		}

		/// <summary>
		/// Returns false for null or for any object that is not a DBAppSettingDTO; otherwise it
		/// compares the Name/TargetKey hashes.
		/// </summary>
		public override bool Equals(object? obj)
		{
			var toCompare = obj as DBAppSettingDTO;
			if (toCompare == null)
			{
				return false;
			}
			return GetHashCode() == toCompare.GetHashCode(); // Note: Could be different if the type is different. Not a big issue though.
		}

		public override int GetHashCode()
		{
				// A null part formats as an empty string, so Name "A" with a null TargetKey and
				// Name "A" with TargetKey "" both give "A_" and hash the same.
				return string.Format("{0}_{1}", Name, TargetKey).GetHashCode();
		}

		public int GetIdentifier()
		{
			return string.Format("{0}_{1}", Name, TargetKey).GetHashCode();
		}

		public bool AreEqual(ICollectionViewItemIdentifier obj)
		{
			return Equals(obj);
		}
	}
}
