namespace PrivaVia.Configuration.Repository
{
  /// <summary>
  /// Selects configuration items (see ConfigurationRepository.ApplyFilter). A null Name matches
  /// every name.
  /// </summary>
  public class ConfigurationFilter
  {
    public enum MergeTypes
    {
      /// <summary>Only items of exactly this project and server.</summary>
      Exact,
      /// <summary>The items in force for this project and server: their own items, and the common
      /// ones that they do not override.</summary>
      Merged
    }

    public enum ConfigurationTypes { All, AppSettings, Sections }

    public string Name { get; set; }
    public string ProjectName { get; set; }
    public string ServerName { get; set; }
    public MergeTypes MergeType { get; set; }
    public ConfigurationTypes ConfigurationType { get; set; }
  }
}
