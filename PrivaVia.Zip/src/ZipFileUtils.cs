/*
 * Wraps SharpZipLib and System.IO.Compression in static helpers that build zip archives from disk
 * files, folders or in-memory MemoryFile items, extract archives to folders or to memory, read
 * single text entries, and gzip byte arrays and strings. The path-based builders and extractors
 * stream to and from disk, while the in-memory variants hold the whole archive in a byte array.
 * WriteZip and ReadZip each handle one entry: CreateZipArchive passes every path to WriteZip on
 * one shared ZipOutputStream, and the UnzipArchiveToDirectory overloads open a ZipFile and hand
 * each file entry to ReadZip. CreateZipArchive and CreateZipArchiveInMemory lock on the ZipFile
 * type, and the two byte-array gzip methods lock on the GZipStream type, so calls within each pair
 * run one at a time; the class keeps no other shared state.
 */
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using PrivaVia.FileHandling;
using ZipFile = ICSharpCode.SharpZipLib.Zip.ZipFile;

namespace PrivaVia.Zip
{
    /// <summary>
    /// Zip the files into a archive and return the data and compress the memory files into a ready archive. 
    /// </summary>
    public static class ZipFileUtils
    {
        public static void CreateZipArchive(string zipArchivePath, params string[] filePaths)
        {
            // The cast makes the call bind to the IEnumerable overload; without it the string[]
            // argument would bind back to this params overload.
            CreateZipArchive(zipArchivePath, (IEnumerable<string>) filePaths);
        }

        /// <summary>
        /// Creates or overwrites the archive at zipArchivePath and stores each source under its
        /// bare file name, so folder structure is dropped and sources with the same name in
        /// different folders get the same entry name.
        /// </summary>
        public static void CreateZipArchive(string zipArchivePath, IEnumerable<string> filePaths)
        {
            // Shares this lock with CreateZipArchiveInMemory, so the two never build at the same
            // time across threads.
            lock (typeof(ZipFile))
            {
                using(var z = new ZipOutputStream(File.Create(zipArchivePath)))
                {
                    // Level 9 is the strongest deflate setting; the in-memory builder keeps the
                    // stream's default level.
                    z.SetLevel(9);
                    foreach (var f in filePaths)
                    {
                        WriteZip(Path.GetFileName(f), f, z);
                    }
                }
            }
        }

        public static byte[] CreateZipArchiveInMemory(IEnumerable<MemoryFile> files)
        {
            lock (typeof(ZipFile))
            {
                using (var ms = new MemoryStream())
                {
                    using (ZipOutputStream z = new ZipOutputStream(ms))
                    {
                        foreach (var f in files)
                        {
                            // Each MemoryFile becomes one entry named by its FileName, and
                            // IsUnicodeText flags that name as UTF-8 so non-ASCII names are kept.
                            var entry = new ZipEntry(f.FileName);
                            entry.IsUnicodeText = true;
                            z.PutNextEntry(entry);
                            byte[] buffer = new byte[4096];
                            using (MemoryStream s = new MemoryStream(f.Content))
                            {
                                StreamUtils.Copy(s, z, buffer);
                            }
                        }
                    }
                    // ToArray is read only after the ZipOutputStream is disposed, because
                    // disposing it writes the central directory; MemoryStream.ToArray still works
                    // on the closed stream.
                    return ms.ToArray();
                }
            }
        }
        //gzips the given data and returns it as a byte array
        public static byte[] CreateGZipAsByteArray(byte[] data)
        {
            // This lock is separate from the zip builders' lock and is shared only with
            // DecompressGZipAsByteArray.
            lock (typeof(GZipStream))
            {
               
                using (MemoryStream output = new MemoryStream())
                {
                    using (GZipStream z = new GZipStream(output, CompressionLevel.Optimal))
                    {
                        z.Write(data, 0, data.Length);
                        // Closing the GZipStream before ToArray flushes the last compressed block
                        // and the gzip trailer; reading output first would return incomplete data.
                        z.Close();
                        return output.ToArray();
                    }
                }
            }
        }

        /// <summary>
        /// Reverses CreateGZipAsByteArray by collecting the whole decompressed payload in memory;
        /// input that is not gzip data makes the copy throw.
        /// </summary>
        public static byte[] DecompressGZipAsByteArray(byte[] data)
        {
            lock (typeof(GZipStream))
            {
                using (var output = new MemoryStream())
                {
                    using (var input = new MemoryStream(data))
                    {
                        using (var z = new GZipStream(input, CompressionMode.Decompress))
                        {
                            z.CopyTo(output);
                            z.Close();
                            return output.ToArray();
                        }
                    }
                }
            }
        }

