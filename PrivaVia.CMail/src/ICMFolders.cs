using System;
using System.Collections;
using System.Collections.Generic;

namespace PrivaVia.CMail
{
    /// <summary>
    /// Type safe collection of folders
    /// </summary>
    public interface ICMFolders : IEnumerable<ICMFolder>, IDisposable
    {
        /// <summary>
        /// Get parent store
        /// </summary>
        ICMStore Store { get; }


        /// <summary>
        /// Add new folder
        /// </summary>
        ICMFolder Add(string folderName);


        /// <summary>
        /// Get a folder by name
        /// </summary>
        ICMFolder GetByName(string folderName);
    }
} // namespace
