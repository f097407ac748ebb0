/*
 * Common root of the folder tree DTOs. XmlInclude lets XmlSerializer handle TreeFolderDTO,
 * TreeCaseDTO and TreeCaseFolderDTO through base-typed references. The constructor sets only
 * parent, name and type and leaves the four refresh intervals null.
 */
using PrivaVia.Product.F2.Common.GridSettings;
using System;
using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common.FolderTrees
{
    [XmlInclude(typeof(TreeFolderDTO))]
    [XmlInclude(typeof(TreeCaseDTO))]
    [XmlInclude(typeof(TreeCaseFolderDTO))]
    public abstract class TreeFolderBaseDTO
    {
        [Obsolete("For serialization purposes only")]
        public TreeFolderBaseDTO() { }

        public TreeFolderBaseDTO(long parentId, string name, TreeFolderTypes? type)
        {
            ParentId = parentId;
            Name = name;
            Type = type;
        }

        public long ParentId { get; set; }

        public string Name { get; set; }

        public TreeFolderTypes? Type { get; set; }

        /// <summary>
        /// Each refresh interval is nullable and stays null unless a caller sets it; no constructor
        /// here assigns one.
        /// </summary>
        public int? RefreshIntervalWhenActiveDossiers { get; set; }

        public int? RefreshIntervalWhenActiveCases { get; set; }

        public int? RefreshIntervalWhenActiveDocuments { get; set; }

        public int? RefreshIntervalWhenActiveRequisitions { get; set; }
    }
}
