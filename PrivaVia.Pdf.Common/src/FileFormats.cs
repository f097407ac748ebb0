/*
 * Chooses the application that should handle a file by running configured format detectors over
 * its content. The "FileFormats" config section maps detector type names to application names and
 * is read once into a dictionary. VerifyConfig checks that each named application exists.
 * Detection memory-maps the file, or falls back to a plain FileStream, and asks each detector in
 * turn, rewinding between them; the first match wins, and null means none matched.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.IO.MemoryMappedFiles;
using PrivaVia.Log;
using PrivaVia.Utility;

namespace PrivaVia.Pdf.Common
{
    public static class FileFormats
    {
        private static ILog logger = LogManager.GetLogger(typeof (FileFormats));

        // Lookup table for file format coupled with the name of
        // the detecting application, later used to determine if
        // application exists
        static Dictionary<Type, string> typeDetectorApplications;

        /// <summary>
        /// applicationExists is supplied by the caller; the first application it rejects raises a
        /// ConfigurationErrorsException.
        /// </summary>
        public static void VerifyConfig(Func<string, bool> applicationExists)
        {
            EnsureFileFormatDetectorsLoaded();
            foreach (var x in typeDetectorApplications)
            {
                if (!applicationExists(x.Value))
                    throw new ConfigurationErrorsException($"Application target \"{x.Value}\" for \"{x.Key}\" does not exist.");
            }
        }

        static void EnsureFileFormatDetectorsLoaded()
        {
            // Once assigned, even an empty dictionary from a missing section makes later calls
            // return here immediately.
            if (typeDetectorApplications != null)
                return;

            typeDetectorApplications = new Dictionary<Type, string>();

            // Each key is a detector type name that Type.GetType can resolve, and its value is the
            // application name returned on a match.
            var section = (System.Collections.Specialized.NameValueCollection) ConfigurationManager.GetSection("FileFormats");
            if (section == null)
            {
                return;
            }

            foreach (var typeName in section)
            {
                // Passing true makes an unresolvable name throw, and a type listed twice makes
                // Dictionary.Add throw.
                Type detectorType = Type.GetType((string) typeName, true);
                string application = section[(string) typeName];
                typeDetectorApplications.Add(detectorType, application);
            }
        }

        // Returns the name of the best application handler for
        // the data format of the file given as argument.
        public static string DetectFileFormat(string filePath)
        {
            EnsureFileFormatDetectorsLoaded();

            Stream mappedStream;
            try
            {
                // Capacity 0 maps the whole file, and the view offset and size of 0 cover it from
                // start to end. An empty file cannot be mapped, so it takes the FileStream path
                // below.
                using (var mappedFile = MemoryMappedFile.CreateFromFile(filePath, FileMode.Open,
                                                                        null, 0, MemoryMappedFileAccess.Read))
                {
                    mappedStream = mappedFile.CreateViewStream(0, 0, MemoryMappedFileAccess.Read);
                }
            }
            catch (Exception e)
            {
                logger.Warn("Creating memory mapped file failed.", e);
                // This fallback opens the file read-only and shares only delete access with other
                // handles.
                mappedStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Delete);
            }

            using (mappedStream)
            {
                foreach (var candidate in typeDetectorApplications)
                {
                    // A fresh detector is made for every candidate on every call, so it needs a
                    // parameterless constructor and must implement IFileFormatDetector. This line
                    // is outside the try, so a failure here propagates to the caller.
                    var detector = (IFileFormatDetector) Activator.CreateInstance(candidate.Key);
                    try
                    {
                        // A detector that throws is logged and treated as no match. Either way,
                        // the stream is rewound to 0 before the next detector reads it.
                        if (detector.IsFormat(mappedStream))
                            return candidate.Value;
                    }
                    catch (Exception e)
                    {
                        logger.Warn($"Exception from file format detector {candidate.Key.FullName}.", e);
                    }

                    // Let's try the next detected.
                    mappedStream.Seek(0, SeekOrigin.Begin);
                }

                // Reached when no detector matched, including when none are configured.
                return null;
            }
        }
    }
}
