/*
 * Converts between privilege enum values and the List<int> that DBAppSetting's constructors
 * require. One implicit operator wraps a single privilege, and the other casts each element to
 * int.
 */
#region

using System.Collections.Generic;
using System.Linq;

#endregion

namespace PrivaVia.DBAppSettings
{
  public class PrivilegeList : List<DBAppSettingPrivileges>
  {
    public static implicit operator PrivilegeList(DBAppSettingPrivileges Privilege)
    {
      return new PrivilegeList { Privilege };
    }

    /// <summary>
    /// Each privilege becomes its numeric value, in list order, in a new list.
    /// </summary>
    public static implicit operator List<int>(PrivilegeList privileges)
    {
      return privileges.Cast<int>().ToList();
    }
  }
}
