/*
 * The goal of this interface is to have a uniform way of handling search arguments
*/


namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// Ensures that ISearchArguments has a uniform interface 
    /// This is primarily to aid countAll method
    /// </summary>
    public interface ISearchArguments
	{
        /// <summary>
        /// Should create a copy of the object
        /// 
        /// The purpose is to ensure that object does not share references for the method check 
        /// that determines if for instance CountAll should be used (or the pagination session should simply be updated)
        /// </summary>
        /// <returns>A copy of the search arguments</returns>
        ISearchArguments Copy();

        /// <summary>
        /// Should determines if sa has the same search or validColumns properties
        /// Is basically a soft Equals method, that ignores some values in the search arguments
        /// 
        /// Two search arguments to CaseDossierSearch (old) are the same even even though it includes
        /// a attribute for user selected columns. For historic reasons this should be ignored in the equals method.
        ///  
        /// </summary>
        /// <param name="sa">The search args to compare to (the base class should not have any index filters)</param>
        /// <returns>Indicates whether they have the same search arguments or not</returns>
        bool SameSearch(ISearchArguments sa);

        /// <summary>
        /// This method should return true if the search arguments have an active search argument. 
        /// 
        /// That is a the search arguments specified will actually perform a filter on the result
        /// For instance leaving everything blank would be a unfiltered search equal to selecting everything.
        /// 
        /// </summary>
        /// <returns>A indicator</returns>
        bool HasActiveFilter();


        /// <summary>
        /// All Field
        /// </summary>
        string AllFields { get; set; }
    }
}
