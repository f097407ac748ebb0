using System;
using System.IO;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Localization
{
    /// <summary>
    /// The state of an extract file: whether it exists, when it was last written and how many texts
    /// it holds (one a line).
    /// </summary>
    public class ExtractFileInfo
    {
        public string FilePath { get; set; }
        public bool Exists { get; set; }
        public DateTime? LastModified { get; set; }
        public int EntryCount { get; set; }

        public static ExtractFileInfo LoadInfoFromFile(string filePath)
        {
            var info = new ExtractFileInfo { FilePath = filePath, Exists = File.Exists(filePath) };
            if (info.Exists)
            {
                info.LastModified = File.GetLastWriteTime(filePath);
                info.EntryCount = File.ReadLines(filePath).Count(line => line.Length > 0);
            }
            return info;
        }
    }
}