        /// <summary>Descomprime os arquivos de um zip numa pasta, sem manter as sub pastas. Lança IOException se um arquivo exceder o espaço livre em disco. Retorna o tamanho total dos arquivos.</summary>
        /// <param name="zipFileName">Nome do arquivo zip de origem, com extensão</param>
        /// <param name="restrictedExtentions">Uma tabela de extensões válidas no formato ".gif",".jpg", etc. Qualquer outra extensão será ignorada!</param>
        public static double ExtractFromZip(string zipFileName, string dir, string folderName, bool deleteFile, Hashtable restrictedExtentions, string[] skipDirectories = null)
        {
            // Sums the declared size of every file entry that passes the skipDirectories check,
            // including entries that the extension filter later leaves unwritten.
            var totalFileSize = 0.0;
            var zipstr = new ZipInputStream(File.OpenRead(zipFileName));
            try
            {
                var root = Path.GetPathRoot(Path.GetFullPath(dir));
                // Free space is only checked on a local drive root; for a UNC root starting with
                // two backslashes drive stays null and the check is skipped.
                var drive = root.StartsWith(@"\\") ? null : new DriveInfo(root);
                ZipEntry entry;
                // All output lands directly in dir/folderName, created here before reading;
                // entries keep no subfolders.
                Directory.CreateDirectory(dir + Path.DirectorySeparatorChar + folderName);
                while ((entry = zipstr.GetNextEntry()) != null)
                {
                    if (!entry.IsFile)
                        continue;
                    if (skipDirectories != null)
                    {
                        // Only the first path segment is compared: for "thumbs/a.jpg" it is
                        // "thumbs", while a name with no slash, or one starting with a slash, is
                        // compared whole.
                        int idx = entry.Name.IndexOf('/');
                        if (skipDirectories.Contains(entry.Name.Substring(0, idx > 0 ? idx : entry.Name.Length)))
                            continue;
                    }

                    totalFileSize += entry.Size;
                    var strFileName = Path.GetFileName(entry.Name);
                    // Each entry is compared on its own against the current free space, so several
                    // entries that only together exceed it pass this check.
                    if (drive != null && entry.Size > drive.AvailableFreeSpace)
                        throw new IOException(string.Format("There is not enough space on {0}. " +
                                                            "'{1}' from '{2}' takes up {3:#,#} bytes, but " +
                                                            "only {4:#,#} bytes is available.", drive.Name,
                            strFileName, zipFileName, entry.Size, drive.AvailableFreeSpace));

                    // The && pairs bind before ||: a file is written either when it has a name and
                    // the table is null or empty, or when its lowercased extension is a key whose
                    // value, cast to bool, is true.
                    if (strFileName != "" && (restrictedExtentions == null || restrictedExtentions.Count == 0) ||
                        restrictedExtentions.Contains(Path.GetExtension(strFileName).ToLower()) &&
                        (bool) restrictedExtentions[Path.GetExtension(strFileName).ToLower()])
                    {
                        // Flattening can bring same-named files from different folders into one
                        // folder, so the target path comes from MakeFilename.GetUniqueFileName for
                        // the output folder.
                        var fiName = MakeFilename.GetUniqueFileName(dir + Path.DirectorySeparatorChar + folderName, strFileName);
                        var streamWriter = File.Create(fiName);
                        var size = 2048;
                        var data = new byte[size];
                        while (true)
                        {
                            // Read returns 0 at the end of the current entry, which ends this
                            // copy; entries that the filters skip are never read, and GetNextEntry
                            // moves past their data.
                            size = zipstr.Read(data, 0, data.Length);
                            if (size > 0)
                            {
                                streamWriter.Write(data, 0, size);
                            }
                            else
                            {
                                break;
                            }
                        }

                        streamWriter.Close();
                    }
                }
            }
            finally
            {
                // Runs even when the space check throws, so deleteFile removes the source zip
                // after a failure as well as after success.
                if (zipstr != null)
                    zipstr.Close();
                if (deleteFile)
                    File.Delete(zipFileName);
            }

            return totalFileSize;
        }

