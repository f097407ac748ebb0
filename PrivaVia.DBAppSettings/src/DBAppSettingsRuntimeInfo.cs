/*
 * Runtime metadata for a setting, with type and flags as strings. DBAppSetting reads DefaultValue
 * from it to fill in merge keys whose stored value is null. The lists are not initialized and stay
 * null until set.
 */
#region

using System.Collections.Generic;
using PrivaVia.Collections.Dictionary;

#endregion

namespace PrivaVia.DBAppSettings
{
  public class DBAppSettingsRuntimeInfo
  {
    #region Properties

    public bool IsCustomType { get; set; }
    public string TypeName { get; set; }
    public string TypeAssemblyQualifiedName { get; set; }
    public string DefaultValue { get; set; }
    public string Description { get; set; }
    public List<int> Privileges { get; set; }
    public List<string> Groups { get; set; }
    public List<string> Flags { get; set; }
    public List<string> PossibleValues { get; set; }
    public bool MultiValueType { get; set; }
    public bool HideFromUnderprivilegedUsers { get; set; }

    #endregion
  }
}
