/*
 * Describes a setting's description, privileges, flags and groups, with flags and groups held as
 * strings.
 */
#region

using System.Collections.Generic;

#endregion

namespace PrivaVia.DBAppSettings
{
  public class DBAppSettingsDatabaseInfo
  {
    public string Description { get; set; }
    public List<int> Privileges { get; set; }
    public List<string> Flags { get; set; }
    public List<string> Groups { get; set; }

    #region Constructor

    /// <summary>
    /// The lists start empty rather than null.
    /// </summary>
    public DBAppSettingsDatabaseInfo()
    {
      Privileges = new List<int>();
      Flags = new List<string>();
      Groups = new List<string>();
    }

    #endregion
  }
}
