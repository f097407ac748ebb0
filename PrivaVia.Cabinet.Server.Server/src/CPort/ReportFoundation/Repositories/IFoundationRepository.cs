using CPort.Domain.Foundation;
using CPort.Domain.Interfaces;
using System.Collections.Generic;
using PrivaVia.Functional;

namespace PrivaVia.Cabinet.Server.Server.CPort.ReportFoundation.Repositories
{
	/// <summary>
	/// Interface for Foundation point
	/// </summary>
	public interface IFoundationRepository
	{
		/// <summary>
		/// Get foundation DTO's based on interface IFoundation
		/// </summary>
		/// <returns>IEnumerable containing foundation definitions</returns>
		IEnumerable<FoundationDefinition> Get();

		/// <summary>
		/// Get specific foundation based on name specifier. 
		/// </summary>
		/// <param name="name">Name specifier</param>
		/// <returns>FoundationBase nullable</returns>
		Surely<FoundationDefinition> Get(string name);
	}
}
