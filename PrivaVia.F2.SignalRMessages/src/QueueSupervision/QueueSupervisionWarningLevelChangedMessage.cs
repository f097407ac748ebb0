using System.Collections.Generic;

namespace PrivaVia.F2.SignalRMessages.QueueSupervision
{
	/// <summary>
  /// Meddelande som skickas till användaren att kötillsyningsnivån förändrats
  /// </summary>
	public class QueueSupervisionWarningLevelChangedMessage
	{
		/// <summary>
		/// Ska användaren varnas? Tom lista nollställer för alla användare, nollställ samtidigt som du varnar grupperna så missar de inga meddelanden
		/// denna variabel. 
		/// </summary>
		public bool WarnUsers { get; }
		
		/// <summary>
		/// Samma lista som FAF skickar
		/// </summary>
		public List<int> UserDocIds { get; }

    /// <summary>
    /// Identifierar om det är receiver som svarar på request som skickar ut detta eller ett request från
    /// en vanlig klient. Ignoreras notifications från receiver sätter man till värdet EMPTY (de flesta gör det)
    /// </summary>
    public string OriginatingClientHash { get; }

    /// <summary>
    /// Skapar en instans av klassen
    /// </summary>
    /// <param name="warnUsers">Ska användaren varnas? Tom lista nollställer för alla användare, nollställ samtidigt som du varnar grupperna så missar de inga meddelanden
    /// denna variabel.</param>
    /// <param name="userDocIds">Samma lista som FAF skickar</param>
    /// <param name="originatingClientHash">Identifierar den klient som initierat åtgärden för att klienten kan ignorera sitt eget hash</param>
    public QueueSupervisionWarningLevelChangedMessage(bool warnUsers, List<int> userDocIds, string originatingClientHash)
		{
			// WarnUsers and UserDocIds are read together: per the doc comment, an empty id list
			// resets the warning for all users.
			WarnUsers = warnUsers;
      // The caller's list is stored as is rather than copied, so changing it after construction
      // also changes this message; a null list is not rejected.
      UserDocIds = userDocIds;
      OriginatingClientHash = originatingClientHash;
		}
	}
}
