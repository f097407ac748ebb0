/*
 * Carries an optional document id; it is null when none is given.
 */
namespace PrivaVia.Product.F2.Common.FolderTrees
{
    public class GetFoldersTreeArgs
    {
        public int? DocId { set; get; }
    }
}
