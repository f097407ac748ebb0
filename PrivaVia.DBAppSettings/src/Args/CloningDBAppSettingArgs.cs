/*
 * Carries the id of an existing setting and a target key, set either through the properties or the
 * two-argument constructor.
 */
namespace PrivaVia.DBAppSettings.Args
{
    public class CloningDBAppSettingArgs
    {
        public int DBAppSettingId { get; set; }
        public string? TargetKey { get; set; }

        public CloningDBAppSettingArgs()
        {
        }

        public CloningDBAppSettingArgs(int dbAppSettingId, string? targetKey)
        {
            DBAppSettingId = dbAppSettingId;
            TargetKey = targetKey;
        }
    }
}
