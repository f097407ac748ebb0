/*
 * Saves objects as DataContract XML encrypted with user-scoped DPAPI and reads them back.
 * Deserialize expects files that Serialize wrote with the same T under the same Windows user. On a
 * read failure it logs, deletes the file and returns default, so callers get null or zero instead
 * of an exception.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using PrivaVia.Log;
using System.Security.Cryptography;

namespace PrivaVia.Windows.Utility
{
public static class WinSerializationHelper
{
    private static ILog Logger = LogManager.GetLogger(typeof(WinSerializationHelper));

    public static void Serialize<T>(T data, string filePath)
    {
        // The folder is the part of the path before the last backslash. A path with no backslash
        // makes LastIndexOf return -1, and then Remove throws.
        var paths = new DirectoryInfo(filePath.Remove(filePath.LastIndexOf("\\")));
        if (!paths.Exists) paths.Create();

        var fileMode = (File.Exists(filePath)) ? FileMode.Truncate : FileMode.Create;
        using (FileStream fsOut = new FileStream(filePath, fileMode, FileAccess.Write, FileShare.ReadWrite))
        {
            var ms = new MemoryStream();
            var serializer = new DataContractSerializer(typeof(T));
            serializer.WriteObject(ms, data);
            // The XML bytes are encrypted as one block, so the file holds only DPAPI output and no
            // readable XML.
            byte[] buffer = ProtectedData.Protect(ms.ToArray(), null, DataProtectionScope.CurrentUser);
            fsOut.Write(buffer, 0, buffer.Length);
        }
    }

    /// <summary>
    /// Deserialize a xml file.
    /// </summary>
    /// <typeparam name="T">The Type of the object</typeparam>
    /// <param name="filePath">the file path.</param>
    public static T Deserialize<T>(string filePath)
    {
        if (!File.Exists(filePath))
        {
            return default(T);
        }

        try
        {
            T ret;
            using (var fileOut = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var serializer = new DataContractSerializer(typeof(T));
                byte[] buffer = new byte[fileOut.Length];
                fileOut.Read(buffer, 0, (int)fileOut.Length);

                byte[] unprotected = ProtectedData.Unprotect(buffer, null, DataProtectionScope.CurrentUser);
                var ms = new MemoryStream(unprotected);
                ret = (T)serializer.ReadObject(ms);
            }
            return ret;
        }
        catch (Exception ex)
        {
            // Failures to decrypt or parse end up here, such as a file written by another user.
            // The file is deleted so that a later Serialize starts fresh, and a failed delete is
            // ignored.
            Logger.Warn(string.Format("Open file {0} failed", filePath), ex);
            var ret = default(T);
            try
            {
                File.Delete(filePath);
            }
            catch
            {

            }
            return ret;
        }
    }
}
}
