using System;

namespace PrivaVia.Product.F2.Common.DossierOperations
{
	/// <summary>
	/// All the possible contexts that can be searched.
	/// </summary>
	[Flags]
	public enum DossierSuggestionContexts
	{
		/// <summary>
		/// Search in dossier receiver list.
		/// </summary>
		Receivers = 0x0004,

		/// <summary>
		/// Search in case list.
		/// </summary>
		Cases = 0x0001,

		/// <summary>
		/// Search in dossier involved parties list.
		/// </summary>
		InvolvedParties = 0x0002
	}
}
