/*
 * Lets a single flag enum value be used wherever a FlagList is expected, through an implicit
 * conversion to a one-item list.
 */
#region

using System.Collections.Generic;

#endregion

namespace PrivaVia.DBAppSettings
{
  public class FlagList : List<DBAppSettingFlagEnum>
  {
    public static implicit operator FlagList(DBAppSettingFlagEnum flag)
    {
      return new FlagList { flag };
    }
  }
}
