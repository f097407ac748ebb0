/*
 * A case entry in the folder tree. It passes every value to TreeCaseBaseDTO and offers a shared
 * Empty sentinel.
 */
using System;

namespace PrivaVia.Product.F2.Common.FolderTrees
{
    public class TreeCaseDTO : TreeCaseBaseDTO
    {
        [Obsolete("For serialization purposes only")]
        public TreeCaseDTO() { }

        public TreeCaseDTO(
            long parentId,
            string name,
            TreeFolderTypes? type,
            long linkNodeId,
            string f2CaseNumber,
            long caseNodeId,
            DateTime? caseFolderListChangedDate
        )
            : base(parentId, name, type, linkNodeId, f2CaseNumber, caseNodeId, caseFolderListChangedDate) { }

        /// <summary>
        /// Any instance whose CaseNodeId is -1 counts as empty, not only the shared Empty.
        /// </summary>
        public bool IsEmpty() => CaseNodeId == -1L;

        /// <summary>
        /// One instance is shared by all callers, so changing its settable members affects every
        /// user of Empty.
        /// </summary>
        public static TreeCaseDTO Empty { get; } = new TreeCaseDTO(){
            CaseNodeId = -1L
        };
    }
}
