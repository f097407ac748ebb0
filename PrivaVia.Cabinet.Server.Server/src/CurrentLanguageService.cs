/*
 * Stores the current language as a named value in the database handler context. Setting it also
 * applies the language as the thread's culture and UI culture, while reading it does not touch the
 * culture.
 */
using PrivaVia.Database;
using System.Globalization;
using System.Threading;
using PrivaVia.Product.F2.Common;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server
{
    public class CurrentLanguageService : PrivaVia.Utility.FileLocalizer.ILanguageService
    {
        static private IDBHandlerContext GetContext() => DBHandler.GetContext(true);

        private const string LANGUAGE_VARNAME = "CurrentLanguage";
        public string CurrentLanguage
        {
            get 
            {
                var context = GetContext();
                return context[LANGUAGE_VARNAME] as string;
            }
            set
            {
                var context = GetContext();
                context[LANGUAGE_VARNAME] = value;
                RegisterCulture(value);
            }
        }
        private void RegisterCulture(string culture)
        {
            // A null language falls back to the configured culture; when neither is set, the
            // thread culture is left as is.
            culture = culture ?? (string)F2GeneralServerAppSettings.Culture;
            if (culture == null)
            {
                return;
            }
            try
            {
                // An unknown culture name raises CultureNotFoundException; the language stays
                // stored in the context, but the thread culture is unchanged.
                var cultureInfo = CultureInfo.GetCultureInfo(culture);
                Thread.CurrentThread.CurrentCulture = cultureInfo;
                Thread.CurrentThread.CurrentUICulture = cultureInfo;
            }
            catch (CultureNotFoundException)
            {
                // Failed to set culture. No big deal.
            }
        }
    }
}
