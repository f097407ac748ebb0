namespace PrivaVia.Product.F2.Common.Preview
{
	/// <summary>
	/// Carries the language and how many times the web view has been initialized.
	/// </summary>
	public class WebViewInitializationDTO
	{
		[System.Obsolete("For serialization purposes only")]
		public WebViewInitializationDTO()
		{
		}

		/// <summary>
		/// The parameterless constructor is kept for serializers; code should use this one.
		/// </summary>
		public WebViewInitializationDTO(string languageId, int initializationCount)
		{
			LanguageId          = languageId;
			InitializationCount = initializationCount;
		}

		/// <summary>
		/// Hente språket fra searchConsumer webView
		/// </summary>
		public string LanguageId { get; set; }

		/// <summary>
		/// Telle opp hvor mange ganger webView blir initialisert
		/// </summary>
		public int InitializationCount { get; set; }
	}
}
