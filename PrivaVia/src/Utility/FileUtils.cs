/*
 * Provides file-system helpers: readable sizes, free and valid file names, move-or-copy, base-59
 * text, access probes, mapping relative paths through an ICurrentDirContext, and reading uploads
 * named by a marker. MapToServerPath and MapPathToBaseDir use the context passed to them, else one
 * from ApplicationPathMapperFactory. Without a factory, MapToServerPath leaves paths unmapped and
 * MapPathToBaseDir falls back to BaseDirPathMapper. IsInvalidFileNameCharacters builds on
 * StripInvalidFileNameCharacters. ReadUploadedContent reads the named file from the upload
 * directory and then deletes it.
 */
using PrivaVia.Log;
using System;
using System.IO;
using System.Numerics;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;

namespace PrivaVia.Utility;

public static class FileUtils
{
    private static readonly ILog logger = LogManager.GetLogger(typeof(FileUtils));
    private const string base59Chars = "abcdefghijklmnopqrstuvwxyz0123456789!#$%&'();=@[]^_`{}~+,- ";

    /// <summary>
    /// Invoked anew on each mapping call that passes no context, so each such call may get a fresh
    /// context.
    /// </summary>
    public static Func<ICurrentDirContext> ApplicationPathMapperFactory { get; set; }

    /// <summary>
    /// Uses decimal units and truncates to two decimals by integer division before scaling:
    /// 1,234,567 → 1234567 / 10000 = 123 → 1.23 MB, and 1500 → 150 / 100.0 = 1.5 kB. Negative sizes
    /// stay in the byte branch.
    /// </summary>
    public static string HumanizeFileSize(long ContentSize)
    {
        if (ContentSize < 1000)
        {
            return $"{ContentSize} B";
        }
        if (ContentSize < 1000000)
        {
            return $"{(double)(ContentSize / 10) / 100.0} kB";
        }
        if (ContentSize < 1000000000)
        {
            return $"{(double)(ContentSize / 10000) / 100.0} MB";
        }
        return $"{(double)(ContentSize / 10000000) / 100.0} GB";
    }

    public static string MakeUniqueFilename(string suggestedPath)
    {
        return MakeUniqueFilename(suggestedPath, "-{0}");
    }

    /// <summary>
    /// Tries the suggested path first, then puts the formatted counter, from 2 upward, between the
    /// original base name and extension until no file or directory has that name: 'out/report.txt',
    /// then 'out/report-2.txt', then 'out/report-3.txt'.
    /// </summary>
    public static string MakeUniqueFilename(string suggestedPath, string mask)
    {
        if (mask == null || !mask.Contains("{0}"))
        {
            throw new ArgumentException("You did not supply a valid mask.", "mask");
        }
        string candidate = suggestedPath;
        int counter = 2;
        while (File.Exists(candidate) || Directory.Exists(candidate))
        {
            candidate = Path.Combine(Path.GetDirectoryName(suggestedPath), string.Format("{0}{1}{2}", Path.GetFileNameWithoutExtension(suggestedPath), string.Format(mask, counter), Path.GetExtension(suggestedPath)));
            counter++;
        }
        return candidate;
    }

    /// <summary>
    /// Each input character yields exactly one output character, so the result is the first
    /// maxPathPartLength characters. Control characters (below space, DEL, U+0080 to U+009F) and "
    /// * / : &lt; &gt; ? \ | become '_', so 'a:b?c' becomes 'a_b_c'.
    /// </summary>
    public static string ValidFileName(string suggestedName, int maxPathPartLength)
    {
        if (maxPathPartLength < 1)
        {
            throw new ArgumentOutOfRangeException("maxPathPartLength");
        }
        StringBuilder stringBuilder = new StringBuilder(suggestedName.Length);
        foreach (char c in suggestedName)
        {
            if (stringBuilder.Length == maxPathPartLength)
            {
                break;
            }
            if ((c >= '\0' && c < ' ') || (c >= '\u0080' && c <= '\u009f'))
            {
                stringBuilder.Append('_');
                continue;
            }
            switch (c)
            {
                case '"':
                case '*':
                case '/':
                case ':':
                case '<':
                case '>':
                case '?':
                case '\\':
                case '|':
                case '\u007f':
                    stringBuilder.Append('_');
                    break;
                default:
                    stringBuilder.Append(c);
                    break;
            }
        }
        return stringBuilder.ToString();
    }

