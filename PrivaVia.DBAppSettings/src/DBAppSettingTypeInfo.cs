/*
 * Pairs a setting name with a type's full name. The attribute marks all members as used implicitly
 * so that tooling doesn't report them as unused.
 */
using JetBrains.Annotations;

namespace PrivaVia.DBAppSettings
{
  [UsedImplicitly(ImplicitUseTargetFlags.Members)]
  public class DBAppSettingTypeInfo
  {
    public string DBAppSettingName { get; set; }
    public string TypeFullName { get; set; }
  }
}
