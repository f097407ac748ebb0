/*
 * A DTO for a database setting that can also record cloning. It has one constructor for a plain
 * copy from a DTO, and one for a copy from another base-data object that marks the result as a
 * clone of the source's Id.
 */
#region

using PrivaVia.DBAppSettings.DTOs;

#endregion

namespace PrivaVia.DBAppSettings
{
  public class DBAppSettingBaseData : DBAppSettingDTO
  {
    #region Properties

    public int ClonedFromId { get; set; }
    public bool CloneCreated { get; set; }

    #endregion

    #region Constructors

    public DBAppSettingBaseData()
    {
    }

    /// <summary>
    /// When the argument is statically typed DBAppSettingBaseData, overload resolution picks this
    /// constructor, so the result remembers its source's Id and is flagged as a clone.
    /// </summary>
    public DBAppSettingBaseData(DBAppSettingBaseData copyFrom) : base(copyFrom)
    {
      ClonedFromId = copyFrom.Id;
      CloneCreated = true;
    }

    /// <summary>
    /// Copies every listed field explicitly after the base copy. ClonedFromId stays 0 and
    /// CloneCreated stays false.
    /// </summary>
    public DBAppSettingBaseData(DBAppSettingDTO copyFrom) : base(copyFrom)
    {
      Id = copyFrom.Id;
      Name = copyFrom.Name;
      Description = copyFrom.Description;
      DefaultValue = copyFrom.DefaultValue;
      Value = copyFrom.Value;
      ChangedInF2Version = copyFrom.ChangedInF2Version;
      TypeName = copyFrom.TypeName;
      IsCustomType = copyFrom.IsCustomType;
      TypeAssemblyQualifiedName = copyFrom.TypeAssemblyQualifiedName;
      CanEdit = copyFrom.CanEdit;
      Groups = copyFrom.Groups;
      Flags = copyFrom.Flags;
      PossibleValues = copyFrom.PossibleValues;
      MultiValueType = copyFrom.MultiValueType;
      TargetKey = copyFrom.TargetKey;
      LatestLogTime = copyFrom.LatestLogTime;
    }

    #endregion
  }
}
