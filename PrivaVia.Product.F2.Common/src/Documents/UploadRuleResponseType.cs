namespace PrivaVia.Product.F2.Common.Documents
{
	/// <summary>
	/// Possible response rule types that can be applied to a file being uploaded
	/// to an input documentslot.
	/// </summary>
	public enum UploadRuleResponseType
	{
		/// <summary>
		/// The rule reports a warning - nothing is blocked.
		/// </summary>
		Warning,

		/// <summary>
		/// The rule report an error - the uploaded file should be denied.
		/// </summary>
		Error
	}
}
