using PrivaVia.Product.F2.Common.DistributionList.Args;
using PrivaVia.Product.F2.Common.DistributionList.DTOs;

namespace PrivaVia.Product.F2.Common.DistributionList
{
	/// <summary>
	/// Service interface for Distribution Lists.
	/// </summary>
	public interface IDistributionListService
	{
		/// <summary>
		/// Gets the distribution lists for this user.
		/// </summary>
		/// <param name="args">Arguments for the GetAllDistributionLists service method</param>
		/// <returns>List of DistributionListNewDTOs, indexed by their ID</returns>
		DistributionListsDTONew GetAllDistributionLists(GetAllDistributionListsArgs args);

		/// <summary>
		/// Gets one distribution list based on its ID - including the contents of that distribution list.
		/// This version differs from the original in that it returns a fairly full-featured DTO.
		/// </summary>
		/// <param name="args">Arguments for the GetDistributionList service method</param>
		/// <returns>A DistributionListNewDTO</returns>
		DistributionListDTONew GetDistributionListNew(GetDistributionListArgsNew args);

		/// <summary>
		/// Creates a new distribution list.
		/// </summary>
		/// <param name="args">Arguments for the CreateDistributionList service method</param>
		void CreateDistributionListNew(CreateDistributionListArgsNew args);

		/// <summary>
		/// Updates the properties of a distribution list except those concerned with its contents.
		/// </summary>
		/// <param name="args">Arguments for the UpdateDistributionList service method</param>
		void UpdateDistributionListNew(UpdateDistributionListArgsNew args);

		/// <summary>
		/// Deletes the distribution list - this operation is only allowed if the current user's
		/// default organization is the owner of the distribution list.
		/// 
		/// This version differs from the other in that the user gets a DeleteResult instead of a boolean -
		/// the list is not always deleted.
		/// </summary>
		/// <param name="args">Arguments for the DeleteDistributionList service method</param>
		void DeleteOrDeactivateDistributionList(DeleteOrDeactivateDistributionListArgs args);

		/// <summary>
		/// For a given distribution list similar to ExpandDistributionListNew, but sets InstanceId to null
		/// every time it returns a parameter.
		/// </summary>
		DistributionListShowContentsDTO ExpandDistributionListNew(ExpandDistributionListNewArgs args);

		/// <summary>
		/// For a given distribution list, recursively expands its contents into a 
		/// flat list of contact-surrogate parties including roles, and returns the 
		/// contents of the list (browseable?)
		/// </summary>
		ExpandDistributionListDTO ExpandDistributionList(ExpandDistributionListArgs args);

		/// <summary>
		/// Similar to ExpandDistributionList, but uses a distribution 'search' key with wildcards for searching distribution lists.
		/// For a given distribution list on this form:
		/// pn1::type::name,pn2::type::name(,pr,eol);pnrel1::type::name,pnrel2::type::name(,pr,eol)...
		/// recursively expands its contents into a flat list of contact-surrogate parties and returns the 
		/// browsable contents of that list.
		/// </summary>
		ExpandDistributionListDTO ExpandDistributionListBySearchArgs(ExpandDistributionListBySearchArgs args);

		/// <summary>
		/// Similar to ExpandDistributionList, but works with a List of ID's (Distribution Lists)
		/// This implementation uses a distribution search key on the form:
		/// pn1::type::name,pn2::type::name(,pr,eol);pnrel1::type::name,pnrel2::type::name(,pr,eol)...
		/// recursively expands its contents into a flat list of contact-surrogate parties and returns the 
		/// browsable contents of the lists as a concatenated browseable string.
		/// </summary>
		ExpandDistributionListsDTO ExpandDistributionLists(ExpandDistributionListsArgs args);
	}
}
