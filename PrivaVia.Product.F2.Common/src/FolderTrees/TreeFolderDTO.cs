/*
 * Data objects describe nodes of a folder tree for transfer and serialization: folder nodes whose
 * children can be any node, and abstract case nodes whose children are only case folders, each
 * also carrying case link ids, a case number and a folder-list change date.
 */
using PrivaVia.F2;
using System;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.FolderTrees
{
    public class TreeFolderDTO : TreeFolderBaseDTO
    {
        public long FolderNodeId { get; set; }
        /// <summary>
        /// A new Folder is built on every read, so changes made to it never reach this object; a
        /// null Type stays null through the cast.
        /// </summary>
        public Folder Folder => new Folder() { NodeId = FolderNodeId, Name = Name, Type = (Folder.FolderTypes?)Type };
        /// <summary>
        /// Starts empty rather than null, so children can be added at once.
        /// </summary>
        public List<TreeFolderBaseDTO> Items { get; set; } = new List<TreeFolderBaseDTO>();

        /// <summary>
        /// Calling this in code gives an obsolete warning; serializers can still use it.
        /// </summary>
        [System.Obsolete("For serialization purposes only")]
        public TreeFolderDTO() { }

        public TreeFolderDTO(long parentId, string name, TreeFolderTypes? type, long foldereNodeId) : base(parentId, name, type)
        {
            FolderNodeId = foldereNodeId;
        }
    }

    public abstract class TreeCaseBaseDTO : TreeFolderBaseDTO
    {
        /// <summary>
        /// Unlike folder nodes, a case node only holds case folder children.
        /// </summary>
        public List<TreeCaseFolderDTO> Items { get; set; } = new List<TreeCaseFolderDTO>();

        [System.Obsolete("For serialization purposes only")]
        public TreeCaseBaseDTO() { }

        public TreeCaseBaseDTO(long parentId, string name, TreeFolderTypes? type, long linkNodeId, string f2CaseNumber, long caseNodeId, DateTime? caseFolderListChangedDate) : base(parentId, name, type)
        {
            LinkNodeId = linkNodeId;
            F2CaseNumber = f2CaseNumber;
            CaseNodeId = caseNodeId;
            CaseFolderListChangedDate = caseFolderListChangedDate;
        }

        public long LinkNodeId { get; set; }
        public string F2CaseNumber { get; set; }
        public long CaseNodeId { get; set; }
        public DateTime? CaseFolderListChangedDate { get; set; }
    }
}
