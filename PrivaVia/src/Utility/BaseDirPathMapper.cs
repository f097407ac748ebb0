using System;
using System.IO;

namespace PrivaVia.Utility
{
    /// <summary>
    /// Maps "~/x" (or "~x") to x under the application's base directory.
    /// </summary>
    public class BaseDirPathMapper : ICurrentDirContext
    {
        public string MapPath(string path)
        {
            string relative = path.TrimStart('~').TrimStart('/', '\\');
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, relative.Replace('/', Path.DirectorySeparatorChar));
        }
    }
}
