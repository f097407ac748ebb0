namespace PrivaVia.Utility.Localization
{
	/// <summary>
	/// A localized text, with whether a dictionary lookup was made (and so the extract file
	/// consulted) and whether a translation was found.
	/// </summary>
	public class LocalizeDetailedResult
	{
		public string Result { get; }
		public bool TriggeringExtractFile { get; }
		public bool WasLocalized { get; }

		public LocalizeDetailedResult(string result, bool triggeringExtractFile, bool wasLocalized)
		{
			Result = result;
			TriggeringExtractFile = triggeringExtractFile;
			WasLocalized = wasLocalized;
		}
	}
}
