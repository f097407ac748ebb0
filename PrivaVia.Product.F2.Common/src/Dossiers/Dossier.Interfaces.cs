using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Dossiers
{
	/// <summary>
	/// Dossier operation multi args.
	/// </summary>
	public interface IDossierMultiOperationArgs
	{
		/// <summary>
		/// List of dossiers that should be affected by operation.
		/// </summary>
		List<long> DossierNodeIds { get; set; }
	}


	/// <summary>
	/// Dossier operation multi result.
	/// </summary>
	public interface IDossierMultiOperationResult
	{
		/// <summary>
		/// List of dossiers that have been affected by operation.
		/// </summary>
		List<long> AffectedDossierNodeIds { get; set; }

		/// <summary>
		/// List of all warnings and/or errors
		/// </summary>
		List<string> ErrorMessages { get; set; }
	}
}
