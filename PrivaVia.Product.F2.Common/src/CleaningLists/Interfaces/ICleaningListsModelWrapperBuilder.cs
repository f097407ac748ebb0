using PrivaVia.Product.F2.Common.CleaningLists.ItemDTOs;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.CleaningLists.Interfaces
{
	/// <summary>
	/// Prepares the wrapper around the View Model object of a specific type.
	/// </summary>
	public interface ICleaningListsModelWrapperBuilder
	{
		/// <summary>
		/// Creates the wrapper around Cleaning List Case Item View Model.
		/// </summary>
		/// <param name="dto">ViewModel object of Case.</param>
		/// <param name="sameCaseItems">Collection of the cases with the same Case Number among filtered <see cref="CleaningListDTO.Items">Cleaning List Items.</see></param>
		void ToViewModel(CleaningListCaseDTO dto, IEnumerable<CleaningListItemDTO> sameCaseItems);

		/// <summary>
		/// Creates the wrapper around Cleaning List Dossier Item View Model.
		/// </summary>
		/// <param name="dto">ViewModel object of Dossier.</param>
		/// <param name="sameCaseItemsAreMany">Tells whether the collection of the items of the owner case connected to this dossier has many or not. Zero collection size means true.</param>
		void ToViewModel(CleaningListDossierDTO dto, bool sameCaseItemsAreMany);
	}
}
