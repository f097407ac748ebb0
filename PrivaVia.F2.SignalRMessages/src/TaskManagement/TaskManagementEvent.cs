using System.Collections.Generic;
using PrivaVia.Collections;

namespace PrivaVia.F2.SignalRMessages.TaskManagement
{
	/// <summary>
	/// Meddelande som skickas när arbetet med ett async signert dokumeplanerings/paket har avslutats.
	/// </summary>
	public class FinishedWebPushAsyncEvent
	{
		// Id:t på användaren som begärt ett async signerat dokument/paket
		public int UserDocId { get; set; }

		/// <summary>Den inloggade användare för vars räkning som den effektiva användarens begäran utförs. Sätts bara
		/// i de fall som dessa skiljer sig åt.</summary>
		public int? LoggedOnUserDocId { get; set; }

		// Id:t på den task eller doc event som initierat den tidskrävande signeringsprocess som nu avslutats
		public long ActionId { get; set; }

		// Id:t på det ärende i vilket den tidskrävande signeringsprocessen knytet till den givna task:en startats, och i vilket den avslutades
		public long CaseNodeId { get; set; }

		/// <summary>
		/// Hashsträng som gör att man kan ignorera att lyssna på händelser som den som lyssnar själv
		/// har initierat. Vill man att alla klienter ska se ändringarna sätter man den till tom sträng
		/// </summary>
		public string OriginatingClientHash { get; }

		// URL som skickas med när arbetet är klart
		public string Url { get; set; }

		// Om exceptionen inträffade när vi lade den på kö eller innan så blir success falsk och för att
		// kunna visa vad som blev fel så skickar vi med ett meddelande
		public bool Success { get; set; }

		/// <summary>
		/// Anger om alla sessioner användaren har i alla klienter ska refreshas
		/// </summary>
		public bool Refresh { get; set; }

		// Text denna meddelande som skickas med när vi inte lyckas
		public string Message { get; set; }

		/// <summary>
		/// Tasks that have changed, each paired with a list of strings
		/// </summary>
		public Pair<long, List<string>>[] DirtyTasks { get; set; }


		/// <summary>
		/// Create urrent instance
		/// </summary>
		/// <param name="originatingClientHash">Empty string will return the request to the user.</param>
		public FinishedWebPushAsyncEvent(string originatingClientHash)
		{
			// Stored as given and readable only, since the property has no setter; per the
			// parameter note, an empty string also returns the result to the requesting user's own
			// client.
			OriginatingClientHash = originatingClientHash;
		}
	}

	/// <summary>
	/// Meddelande som skickas medan arbetet med ett async signert dokument/paket pågår.
	/// </summary>
	public class WaitingWebPushAsyncEvent
	{
		// Id:t på användaren som begärt ett async signerat dokument/paket
		public int UserDocId { get; set; }

		/// <summary>Den inloggade användare för vars räkning som den effektiva användarens begäran utförs. Sätts bara
		/// i de fall som dessa skiljer sig åt.</summary>
		public int? LoggedOnUserDocId { get; set; }

		// Id:t på den task eller doc event som initierat den tidskrävande signeringsprocessen
		public long ActionId { get; set; }

		// Id:t på det ärende i vilket den tidskrävande signeringsprocessen knytet till den givna task:en startats
		public long CaseNodeId { get; set; }

		/// <summary>
		/// Hashsträng som gör att man kan ignorera att lyssna på händelser som den som lyssnar själv
		/// har initierat. Vill man att alla klienter ska se ändringarna sätter man den till tom sträng
		/// </summary>
		public string OriginatingClientHash { get; }

		// Om exceptionen inträffade när vi lade den på kö eller innan så blir success falsk
		public bool Success { get; set; }

		/// <summary>
		/// Create urrent instance
		/// </summary>
		/// <param name="originatingClientHash">Empty string will return the request to the user.</param>
		public WaitingWebPushAsyncEvent(string originatingClientHash)
		{
			// Same rule as the finished event: the value is fixed at construction, and an empty
			// string keeps the requesting client from filtering out its own message.
			OriginatingClientHash = originatingClientHash;
		}
	}
}
