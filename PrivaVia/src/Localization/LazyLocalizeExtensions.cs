/*
 * Wraps a format text and its parameters in a LazyLocalizedString, so localization waits until
 * string conversion.
 */
namespace PrivaVia.Localization
{
	public static class LazyLocalizeExtensions
	{
		public static LazyLocalizedString LazyLocalize(this string format, params LazyLocalizedStringParameter[] parameters)
		{
			return LazyLocalizedString.New(format, parameters);
		}
	}
}
