namespace PrivaVia.Product.F2.Common
{
	/// <summary>
	/// Extend CaseType with proerties for managers
	/// <para> Ver 1.0</para>
	/// </summary>
	public interface ICaseType
	{
		/// <summary>
		/// is BOM exist?
		/// </summary>
		bool HasBOM { get; }
		/// <summary>
		/// is Meeting exist?
		/// </summary>
		bool HasMeeting { get; }

		/// <summary>
		/// is TaskGuide exist?
		/// </summary>
		bool HasTaskGuide { get; }

		/// <summary>
		/// F2 Manager?
		/// </summary>
		bool HasF2Manager { get; }
	}
}
