using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PrivaVia.Windows.ProcessUtility
{
    /// <summary>
    /// Start information for ProcessEx: the program, its arguments as a list, and the desktop
    /// (station\desktop) the process is to run on.
    /// </summary>
    public class ProcessStartInfoEx
    {
        public ProcessStartInfoEx(string fileName, IEnumerable<string> arguments)
        {
            FileName = fileName;
            Arguments = arguments.ToList();
        }

        public string FileName { get; set; }
        public List<string> Arguments { get; }
        public string Desktop { get; set; }
        public bool DetachedProcess { get; set; }
        public bool UseShellExecute { get; set; }
        public bool RedirectStandardInput { get; set; }

        /// <summary>
        /// The arguments quoted as the C runtime splits a command line again.
        /// </summary>
        public string ArgumentsCommandLine => string.Join(" ", Arguments.Select(Quote));

        static string Quote(string arg)
        {
            if (arg.Length > 0 && arg.IndexOfAny(new[] { ' ', '\t', '"' }) < 0)
                return arg;
            var sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (var c in arg)
            {
                if (c == '\\') { backslashes++; continue; }
                // Backslashes before a quote are doubled, and the quote escaped.
                sb.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes).Append(c);
                backslashes = 0;
            }
            return sb.Append('\\', backslashes * 2).Append('"').ToString();
        }
    }
}
