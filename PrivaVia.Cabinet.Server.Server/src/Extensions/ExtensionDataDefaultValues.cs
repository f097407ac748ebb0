/*
 * Reads an optional per-process XML file of default extension data from the Extensions folder
 * under the application base directory. It returns the file's text, or null when there is no such
 * file.
 */
using log4net;
using System;
using System.IO;

namespace PrivaVia.Cabinet.Server.Server.Extensions
{
    public class ExtensionDataDefaultValues
    {
        private static ILog Logger = LogManager.GetLogger(typeof(ExtensionDataDefaultValues));

        public static String ReadDefaultExtensionData(string processName)
        {
            if (string.IsNullOrWhiteSpace(processName)) throw new ArgumentNullException("processName");
            // For example, processName "Sales" looks for Extensions/Sales-DefaultValues.xml.
            string fileName = string.Format("{0}-DefaultValues.xml", processName);
            string filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Extensions", fileName);
            Logger.DebugFormat("Looking for default-values in file '{0}'", filePath);
            if (File.Exists(filePath))
                return File.ReadAllText(filePath);
            return null;
        }
    }
}
