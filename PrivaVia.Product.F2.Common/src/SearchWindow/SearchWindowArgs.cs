namespace PrivaVia.Product.F2.Common.SearchWindow
{
    /// <summary>
    /// Arguments to open the search window
    /// </summary>
    public class SearchWindowArgs
    {
        /// <summary>
        ///  If true HideSelection is set to false, 
        /// </summary>
        public bool IsSingleSelect { get; set; }

        /// <summary>
        /// If the window is opened from the Grids and the search has single select,
        /// the search cannot be closed.
        /// This flag is needed as in the Document View the Search also uses single select
        /// but the search can be closed allwoing the user to make the selection in the view rather
        /// than the search window.
        /// </summary>
        public bool SingleSelectInGridsExceptDocumentView { get; set; }
    }
}
