/*
 * Maps file extensions to configured program names, and program names to PdfApplication entries,
 * both read lazily from configuration sections into static dictionaries. Extension lookups consult
 * a priority map before the ordinary map. VerifyConfig loads both and raises a configuration error
 * when a program named for any extension has no application. HasApplicationForFileExtension chains
 * the two lookups and also requires the application to report itself valid.
 */
using System; 
using System.ComponentModel.Design.Serialization;
using System.Configuration; 
using PrivaVia; 
using System.Collections.Generic;
using System.Linq;
using log4net;
using System.Collections.Specialized;
using PrivaVia.Pdf.Common.Configuration;

namespace PrivaVia.Pdf.Conversion
{
    public static class FileExtensions
    {
        private static Dictionary<string, string>_programForExtension;
        /// <summary>
        /// Holds entries written with a leading ! in configuration; these win over the ordinary
        /// map.
        /// </summary>
        private static Dictionary<string, string>_prioProgramForExtension;
        private static Dictionary<string, PdfApplication>_applicationForProgram;

        public static void VerifyConfig()
        {
            LoadFileApplications();
            LoadFileExtensions();
            // CmpValues makes Distinct keep one pair per program name, so each program is checked
            // once and the error names the first extension that referred to it.
            foreach (var pair in (_programForExtension.Concat(_prioProgramForExtension).Distinct(new CmpValues())))
            {
                if (!_applicationForProgram.ContainsKey(pair.Value))
                    throw new ConfigurationErrorsException(string.Format("Application \"{0}\" configured for file extension \"{1}\" does not exist.", pair.Value, pair.Key));
            }
        }

        private static Dictionary<string, string>LoadFileExtensions()
        {
            // Both maps are created together here, so a non-null ordinary map means the priority
            // map also exists.
            if (_programForExtension == null)
            {
                _programForExtension = new Dictionary<string, string>();
                _prioProgramForExtension = new Dictionary<string, string>();
                NameValueCollection fileCfg = (NameValueCollection)ConfigurationManager.GetSection("FileExtensions");

                // With no section both maps stay empty and every extension resolves to no program.
                if (fileCfg == null)
                    return _programForExtension;

                string[] programs = fileCfg.AllKeys;
                foreach (string program in programs)
                {
                    // Each key is a program name and its first value a bar-separated list, so
                    // "pdf|!doc" puts pdf in the ordinary map and doc in the priority map. Add
                    // throws if an extension repeats within one map.
                    string[] extensions = fileCfg.GetValues(program)[0].Split('|');
                    foreach (string extension in extensions)
                    {
                        if (extension[0] == '!')
                            _prioProgramForExtension.Add(extension.Substring(1), program);
                        else
                            _programForExtension.Add(extension, program);
                    }
                }
            }
            return _programForExtension;
        }
        
        private static Dictionary<string, PdfApplication>LoadFileApplications()
        {
            if (_applicationForProgram == null)
            {
                _applicationForProgram = new Dictionary<string, PdfApplication>();
                var applicationCfg = (PdfApplicationConfiguration)ConfigurationManager.GetSection("PdfApplicationConfiguration");
                foreach (PdfApplication app in applicationCfg.PdfApplications)
                {
                    // Indexer assignment lets a later entry with the same ApplicationName replace
                    // an earlier one instead of throwing.
                    _applicationForProgram[app.ApplicationName] = app;
                }
            }

            return _applicationForProgram;
        }

        /// <summary>
        /// Returns null when there is no priority entry, whereas ProgramForFileExtension returns an
        /// empty string for no match.
        /// </summary>
        public static string PrioProgramForFileExtension(string extension)
        {
            LoadFileExtensions();
            var lExtension = extension.ToLowerInvariant();
            if (_prioProgramForExtension.ContainsKey(lExtension))
                return _prioProgramForExtension[lExtension];
            return null;
        }

        public static string ProgramForFileExtension(string extension)
        {
            Dictionary<string, string> extensions = LoadFileExtensions();
            var lExtension = extension.ToLowerInvariant();
            // An extension listed both with and without ! resolves to the ! program.
            if (_prioProgramForExtension.ContainsKey(lExtension))
                return _prioProgramForExtension[lExtension];
            if (extensions.ContainsKey(lExtension))
                return extensions[lExtension];
            return "";
        }
        
        public static PdfApplication GetPdfApplicationForProgram(string program)
        {
            Dictionary<string, PdfApplication> applications = LoadFileApplications();
            if (applications.ContainsKey(program))
                return applications[program];
            return null;
        }

        public static bool HasApplicationForFileExtension(string extension)
        {
            var program = ProgramForFileExtension(extension);
            if (string.IsNullOrEmpty(program)) return false;
            PdfApplication app = GetPdfApplicationForProgram(program);
            if (app == null || !app.IsValid())
                return false;

            return true;
        }

        /// <summary>
        /// Equality and hash both use only Value, the program name, ignoring the extension key.
        /// </summary>
        private class CmpValues : IEqualityComparer<KeyValuePair<string, string>>
        {
            public bool Equals(KeyValuePair<string, string> x, KeyValuePair<string, string> y)
            {
                return x.Value == y.Value;
            }

            public int GetHashCode(KeyValuePair<string, string> obj)
            {
                return obj.Value.GetHashCode();
            }
        }
    }
}
