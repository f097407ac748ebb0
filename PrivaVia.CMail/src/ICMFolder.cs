using System;

namespace PrivaVia.CMail
{
    /// <summary>
    /// Folders form a tree whose root has no parent, with every folder linked to its store.
    /// </summary>
    public interface ICMFolder : IDisposable
    {
        /// <summary>
        /// Get parent folder. If null, then this folder is a store root folder.
        /// </summary>
        ICMFolder Parent { get; }


        /// <summary>
        /// Get store
        /// </summary>
        ICMStore Store { get; }


        /// <summary>
        /// Get folders in folder
        /// </summary>
        ICMFolders Folders { get; }


        /// <summary>
        /// Get mails in folder
        /// </summary>
        ICMItems Mails { get; }


        /// <summary>
        /// Get name of folder
        /// </summary>
        string Name { get; }


        /// <summary>
        /// Get the ID of the folder
        /// </summary>
        string ID { get; }

        /// <summary>
        /// Gets or sets a boolean signaling that this folder is the stores main inbox.
        /// </summary>
        bool IsInbox { get; set; }

        /// <summary>
        /// Get a subfolder. If it doesn't exsist, then it is created.
        /// </summary>
        ICMFolder EnsureFolder(string folderName);
    }
} // namespace
