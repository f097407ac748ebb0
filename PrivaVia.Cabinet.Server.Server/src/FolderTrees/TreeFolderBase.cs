using System;
using PrivaVia.Product.F2.Common.FolderTrees;

namespace PrivaVia.Cabinet.Server.Server
{
    /// <summary>
    /// A row of the folder tree that FolderService reads (a folder, a case linked into a folder or
    /// a folder of such a case), filled from the row's columns by name and turned into its DTO.
    /// </summary>
    public abstract class TreeFolderBase
    {
        public long ParentNodeId { get; set; }
        public string Name { get; set; }
        public TreeFolderTypes? Type { get; set; }
    }

    public class TreeFolder : TreeFolderBase
    {
        public long FolderNodeId { get; set; }

        public TreeFolderDTO ToDTO() => new TreeFolderDTO(ParentNodeId, Name, Type, FolderNodeId);
    }

    /// <summary> A case linked into a folder (LinkNodeId is the link node). </summary>
    public class TreeCase : TreeFolderBase
    {
        public long LinkNodeId { get; set; }
        public string F2CaseNumber { get; set; }
        public long CaseNodeId { get; set; }
        public DateTime? CaseFolderListChangedDate { get; set; }
        public long CaseFolderId { get; set; }
        public long CaseFolderParentId { get; set; }

        public TreeCaseDTO ToCaseDTO() => new TreeCaseDTO(ParentNodeId, Name, Type, LinkNodeId, F2CaseNumber, CaseNodeId, CaseFolderListChangedDate);
    }

    /// <summary> A folder of a linked case; CaseFolderParentId 0 puts it directly under the case. </summary>
    public class TreeCaseFolder : TreeCase
    {
        public TreeCaseFolderDTO ToCaseFolderDTO() =>
            new TreeCaseFolderDTO(ParentNodeId, Name, Type, LinkNodeId, F2CaseNumber, CaseNodeId, CaseFolderListChangedDate, CaseFolderId, CaseFolderParentId);
    }
}
