using System.Collections.Generic;
using System.Linq;
using PrivaVia;
using PrivaVia.Utility;
using PrivaVia.Product.F2.Common.GDPR;
using PrivaVia.Database;
using PrivaVia.Product.F2.Common;
using PrivaVia.ErrorHandling;
using log4net;
using PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server.GDPR
{
    /// <summary>
    /// GDPR search handler
    /// </summary>
    public class GDPRSearchHandler
    {

        /// <summary>
        /// Logger
        /// </summary>
        private readonly log4net.ILog Logger;

        /// <summary>
        /// Localizer
        /// </summary>
        private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        /// <summary>
        /// Current user info 
        /// </summary>
        private EsdhUserInfo CurrentUserInfo;

        /// <summary>
        /// Generic handler
        /// </summary>
        private GenericHandler<GDPRSearch> Handler;

        /// <summary>
        /// Constructs the handler
        /// </summary>
        /// <param name="uinf"></param>
        public GDPRSearchHandler(EsdhUserInfo uinf)
        {
            Logger = LogManager.GetLogger(GetType());
            CurrentUserInfo = uinf;
            Handler = new GenericHandler<GDPRSearch>();
        }

        /// <summary>
        /// Gets all gdpr searches
        /// </summary>
        /// <returns></returns>
        public List<GDPRSearch> GetAllSearches()
        {
            return Handler.ReadAll();
        }

        /// <summary>
        /// Gets a specific search
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public GDPRSearch GetSearch(int id)
        {
            return Handler.Get(id);
        }

        /// <summary>
        /// Creates or saves search
        /// </summary>
        /// <param name="gdprSearchId"></param>
        /// <param name="title"></param>
        /// <returns></returns>
        public int SaveSearch(int? gdprSearchId, string title)
        {
            // A non-null id means update an existing search; null means create one.
            if (gdprSearchId != null)
            {
                // If the id no longer exists, the following line dereferences the result of Get.
                // Unlike DeleteSearch, this path gives no MissingResourceException.
                var gdprSearch = Handler.Get(gdprSearchId.Value);
                gdprSearch.Title = title;
                Handler.Update(gdprSearch);
                return gdprSearch.Id;
            }
            else
            {
                // The returned id is cast to int because GDPRSearch.Id is an int.
                return (int)Handler.Create(new GDPRSearch() { Title = title });
            }
        }

        /// <summary>
        /// Deletes a search
        /// </summary>
        /// <param name="searchId"></param>
        public void DeleteSearch(int searchId)
        {
            // Reads by id rather than using Get, so a missing search can be reported with a
            // localized MissingResourceException.
            var searches = Handler.Read("Id = @param1", searchId);
            if (searches.Count == 0)
            {
                Logger.Debug($"Could not find the GDPR search with id: {searchId}");
                throw new MissingResourceException(_("Could not delete the GDPR search as it doesn't exist anymore."));
            }
            // Only the GDPRSearch row is deleted here. Its arguments, items, log entries and
            // disclosure links are removed by their own handlers.
            Handler.Delete(searches.FirstOrDefault());
        }
    }
}
