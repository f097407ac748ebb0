using PrivaVia.Product.F2.Common.CleaningLists.Args;
using PrivaVia.Product.F2.Common.CleaningLists.ItemDTOs;
using PrivaVia.Product.F2.Common.CleaningLists.TopLevelDTOs;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.CleaningLists.Interfaces
{
	/// <summary>
	/// Service interface for Cleaning Lists.
	/// </summary>
	public interface ICleaningListService
	{
		#region Command methods

		/// <summary>
		/// Creates a new CleaningList.
		/// </summary>
		/// <param name="args">
		/// Contains the <see cref="CreateCleaningListArgs.CleaningListDossier">basic full data</see> of the CleaningList.
		/// </param>
		/// <returns>the <see cref="CleaningListDTO.FilterCount">count</see>-, 
		/// <see cref="CleaningListDTO.FilterWarnings">warning</see>-messages 
		/// that is set after apply the filter query on the <see cref="CreateCleaningListArgs.CleaningListDossier">dossiers of the Cleaning List</see> and the 
		/// <see cref="CleaningListDTO.FilterFields">filter fields description</see> for the template of the row of 
		/// Filter Fields Pane</returns>
		/// <remarks>
		/// Cleaning List can be used only, when it has a set of <see cref="CleaningListDTO.FilterFields">Filter Fields</see>, but it cannot
		/// be a pre-created template without filter fields description. Obviously it can exist without an
		/// applied or correct filter.
		/// </remarks>
		CreateCleaningListResult Create(CreateCleaningListArgs args);

		/// <summary>
		/// Updates a CleaningList.
		/// </summary>
		/// <param name="args">Contains the data of the update.</param>
		void Update(UpdateCleaningListArgs args);

		/// <summary>
		/// Deletes one Cleaning List.
		/// </summary>
		/// <param name="args">Contains the identifier of one single <see cref="CleaningListDTO">CleaningList</see> that is to be deleted.</param>
		void DeleteCleaningList(DeleteCleaningListArgs args);

		#endregion

		#region Query methods

		/// <summary>
		/// Gets the list of available Cleaning List.
		/// </summary>
		/// <returns>List of the <see cref="CleaningListDTO.Id">identifiers</see> and <see cref="CleaningListDTO.Name">names</see> of the available Cleaning Lists.</returns>
		CleaningListsDTO GetAll();

		/// <summary>
		/// Gets one Cleaning List.
		/// </summary>
		/// <param name="args">Contains the identifier of Cleaning List and the display versions required to determine the item warnings.</param>
		/// <returns>The details of <see cref="CleaningListDTO.Name">name</see> and <see cref="CleaningListDTO.ListFilters">filters</see> of the Cleaning List.</returns>
		CleaningListDTO GetList(GetCleaningListArgs args);

		/// <summary>
		/// Gets the <see cref="CleaningListItems.Count">items of the Cleaning List</see> and applies the current filter on them.
		/// </summary>
		/// <param name="args">Contains the identifier of Cleaning List and the display versions required to determine the item warnings.</param>
		/// <returns><see cref="CleaningListItems.Count">Item count</see> of the Cleaning List and the first <see cref="DefaultQueryItemCount"/> 
		/// items with <see cref="CleaningListItemDTO.MetaData">metadata</see>, , <see cref="CleaningListItemDTO.Warnings">warnings</see>
		/// and the <see cref="CleaningListItemDTO.Parties">related parties</see> of the found items.
		/// </returns>
		CleaningListItemsDTO GetItems(GetCleaningListItemsArgs args);

		/// <summary>
		/// Gets the details of the parties of the specified item of the Cleaning List.
		/// </summary>
		/// <param name="args">Identifier of the Cleaning List and the item.</param>
		/// <returns>List of the <see cref="CleaningListItemPartyDTO.Name">name</see> and <see cref="CleaningListItemPartyDTO.Address">address</see> of the specified item.</returns>
		List<CleaningListItemPartyDTO> GetPartiesForItem(GetPartiesForItemArgs args);

		#endregion
	}
}
