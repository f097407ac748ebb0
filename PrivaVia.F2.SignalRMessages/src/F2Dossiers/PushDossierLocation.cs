namespace PrivaVia.F2.SignalRMessages.F2Dossiers
{
	/// <summary>
	/// Location of the dossier.
	/// </summary>
	public enum PushDossierLocation
	{
		// Inkorgen för den inloggade användaren
		Inbox = 1,
		/// <summary>
		/// Skrivbordet
		/// </summary>
		Desktop = 2,
		// Arkivet för den inloggade användaen
		Archive = 3,
		// Utkorgen för den inloggade användaen
		Outbox = 4,
		// Användarens korg
		MyBin = 5
	}
}
