/*
 * Pairs a case folder's id with its name, without any validation.
 */
namespace PrivaVia.Product.F2.Common.FolderTrees
{
    public class SimpleCaseFolder
    {
        public string Name { get; set; }
        public long CaseFolderId { get; set; }
    }
}
