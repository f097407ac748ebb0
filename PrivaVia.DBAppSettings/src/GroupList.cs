/*
 * Lets one group, or several passed as params, become a GroupList, so a single enum value can
 * stand in for the list.
 */
#region

using System.Collections.Generic;

#endregion

namespace PrivaVia.DBAppSettings
{
  public class GroupList : List<DBAppSettingGroupEnum>
  {
    public GroupList(params DBAppSettingGroupEnum[] groups) : base(groups)
    {
    }

    public static implicit operator GroupList(DBAppSettingGroupEnum group)
    {
      return new GroupList { group };
    }
  }
}
