using PrivaVia.Log;
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace PrivaVia.FileHandling
{
    public static class MakeFilename
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(MakeFilename));
        private const int MaxSeq = 32000;

        /// <summary>
        /// Given a path and a filename, returns the filename with path and an appended unique sequencenumber.
        /// the sequence is separated from the filename by a '-' for example c:\path\filename-03.ext but if filename does not exist, it uses just 'filename'.
        /// </summary>
        /// <exception cref="IOException"/>
        public static string GetUniqueFileName(string path, string filename)
        {
            // Matches names like "report-03.pdf": a non-digit stem, '-', digits and a lowercase
            // extension. "report-03.PDF" does not match.
            Match m = Regex.Match(filename, @"[^0-9]+\-([0-9]+)\.[a-z]+$");
            string ext = Path.GetExtension(filename);
            if (path.EndsWith("\\") || path.EndsWith("/")) path = path.Substring(0, path.Length - 1);
            if (!Directory.Exists(path)) throw new IOException(string.Format("PrivaVia.FileHandling.MakeFilename.GetUniqueFilename('{0}','{1}') failed. Directory '{0}' does not exist.", path, filename));
            int seq = 0;
            if (m.Success)
            {
                // The existing number is the start, printed without padding, e.g. "report-03.pdf"
                // first tries "report-3.pdf". If parsing fails, seq stays 0.
                Int32.TryParse(m.Groups[1].ToString(), out seq);
                // Cuts off the '-' and everything after it, leaving the stem.
                filename = filename.Substring(0, m.Groups[1].Index - 1);
            }
            else
                filename = Path.GetFileNameWithoutExtension(filename);
            string result;
            while (true)
            {
                if (seq == 0) result = String.Format(@"{0}\{1}{2}", path, filename, ext);
                else result = String.Format(@"{0}\{1}-{2}{3}", path, filename, seq, ext);
                try
                {
                    // CreateNew fails if the file exists, so a returned name is already reserved
                    // by an empty file.
                    using (FileStream fs = new FileStream(result, FileMode.CreateNew))
                    {
                        fs.Close();
                        return result;
                    }
                }
                catch (IOException) { }  // if exception occurred, name exists, so try next sequence number
                seq++;
                // Gives up once the sequence passes 32000.
                if (seq > MaxSeq) throw new IOException(string.Format("PrivaVia.FileHandling.MakeFilename.GetUniqueFilename('{0}','{1}') failed. Sequecenumber exceeded {2}", path, filename, seq));
            }
        }

        /// <summary>
        /// Creates a filepath with the given parameters.
        /// The filename will be 32 chars long and will be underscore-free.
        /// </summary>
        /// <param name="folder">Target folder. May be null; in that case a safe default will be used.</param>
        /// <param name="extension">Dot and extension may but need not be included in parameter, it will be added / modified by the function.</param>
        /// <returns>The new filepath-string.</returns>
        public static string GetRandomFilePath(string folder, string extension)
        {
            if (extension == null)
                extension = ".tmp";
            extension = string.Format(".{0}", extension.TrimStart('.'));
            if (string.IsNullOrEmpty(folder))
                folder = FolderHandling.GetConfiguredTmpDir();
            // The "N" format gives 32 hex digits without hyphens.
            string name = Guid.NewGuid().ToString("N");
            folder = folder.TrimEnd('\\');
            // With an empty extension the name ends in "."; TrimEnd removes it.
            return Path.Combine(folder, name + extension).TrimEnd('.');
        }

        public static string WriteToTemporaryFile(byte[] data)
        {
            // GetTempFileName already creates an empty file, so appending writes the data from the
            // start.
            string tempFilePath = Path.GetTempFileName();

            FileStream fs = new FileStream(tempFilePath, FileMode.Append, FileAccess.Write);
            fs.Write(data, 0, data.Length);
            fs.Close();

            return tempFilePath;
        }
    }
}
