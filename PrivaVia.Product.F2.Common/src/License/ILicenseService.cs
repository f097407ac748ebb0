using PrivaVia.F2.License;

namespace PrivaVia.Product.F2.Common.License
{
	/// <summary>
	/// Contains all the methods to get the parsed license information.
	/// </summary>
	public interface ILicenseService
	{
		/// <summary>
		/// Gets the license information.
		/// </summary>
		LicenseInformation LicenseInformation { get; }

		/// <summary>
		/// Informs whether the specified feature is currently enabled in license.
		/// </summary>
		/// <param name="feature">Name of the feature to check.</param>
		/// <returns>True if the feature is enabled.</returns>
		bool IsEnabledInLicense(string feature);

		/// <summary>
		/// Resets the in memory license information.
		/// </summary>
		void ResetLicenseInfo();
	}
}
