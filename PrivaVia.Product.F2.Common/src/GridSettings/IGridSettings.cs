namespace PrivaVia.Product.F2.Common.GridSettings
{
	/// <summary>
	/// Represents a basic grid setting pushed from the client to the server.
	/// </summary>
	public interface IGridSettings
	{
		/// <summary>
		/// Represent the document context for the grid.
		/// Dossier or Case. E.g. Output manager is using dossier doc id.
		/// </summary>
		int? DocId { get; }

		/// <summary>
		/// Name of the grid or unique part of grid.
		/// </summary>
		string GridName { get; }

		/// <summary>
		/// A custom id is used to send the associated object type to the server, e.g. CopyDossierToCaseArgs.
		/// The associtated object is used to differentiate between a large number of grids in the context of a document.
		/// E.g. an associated object Guid with ComponentName "SearchCaseList".
		/// </summary>
		string AssociatedObjectId { get; }
	}
}
