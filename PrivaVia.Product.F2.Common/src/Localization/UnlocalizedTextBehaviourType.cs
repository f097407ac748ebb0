/*
 * Reaction to unlocalized text: nothing, inform the server, or also show a warning.
 */
namespace PrivaVia.Product.F2.Common.Localization
{
	public enum UnlocalizedTextBehaviourType
	{
		None = 0,
		InformServer,
		InformServerAndShowWarning
	}
}
