using System;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Localization
{
    /// <summary>
    /// A text that was not localized, with where and when it was met, as written to the client and
    /// server extract files.
    /// </summary>
    public class ExtendedExtractEntry
    {
        public DateTime Created { get; set; }
        public string Key { get; set; }
        public string LanguageId { get; set; }
        public string StackTrace { get; set; }
        public string ClientPC { get; set; }
        public string ProcessName { get; set; }
        public string ApplicationName { get; set; }

        /// <summary>
        /// One tab-separated line that starts as a line of extract.txt does (key, language), then
        /// the stack trace and a blank line.
        /// </summary>
        public string Print()
        {
            return string.Join("\t", FileLocalizer.EscapeStr(Key), LanguageId, Created.ToString("s"), ApplicationName, ProcessName, ClientPC)
                + Environment.NewLine + StackTrace + Environment.NewLine + Environment.NewLine;
        }
    }
}
