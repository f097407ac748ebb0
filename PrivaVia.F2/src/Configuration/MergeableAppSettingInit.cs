using PrivaVia.Utility;

namespace PrivaVia.F2.Configuration
{
  /// <summary>
  /// Lets the merge keys of mergeable app settings ("$Customer$", "$Environment$", ...) name the
  /// settings of ServerMeta.config: a key that the app settings lack is read from there.
  /// </summary>
  public static class MergeableAppSettingInit
  {
    public static void Init()
    {
      var serverMeta = ServerMetaUtils.GetServerMetaConfigReader();
      var getter = AppSettingsProvider.Getter;
      if (serverMeta == null || !serverMeta.HasConfiguration || getter == null)
        return;
      AppSettingsProvider.Getter = name => getter(name) ?? serverMeta.GetOptionalSetting(name);
    }
  }
}
