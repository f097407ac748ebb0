/*
 * Request arguments for a navigation folder: the folder node id and a default TreeFolderTypes
 * value. The parameterless constructor, marked for serialization, leaves both at their defaults.
 */
using PrivaVia.Product.F2.Common.FolderTrees;

namespace PrivaVia.Product.F2.Common.Navigation
{
    public class GetNavigationFolderArgs
    {
        [System.Obsolete("For serialization purposes only")]
        public GetNavigationFolderArgs()
        {

        }

        public GetNavigationFolderArgs(long folderNodeId, TreeFolderTypes defaultFolderType)
        {
            FolderNodeId = folderNodeId;
            DefaultFolderType = defaultFolderType;
        }

        public long FolderNodeId { get; set; }
        public TreeFolderTypes DefaultFolderType { get; set; }
    }
}
