using System;
using System.IO;
using PrivaVia.Log;

namespace PrivaVia.Utility
{
    public static class ShadowCopy
    {
        static ILog Logger = LogManager.GetLogger(typeof(ShadowCopy));

        public static void AddShadowDirToEnvironmentPath(string shadowDir)
        {
            // Add shadow dir to PATH variable, so that native dlls can be found.
            var path = Environment.GetEnvironmentVariable("PATH");
            // Every call appends the folder again, even when it is already in PATH. The change
            // applies only to this process.
            var newpath = path + ";" + shadowDir;
            try
            {
                Environment.SetEnvironmentVariable("PATH", newpath);
            }
            catch (Exception)
            {
                Logger.DebugFormat("Failed to set environment variable PATH from '{0}' to '{1}'.", path, newpath);
                throw;
            }
        }

        /// <summary>
        /// Copies the file src to dst if the file is different
        /// There are native dlls in PrivaVia.Gateway which are instantiated
        /// in the main appdomain, this appdomain runs with the origin dll
        /// If we then replace the dll we do not cause issues because when generating
        /// native dll-code there is a check to see if it is possible to overwrite
        /// the dll before doing so. PrivaVia however does not do this check.
        /// </summary>
        /// <param name="srcDir">The directory for the source file</param>
        /// <param name="dstDir">The directory for the destination</param>
        /// <param name="filename">The name of the file (which will be the same for source and destionation)</param>
        /// <returns>If an error occured the error message otherwise null</returns>
        public static string CopyShadowFileIfDifferent(string srcDir, string dstDir, string filename)
        {
            try
            {
                var src = Path.Combine(srcDir, filename);
                var dst = Path.Combine(dstDir, filename);

                // A missing file gets a null checksum. A missing source with an existing
                // destination therefore still counts as different, and File.Copy then fails, so
                // its message is returned.
                string currentChecksum = File.Exists(src) ? MD5.CalculateFileHash(src, "") : null;
                string shadowChecksum = File.Exists(dst) ? MD5.CalculateFileHash(dst, "") : null;

                // Identical files are left untouched, so a library already loaded from the shadow
                // folder is not rewritten.
                if (!File.Exists(dst) || currentChecksum != shadowChecksum)
                {
                    // The file does not exist, or the checksum mismatch
                    Directory.CreateDirectory(dstDir);
                    File.Copy(src, dst, true);
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            return null;
        }

        /// <summary>
        /// Moves the file src to dst if the file is different and delete the source file
        /// </summary>
        /// <param name="srcDir">The directory for the source file</param>
        /// <param name="dstDir">The directory for the destination</param>
        /// <param name="filename">The name of the file (which will be the same for source and destionation)</param>
        /// <returns>If an error occured the error message otherwise null</returns>
        public static string MoveShadowFileIfDifferent(string srcDir, string dstDir, string filename)
        {
            // Like CopyShadowFileIfDifferent, except that the source is deleted afterwards, even
            // when no copy was needed.
            try
            {
                var src = Path.Combine(srcDir, filename);
                var dst = Path.Combine(dstDir, filename);

                string currentChecksum = File.Exists(src) ? MD5.CalculateFileHash(src, "") : null;
                string shadowChecksum = File.Exists(dst) ? MD5.CalculateFileHash(dst, "") : null;

                if (!File.Exists(dst) || currentChecksum != shadowChecksum)
                {
                    // The file does not exist, or the checksum mismatch
                    Directory.CreateDirectory(dstDir);
                    File.Copy(src, dst, true);
                }

                File.Delete(src);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            return null;
        }
    }
}
