/*
 * Base node of the case dossier folder tree. The XmlInclude attributes let XmlSerializer write and
 * read folder and file instances held in lists typed as this base class.
 */
using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common.FolderTrees.CaseDossiers
{
    [XmlInclude(typeof(CaseDossiersFolder))]
    [XmlInclude(typeof(CaseDossiersFile))]
    public class CaseDossiersFolderItem
    {
        public long Id { get; set; }

        public long? ParentId { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// No constructor sets Icon.
        /// </summary>
        public string Icon { get; set; }

        public CaseDossiersFolderItem() { }

        public CaseDossiersFolderItem(long id, long? parentId, string name)
        {
            Id = id;
            ParentId = parentId;
            Name = name;
        }
    }
}