        /// <summary>
        /// Zips every file under folderToZip, subfolders included, into zipFullName and returns
        /// that path, or returns null when the file exists and overwrite is false; an invalid
        /// folder or file name throws ArgumentException.
        /// </summary>
        public static string ZipFolder(string zipFullName, string folderToZip, bool deleteDirectory, bool overwrite)
        {
            if (folderToZip == null || !Directory.Exists(folderToZip))
                throw new ArgumentException(string.Format("Folder '{0}' is not valid", folderToZip), nameof(folderToZip));

            if (zipFullName == null || !StringUtility.Utility.IsValidPath(zipFullName))
                throw new ArgumentException(string.Format("The filename '{0}' is not valid", zipFullName), nameof(zipFullName));
            
            if (File.Exists(zipFullName) && !overwrite)
                return null;

            using (Stream fsOut = new FileStream(zipFullName, FileMode.Create))
            {
                using (var zipStream = new ZipOutputStream(fsOut))
                {
                    var dirToZip = new DirectoryInfo(folderToZip);
                    foreach (var fi in dirToZip.GetFiles("*", SearchOption.AllDirectories))
                    {
                        // Entry names are paths relative to the folder: with folder C:\data and
                        // file C:\data\sub\a.txt the name is "sub\a.txt" once the leading
                        // separator is trimmed.
                        var entry = new ZipEntry(fi.FullName.Remove(0, dirToZip.FullName.Length).TrimStart('\\', '/'));
                        zipStream.PutNextEntry(entry);
                        // Each file is read whole into memory before its bytes are written to the
                        // entry.
                        zipStream.Write(File.ReadAllBytes(fi.FullName), 0, (int)fi.Length);
                        zipStream.Flush();
                    }
                }
            }

            var fileInfo = new FileInfo(zipFullName);
            // The source folder is deleted recursively only after the archive exists with a
            // nonzero length.
            if (deleteDirectory && fileInfo.Exists && fileInfo.Length > 0)
            {
                var di = new DirectoryInfo(folderToZip);
                di.Delete(true);
            }
            return zipFullName;
        }

