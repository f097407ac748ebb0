using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Links
{
	/// <summary>
	///  Contains all the methods to interct with short links.
	/// </summary>
	public interface IShortLinkService
	{
		/// <summary>
		/// Gets all short links.
		/// </summary>
		/// <returns>All short links existing in the current database.</returns>
		List<ShortLinkDTO> GetAllShortLinks();

		/// <summary>
		/// Create a new short link from an existing actual link.
		/// </summary>
		/// <param name="args">The arguments to create a new short link from a given actual link.</param>
		/// <returns>New <see cref="ShortLinkDTO"/> that can transfered to the client side.</returns>
		ShortLinkDTO CreateShortLink(CreateShortLinkArgs args);

		/// <summary>
		/// Gets a short link for a given case or dossier node.
		/// </summary>
		/// <param name="args">Includes the an id of a dossier or case node to get its short link.</param>
		/// <returns>The associated short link or null is no short link is associated.</returns>
		ShortLinkDTO GetShortLink(GetShortLinkArgs args);

		/// <summary>
		/// Deletes a short link.
		/// </summary>
		/// <param name="args">Short link id and its associated objects.</param>
		void DeleteShortLink(DeleteShortLinkArgs args);
	}
}
