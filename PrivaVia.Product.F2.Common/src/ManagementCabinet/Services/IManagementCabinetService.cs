using PrivaVia.Product.F2.Common.ManagementCabinet.DTOs;

namespace PrivaVia.Product.F2.Common.ManagementCabinet.Services
{
	/// <summary>
	/// Service interface for managementcabinet.
	/// </summary>
	public interface IManagementCabinetService
	{
		#region Query methods

		/// <summary>
		/// Gets a management cabinet by unit node id
		/// </summary>
		/// <param name="args">GetCabinetArgs</param>
		/// <returns>The actual cabinet instance</returns>
		CabinetDTO GetCabinet(GetCabinetArgs args);

		/// <summary>
		/// Gets the settings pertaining to the management cabinet.
		/// The settings are used for communicating the selection of properties
		/// in the client.
		/// </summary>
		/// <returns>A cabinet settings object</returns>
		CabinetSelectionDTO GetCabinetSelection();
		#endregion
	}
}