        public static string GetRawTextFileContentFromArchive(byte[] zipArchive, string fileName)
        {
            //Get raw string content of a file from the zip archive
            if (zipArchive == null || zipArchive.Length == 0)
            {
                return null;
            }
            // Returns null for a null or empty array or a missing entry; fileName must match the
            // entry's full path in the archive exactly, case included, and the text is read as
            // UTF-8 unless a byte order mark says otherwise.
            using (Stream s = new MemoryStream(zipArchive))
            {
                using(var archive = new ZipArchive(s))
                {
                    var entry = archive.GetEntry(fileName);
                    if (entry == null)
                        return null;
                    
                    using (var reader = new StreamReader(entry.Open()))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when the entry is absent, while a missing zip file throws; the text is
        /// trimmed and paired with the last-write time stored for the entry.
        /// </summary>
        public static (string rawContent, DateTimeOffset writeTime)? GetEntryContentAndWriteTime(string zipFile, string entryName)
        {
            using (var stream = File.OpenRead(zipFile))
            {
                using (var archive = new ZipArchive(stream, ZipArchiveMode.Read))
                {
                    var entry = archive.GetEntry(entryName);
                    if (entry == null) return null;
                    using (var entryStream = entry.Open())
                    {
                        using (var reader = new StreamReader(entryStream))
                        {
                            return 
                            (
                                reader.ReadToEnd().Trim(),
                                entry.LastWriteTime
                            );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds one entry named zipName holding the bytes of the file at srcName; the caller owns s
        /// and must finish or dispose it to complete the archive.
        /// </summary>
        public static void WriteZip(string zipName, string srcName, ZipOutputStream s)
        {

            var buffer = new byte[4096];
            var entry = new ZipEntry(zipName);
            s.PutNextEntry(entry);
            using (var fs = File.OpenRead(srcName))
            {
                StreamUtils.Copy(fs, s, buffer);
            }

        }

        //descompacta todos os arquivos de uma pasta zip em uma lista de Memória.
        public static List<MemoryFile> UnzipArchiveToMemory(byte[] data)
        {
            var files = new List<MemoryFile>();
            using(var zipStream = new MemoryStream(data))
            {
                using(ZipArchive archive = new ZipArchive(zipStream, ZipArchiveMode.Read))
                {
                    foreach (var entry in archive.Entries)
                    {
                        using (var entryStream = entry.Open())
                        {
                            using (MemoryStream ms = new MemoryStream())
                            {
                                entryStream.CopyTo(ms);
                                // FileName takes entry.Name, which is only the last path segment,
                                // so subfolder names are dropped and a directory entry yields an
                                // item with an empty FileName.
                                files.Add(new MemoryFile { FileName = entry.Name, Content = ms.ToArray() });
                            }
                        }
                    }
                }
            }
            return files;
        }

        /// <summary>
        /// The path and stream overloads each open a ZipFile, dispose it when done, and delegate to
        /// the ZipFile overload.
        /// </summary>
        public static void UnzipArchiveToDirectory(string zipName, string outputDir)
        {
            using(ZipFile zFile = new ZipFile(zipName))
            {
                UnzipArchiveToDirectory(zFile, outputDir);
            }
        }
        public static void UnzipArchiveToDirectory(Stream s, string outputDir)
        {
            using (var zFile = new ZipFile(s))
            {
                UnzipArchiveToDirectory(zFile, outputDir);
            }
        }
        public static void UnzipArchiveToDirectory(ZipFile zFile, string outputDir)
        {
            foreach (ZipEntry z in zFile)
            {
                // Directory entries can be skipped because ReadZip creates each file's parent
                // folders itself.
                if (!z.IsFile)           // Ignore directories
                    continue;
                ReadZip(zFile, z, outputDir);
            }
        }

        public static void ReadZip(ZipFile zFile, ZipEntry zEntry, string outputDir)
        {
            using (var s = zFile.GetInputStream(zEntry))
            {
                // Normalizes outputDir, or the current directory when it is empty, to an absolute
                // path ending in exactly one separator, so the prefix check below cannot match a
                // sibling such as "out2" when the target is "out".
                var baseDir = Path.GetFullPath(string.IsNullOrEmpty(outputDir) ? "." : outputDir)
                    .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string strPath = Path.GetFullPath(Path.Combine(baseDir, zEntry.Name));
                // Rejects entries whose resolved path leaves the target: with base /tmp/out/ the
                // entry "../x.txt" resolves to /tmp/x.txt and throws IOException before any file
                // is created.
                if (!strPath.StartsWith(baseDir, StringComparison.Ordinal))
                    throw new IOException(string.Format("Entry '{0}' is outside of the target directory.", zEntry.Name));
                var directoryName = Path.GetDirectoryName(strPath);
                // Subfolders from the entry name are recreated under the target, unlike the
                // flattening in ExtractFromZip.
                if (directoryName.Length > 0)
                    Directory.CreateDirectory(directoryName);

                byte[] buffer = new byte[4096];

                // File.Create overwrites any existing file at the same path.
                using (FileStream streamWriter = File.Create(strPath))
                {
                    StreamUtils.Copy(s, streamWriter, buffer);
                }
            }
        }

        /// <summary>
        /// Gzips the UTF-8 bytes of content, treating null as an empty string, through a temporary
        /// file that is read back whole and then deleted.
        /// </summary>
        public static byte[] CompressStringBuffered(string content)
        {
            byte[] zippedBodyText = null;

            string tmpFileName = Path.GetTempFileName();
            using (FileStream fs = new FileStream(tmpFileName, FileMode.Create))
            {
                using (GZipStream gzip = new GZipStream(fs, CompressionMode.Compress))
                {
                    var strBytes = System.Text.Encoding.UTF8.GetBytes(content ?? "");
                    gzip.Write(strBytes, 0, strBytes.Length);
                    gzip.Flush();
                }
                fs.Close();
            }
            // The GZipStream was disposed before the file is reopened, which wrote the gzip
            // trailer to disk.
            using (FileStream fs = new FileStream(tmpFileName, FileMode.Open))
            {
                zippedBodyText = new byte[fs.Length];
                fs.Read(zippedBodyText, 0, (int)fs.Length);
            }
            File.Delete(tmpFileName);
            return zippedBodyText;
        }

        /// <summary>
        /// Reverses CompressStringBuffered by reading 32000-byte blocks until Read returns 0 and
        /// decoding the collected bytes as UTF-8.
        /// </summary>
        public static string DecompressStringBuffered(byte[] zippedBodyText)
        {
            var stream = new MemoryStream(zippedBodyText);

            using (MemoryStream outputMemoryStream = new MemoryStream())
            using (GZipStream gzip = new GZipStream(stream, CompressionMode.Decompress))
            {
                var buffer = new byte[32000];
                while (true)
                {
                    var read = gzip.Read(buffer, 0, buffer.Length);
                    if (read == 0) { break; }
                    outputMemoryStream.Write(buffer, 0, read);
                }
                return System.Text.Encoding.UTF8.GetString(outputMemoryStream.ToArray());
            }
        }
    }
}
