using CPort.Domain.Foundation;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Interfaces;
using System.Collections.Generic;

namespace PrivaVia.Cabinet.Server.Server.CPort.ReportFoundation
{
	/// <summary>
	/// Interface for foundation service
	/// </summary>
	public interface IFoundationService
	{
		/// <summary>
		/// Gets collection of Foundation IDs  
		/// </summary>
		IEnumerable<string> GetFoundationIds();

		/// <summary>
		/// Gets collection of Foundations
		/// </summary>
		IEnumerable<FoundationDTO> GetFoundations();

		/// <summary>
		/// Gets a specific Foundation DTO object
		/// </summary>
		FoundationDTO GetFoundation(string foundationId);

		/// <summary>
		/// Gets the foundation definition specified by the foundationId
		/// </summary>
		FoundationDefinition GetFoundationDefinition(string foundationId);
	}
}
