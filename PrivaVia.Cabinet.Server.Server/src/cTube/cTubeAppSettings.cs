/*
 * Declares the cTube configuration keys: the site, read with trimming enabled, the top folder
 * under it, defaulting to "cTube", and the start-up file path inside that folder, defaulting to
 * "StartUp/main.html".
 */
using PrivaVia.F2.Configuration;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.cTube
{
    public class cTubeAppSettings : AppSetting
    {
        public static readonly F2MergeableAppSetting Site = new F2MergeableAppSetting("cTube.Site", trim: AppSetting.TrimSetting.EnableTrim);
        public static readonly AppSetting<string> TopFolder = new AppSetting<string>("cTube.TopFolder", "cTube");
        public static readonly AppSetting<string> StartUpFile = new AppSetting<string>("cTube.StartUpFile", "StartUp/main.html");
    }
}
