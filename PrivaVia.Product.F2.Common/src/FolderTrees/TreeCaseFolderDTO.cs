/*
 * A folder inside a case in the folder tree. The case values go to TreeCaseBaseDTO, and this class
 * stores the folder's own id and its parent folder id.
 */
using System;

namespace PrivaVia.Product.F2.Common.FolderTrees
{
    public class TreeCaseFolderDTO : TreeCaseBaseDTO
    {
        [Obsolete("For serialization purposes only")]
        public TreeCaseFolderDTO() { }

        public TreeCaseFolderDTO(
            long parentId,
            string name,
            TreeFolderTypes? type,
            long linkNodeId,
            string f2CaseNumber,
            long caseNodeId,
            DateTime? caseFolderListChangedDate,
            long caseFolderId,
            long caseFolderParentId
        )
            : base(parentId, name, type, linkNodeId, f2CaseNumber, caseNodeId, caseFolderListChangedDate)
        {
            CaseFolderId = caseFolderId;
            CaseFolderParentId = caseFolderParentId;
        }

        /// <summary>
        /// Kept separately from the ParentId inherited from the tree base class; the constructor
        /// sets both independently.
        /// </summary>
        public long CaseFolderId { get; set; }

        public long CaseFolderParentId { get; set; }
    }
}
