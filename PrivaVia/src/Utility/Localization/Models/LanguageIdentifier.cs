namespace PrivaVia.Utility.Localization.Models
{
	/// <summary>
	/// Names a dictionary language: its id (the language code) and display name.
	/// </summary>
	public class LanguageIdentifier
	{
		public string Id { get; set; }
		public string Name { get; set; }
	}
}