    /// <summary>
    /// If the move throws, for example because dst still exists, the method copies instead and src
    /// stays in place. With overwrite, errors from deleting dst are ignored, but errors from the
    /// copy propagate.
    /// </summary>
    public static void MoveOrCopyFile(string src, string dst, bool overwrite = false)
    {
        try
        {
            if (overwrite)
            {
                try
                {
                    File.Delete(dst);
                }
                catch
                {
                }
            }
            File.Move(src, dst);
        }
        catch
        {
            File.Copy(src, dst, overwrite);
        }
    }

    /// <summary>
    /// Prepends each remainder, so the most significant digit comes first; digit 0 is 'a'. For
    /// example, 60 = 1·59 + 1 gives "bb". Zero and negative values give an empty string.
    /// </summary>
    public static string ToBase59(long v)
    {
        StringBuilder stringBuilder = new StringBuilder();
        while (v > 0)
        {
            int index = (int)(v % 59L);
            v /= 59L;
            stringBuilder.Insert(0, "abcdefghijklmnopqrstuvwxyz0123456789!#$%&'();=@[]^_`{}~+,- "[index]);
        }
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Reads the selected bytes as an unsigned little-endian number. The spare zero byte on top
    /// keeps BigInteger from reading a set high bit as a negative sign. For example, { 0x3C } is 60
    /// and gives "bb", and a zero-length range gives an empty string.
    /// </summary>
    public static string ToBase59(byte[] value, int index, int length)
    {
        byte[] bytes = new byte[length + 1];
        Array.Copy(value, index, bytes, 0, length);
        BigInteger bigInteger = new BigInteger(bytes);
        StringBuilder stringBuilder = new StringBuilder();
        while (bigInteger > 0)
        {
            int index2 = (int)(bigInteger % 59);
            bigInteger /= 59;
            stringBuilder.Insert(0, "abcdefghijklmnopqrstuvwxyz0123456789!#$%&'();=@[]^_`{}~+,- "[index2]);
        }
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Opening the file for read and write is the probe: an access denial or any IOException,
    /// including FileNotFoundException for a missing file, gives true. Read-only files are not
    /// opened at all and give false.
    /// </summary>
    public static bool FileInUseByOtherProcess(string file)
    {
        try
        {
            if (!new FileInfo(file).IsReadOnly)
            {
                File.Open(file, FileMode.Open, FileAccess.ReadWrite).Close();
            }
        }
        catch (UnauthorizedAccessException)
        {
            return true;
        }
        catch (IOException)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Only an UnauthorizedAccessException gives false; an IOException, such as a sharing
    /// violation, gives true just like a successful open.
    /// </summary>
    public static bool HaveReadAccessToFile(string file)
    {
        try
        {
            File.Open(file, FileMode.Open, FileAccess.Read).Close();
        }
        catch (UnauthorizedAccessException)
        {
            return false;
        }
        catch (IOException)
        {
            return true;
        }
        return true;
    }

    /// <summary>
    /// Copies from input's current position to its end in 8 KB chunks; neither stream is flushed,
    /// rewound or closed.
    /// </summary>
    public static void CopyStream(Stream input, Stream output)
    {
        byte[] buffer = new byte[8192];
        int count;
        while ((count = input.Read(buffer, 0, buffer.Length)) > 0)
        {
            output.Write(buffer, 0, count);
        }
    }

    public static DirectoryInfo ExecutableDirectory => new DirectoryInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));

    /// <summary>
    /// Starts at the parent of the executable's directory, walks up to the root, and returns the
    /// full path of the first ServerMeta.config file, not its directory. Access and I/O errors end
    /// the search with null; any other exception is rethrown.
    /// </summary>
    public static string GuessHomeDirectory()
    {
        try
        {
            for (DirectoryInfo directoryInfo = ExecutableDirectory.Parent; directoryInfo != null; directoryInfo = directoryInfo.Parent)
            {
                string serverMetaPath = Path.Combine(directoryInfo.FullName, "ServerMeta.config");
                if (File.Exists(serverMetaPath))
                {
                    return serverMetaPath;
                }
            }
        }
        catch (Exception ex)
        {
            if (!(ex is UnauthorizedAccessException) && !(ex is IOException))
            {
                throw;
            }
        }
        return null;
    }

    /// <summary>
    /// A null path falls back to defaultValue. Drive-rooted paths like 'C:\x' are returned as they
    /// are. Any other path loses its leading and trailing slashes, dots and tildes and is mapped as
    /// '~/' plus the rest, so './data/' becomes '~/data'.
    /// </summary>
    public static string MapToServerPath(string path, ICurrentDirContext context = null, string defaultValue = null)
    {
        if (path == null)
        {
            path = defaultValue;
        }
        if (path == null)
        {
            return null;
        }
        if (context == null)
        {
            if (ApplicationPathMapperFactory == null)
            {
                return path;
            }
            context = ApplicationPathMapperFactory();
        }
        if (path.Length <= 2 || path[1] != ':' || (path[2] != '/' && path[2] != '\\'))
        {
            path = path.Trim('/', '\\', '.', '~');
            path = "~/" + path;
            path = context.MapPath(path);
        }
        return path;
    }

    public static string MapPathToBaseDir(string path, ICurrentDirContext context = null, string defaultValue = null)
    {
        if (path == null)
        {
            path = defaultValue;
        }
        if (path == null)
        {
            return null;
        }
        if (context == null)
        {
            if (ApplicationPathMapperFactory == null)
            {
                context = new BaseDirPathMapper();
            }
            else
            {
                context = ApplicationPathMapperFactory();
            }
        }
        path = path.Trim();
        if (IsAbsolutePath(path))
        {
            return path;
        }
        bool isUncPath = path.StartsWith("\\\\");
        // Paths that already contain '~', and UNC paths, go to MapPath as given. Otherwise 'logs'
        // becomes '~/logs', while '/logs' only gets '~' in front.
        if (!isUncPath && !path.Contains("~"))
        {
            path = ((path.Length > 1 && path[0] != '/' && path[0] != '\\') ? ("~/" + path) : ("~" + path));
        }
        try
        {
            path = context.MapPath(path);
        }
        catch (Exception)
        {
            // Logs the path, then rethrows the original exception.
            logger.ErrorFormat("Failed to map path for '{0}'.", path);
            throw;
        }
        // Collapsing double backslashes also shrinks a leading UNC pair to a single backslash; the
        // next step puts the second one back for UNC input.
        path = path.Replace("\\/", "\\").Replace("\\\\", "\\");
        if (isUncPath)
        {
            path = "\\" + path;
        }
        return path;
    }

    /// <summary>
    /// Only drive-letter forms like 'C:\x' or 'C:/x' count; UNC and slash-rooted paths are treated
    /// as relative.
    /// </summary>
    public static bool IsAbsolutePath(string path)
    {
        return path.Length > 2 && path[1] == ':' && (path[2] == '/' || path[2] == '\\');
    }

    /// <summary>
    /// Returns true without any check when the combined path does not exist. For an existing file,
    /// the full path, with '..' resolved, must start with directoryName exactly as given.
    /// </summary>
    public static bool FileIsLocatedUnderDirectory(string fileName, string directoryName)
    {
        string path = Path.Combine(directoryName, fileName);
        FileInfo fileInfo = new FileInfo(path);
        if (fileInfo.Exists)
        {
            return fileInfo.FullName.StartsWith(directoryName);
        }
        return true;
    }

    /// <summary>
    /// Shortens only filename, keeping the directory and extension. 'C:\d' + 'abcdef' + '.txt' is
    /// 15 characters; with a limit of 12 the excess is 3, leaving 'abc' and giving 'C:\d\abc.txt'.
    /// At least one filename character must remain, else PathTooLongException is thrown.
    /// </summary>
    public static string ShortenFilePath(string filePath, string filename, string fileExtension, int filePathMaxLength)
    {
        string path = Path.Combine(filePath, filename + fileExtension);
        if (path.Length > filePathMaxLength)
        {
            int excess = path.Length - filePathMaxLength;
            if (excess + 1 > filename.Length)
            {
                throw new PathTooLongException($"Shortening the file path {path} to {filePathMaxLength} characters would destroy it.");
            }
            string shortenedName = filename.Substring(0, filename.Length - excess);
            path = Path.Combine(filePath, shortenedName + fileExtension);
        }
        return path;
    }

    /// <summary>
    /// replaceMap holds comma-separated 'from:to' pairs, applied first as plain substring
    /// replacements; a pair without ':' or a repeated 'from' throws. Every character from
    /// Path.GetInvalidFileNameChars is then removed, so on Windows 'R&amp;D?' with map '&amp;:and'
    /// becomes 'RandD'.
    /// </summary>
    public static string StripInvalidFileNameCharacters(string filenameArg, string replaceMap = null)
    {
        string result = filenameArg;
        if (!string.IsNullOrWhiteSpace(replaceMap))
        {
            Dictionary<string, string> dictionary = replaceMap.Split(',').Select((string x) => x.Split(':')).ToDictionary((string[] x) => x[0], (string[] x) => x[1]);
            foreach (string key in dictionary.Keys)
            {
                result = result.Replace(key, dictionary[key]);
            }
        }
        return result == null ? null : string.Concat(result.Split(Path.GetInvalidFileNameChars(), StringSplitOptions.RemoveEmptyEntries));
    }

    public static bool IsInvalidFileNameCharacters(string filename)
    {
        if (filename == null)
        {
            return true;
        }
        return string.Compare(filename, StripInvalidFileNameCharacters(filename)) != 0;
    }

    /// <summary>
    /// Looks for 'privavia&gt;&gt;', then 36 letters, digits or hyphens, an optional '.gz', then
    /// '&lt;&lt;', ignoring case; if there is no match it returns null. The named file in uploadDir
    /// is read whole into memory, gunzipped when its name ends in '.gz' in any case, and then
    /// deleted, so each upload can be read once. Read errors propagate and leave the file in place.
    /// </summary>
    public static byte[] ReadUploadedContent(byte[] fileguid, string uploadDir)
    {
        // 51 bytes is the length of "privavia>>", a 36-character id, ".gz" and "<<"; longer input
        // is rejected instead of being searched.
        if (fileguid.Length > 51)
        {
            logger.ErrorFormat("Tried to extract a privavia guid from a malformed bytearray with the length of {0}", fileguid.Length);
            return null;
        }
        string encodedGuid = new ASCIIEncoding().GetString(fileguid, 0, Math.Min(fileguid.Length, 51));
        logger.Debug("encoded guid: " + encodedGuid);
        Match match = new Regex("(privavia>>)(?<guid>[A-Za-z0-9-]{36}(\\.gz)?)(<<)", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.ExplicitCapture | RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace).Match(encodedGuid);
        if (!match.Success)
        {
            return null;
        }
        string filePath = uploadDir + "\\" + match.Groups["guid"].Value;
        logger.DebugFormat("filePath='{0}'", filePath);
        using (MemoryStream memoryStream = new MemoryStream())
        {
            if (filePath.ToLower().EndsWith(".gz"))
            {
                using FileStream stream = File.OpenRead(filePath);
                using GZipStream gZipStream = new GZipStream(stream, CompressionMode.Decompress);
                byte[] buffer = new byte[16384];
                while (true)
                {
                    int bytesRead = gZipStream.Read(buffer, 0, buffer.Length);
                    if (bytesRead == 0)
                    {
                        break;
                    }
                    memoryStream.Write(buffer, 0, bytesRead);
                }
            }
            else
            {
                using FileStream source = File.OpenRead(filePath);
                byte[] buffer = new byte[16384];
                while (true)
                {
                    int bytesRead = source.Read(buffer, 0, buffer.Length);
                    if (bytesRead == 0)
                    {
                        break;
                    }
                    memoryStream.Write(buffer, 0, bytesRead);
                }
            }
            // The using declarations end with their branch, so the file is already closed when it
            // is deleted here.
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
            return memoryStream.ToArray();
        }
    }
}
