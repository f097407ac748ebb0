namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// Indicates what is selected in *SelectionTree (case, dossier, document,node)
    /// </summary>
    public enum SelectionTypes
    {
        /// <summary>
        /// Mirrors the matching NodeTypes kinds but uses its own numbering, so the two enums cannot
        /// be cast into each other.
        /// </summary>
        None = 0,
        EsdhCase = 1,
        EsdhDossier = 2,
        Document = 3,
        TreeNode = 4
    }

}
