/*
 * Resolves the temp folder on every read. It tries the "tmpdir" setting, then "TempDir", then the
 * system temp path. A configured folder that does not exist is created before it is returned.
 */
using PrivaVia.Utility;
using System.IO;

namespace PrivaVia.FileHandling
{
    [DefaultDependencyImplementation(typeof(ITempFolderProvider))]
    public class DefaultTempFolderProvider : ITempFolderProvider
    {
        public string TempFolder {
            get {
                var tmpdir = AppSettingsProvider.Get("tmpdir");
                if(string.IsNullOrEmpty(tmpdir))
                    tmpdir = AppSettingsProvider.Get("TempDir");
                if (string.IsNullOrEmpty(tmpdir))
                    return Path.GetTempPath();
                if(!Directory.Exists(tmpdir)) 
                    Directory.CreateDirectory(tmpdir);
                return tmpdir;
            }
        }
    }
}
