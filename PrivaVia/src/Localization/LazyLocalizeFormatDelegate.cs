/*
 * Delegate type that builds a LazyLocalizedString from a format string and parameters.
 */
namespace PrivaVia.Localization
{
	public delegate LazyLocalizedString LazyLocalizeFormatDelegate(string format, params LazyLocalizedStringParameter[] parameters);
}
