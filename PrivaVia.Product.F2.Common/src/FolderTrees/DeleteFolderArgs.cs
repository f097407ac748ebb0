/*
 * Names a folder node to delete, together with an OverrideMd5 string.
 */
namespace PrivaVia.Product.F2.Common.FolderTrees
{
    public class DeleteFolderArgs
    {
        public long NodeId { get; set; }
        public string OverrideMd5 { get; set; }
    }
}
