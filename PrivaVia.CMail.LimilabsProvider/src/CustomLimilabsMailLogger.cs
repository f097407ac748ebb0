namespace PrivaVia.Common.CMail
{
	/// <summary>
	/// The logger that the Limilabs provider names for its mail protocol log (as RLog); the provider
	/// calls no member of it.
	/// </summary>
	public static class CustomLimilabsMailLogger
	{
	}
}
