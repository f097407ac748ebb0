/*
 * Decides which file extensions take part in office metadata removal, using the
 * RemoveOfficeMetaDataExtensions configuration section, which is read on first use and then kept
 * for the process; a missing section enables none.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.OfficeMetaDataRemover {
    public class OfficeMetaDataRemoverInterface {
        /// <summary>
        /// Copies the set into a new list on each access.
        /// </summary>
        public static IReadOnlyList<string> EnabledFileExtensions => extensions.Value.ToList();
        
        static Lazy<HashSet<string>> extensions = new Lazy<HashSet<string>>(ReadExtensionsFromConfig);

        static HashSet<string> ReadExtensionsFromConfig() {
            HashSet<string> result = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
            var keys = System.Configuration.ConfigurationManager.GetSection("RemoveOfficeMetaDataExtensions") as System.Collections.Specialized.NameValueCollection;
            if (keys!=null)
            {
                foreach(string key in keys)
                {
                    // A value may hold several extensions split on '|', e.g. "docx|xlsx" adds two,
                    // and lookups ignore case.
                    foreach( var extension in keys[key].Split('|'))
                       result.Add(extension);
                }
            }
            return result;
        }

        public static bool FileExtensionEnabled(string fileextension) {
            return extensions.Value.Contains(fileextension);
        }
    }
}
