using PrivaVia.Product.F2.Common.SharedServices;

namespace PrivaVia.Product.F2.Common.SearchTemplates.Utility
{
	/// <summary>
	/// Base Argument/UserContext behavior for *all* search operations. You may use this to derive subclassed behavior, and the services
	/// will automatically use the features of the subclassed Searching Arguments.
	/// 
	/// As such, if you need to specify subclassed behavior, you can do that.
	/// </summary>
	public interface ISearchTemplateArgs
	{
        /// <summary>
        /// Search settings shared by all search operations.
        /// </summary>
        SearchTemplateSearchArgs SearchTemplateSearchArgs { get; }

	}
}
