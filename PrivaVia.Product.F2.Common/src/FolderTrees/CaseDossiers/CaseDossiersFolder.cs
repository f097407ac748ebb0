using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common.FolderTrees.CaseDossiers
{
    /// <summary>
    /// Branch of a case folder tree whose FolderItems may hold files and subfolders.
    /// </summary>
    public class CaseDossiersFolder : CaseDossiersFolderItem
    {
        public List<CaseDossiersFolderItem> FolderItems { get; set; }

        /// <summary>
        /// The parameterless constructor leaves FolderItems null.
        /// </summary>
        public CaseDossiersFolder() { }

        /// <param name="folderItems">
        /// This should be a list of <see cref="CaseDossiersFile"/> and/or <see cref="CaseDossiersFolder"/>
        /// </param>
        public CaseDossiersFolder(long id, long? parentId, string name, List<CaseDossiersFolderItem> folderItems)
            : base(id, parentId, name)
        {
            FolderItems = folderItems;
        }
    }
}
