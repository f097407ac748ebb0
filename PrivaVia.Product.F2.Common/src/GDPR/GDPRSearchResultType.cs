using System.ComponentModel;

namespace PrivaVia.Product.F2.Common.GDPR
{
	/// <summary>
	/// Contains all possible GDPR text search present result types.
	/// </summary>
	public enum GDPRSearchResultType
	{
		/// <summary>
		/// The value 1 is not used, and Case is named F2Case. Stored numbers must stay as they are.
		/// </summary>
		[Description("Dossier")]
		Dossier = 0,

		[Description("Case")]
		F2Case = 2,

		[Description("Document")]
		Document = 3,

		[Description("NodeParty")]
		NodeParty = 4,

		[Description("Chat")]
		Chat = 5,

		[Description("Note")]
		Note = 6,

		[Description("Requisition")]
		Requisition = 7,

		[Description("Endorsement")]
		Endorsement = 8
	}
}
