/*
 * Names a folder by node id and name and lists the node ids to unlink from it. The Folder overload
 * copies NodeId and Name from the folder object.
 */
namespace PrivaVia.Product.F2.Common.FolderTrees
{
    public class DeleteLinksFromFolderArgs
    {
        public DeleteLinksFromFolderArgs() { }

        public DeleteLinksFromFolderArgs(long folderId, string folderName, long[] nodeIds)
        {
            FolderId = folderId;
            FolderName = folderName;
            NodeIds = nodeIds;
        }

        /// <summary>
        /// A null folder throws NullReferenceException. The nodeIds array is stored without
        /// copying.
        /// </summary>
        public DeleteLinksFromFolderArgs(Folder folder, long[] nodeIds)
        {
            FolderId = folder.NodeId;
            FolderName = folder.Name;
            NodeIds = nodeIds;
        }

        public long FolderId { get; set; }

        public string FolderName { get; set; }

        public long[] NodeIds { get; set; }
    }
}
