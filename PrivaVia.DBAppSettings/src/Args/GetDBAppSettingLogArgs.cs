/*
 * Holds an optional setting name and target key used as criteria when reading a setting's change
 * log.
 */
namespace PrivaVia.DBAppSettings.Args
{
    public class GetDBAppSettingLogArgs
    {
        public string? Name { get; set; }
        public string? TargetKey { get; set; }

        public GetDBAppSettingLogArgs()
        {
        }

        public GetDBAppSettingLogArgs(string? name, string? targetKey)
        {
            Name = name;
            TargetKey = targetKey;
        }
    }
}
