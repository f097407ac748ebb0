/*
 * A minimal name, value and target-key record passed between the settings wrapper and the cache.
 */
namespace PrivaVia.DBAppSettings
{
  public class DBAppSettingLight
  {
    public string Name { get; set; }
    public string Value { get; set; }
    public string TargetKey { get; set; }
  }
}
