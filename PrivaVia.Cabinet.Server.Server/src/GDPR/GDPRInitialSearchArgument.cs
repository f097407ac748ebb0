using System;
using System.Collections.Generic;
using PrivaVia;
using PrivaVia.Utility;
using PrivaVia.Database;
using log4net;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.GDPR;

namespace PrivaVia.Cabinet.Server.Server.GDPR
{
    /// <summary>
    /// GDPR initial search argument entry
    /// </summary>
    [Relation("GDPRInitialSearchArgument")]
    public class GDPRInitialSearchArgument
    {

        /// <summary>
        /// Id
        /// </summary>
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public int Id { get; set; }

        /// <summary>
        /// GDPRSearchId
        /// </summary>
        public int GDPRSearchId { get; set; }

        /// <summary>
        /// The argument type
        /// </summary>
        public GDPRSearchArgumentType Type { get; set; }

        /// <summary>
        /// The content of the argument
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// Transform to item
        /// </summary>
        /// <returns></returns>
        public GDPRSearchArgumentItem ToItem()
        {
            // Only Content and Type are copied; Id and GDPRSearchId stay on the stored row, so the
            // item cannot be traced back to its search on its own.
            return new GDPRSearchArgumentItem()
            {
                Content = Content,
                Type = Type
            };
        }
    }

    /// <summary>
    /// Handler
    /// </summary>
    public class GDPRInitialSearchArgumentHandler
    {
        /// <summary>
        /// Logger
        /// </summary>
        private readonly log4net.ILog Logger;

        /// <summary>
        /// Generic Handler
        /// </summary>
        private GenericHandler<GDPRInitialSearchArgument> Handler;

        /// <summary>
        /// Constructor
        /// </summary>
        public GDPRInitialSearchArgumentHandler()
        {
            Logger = LogManager.GetLogger(GetType());
            Handler = new GenericHandler<GDPRInitialSearchArgument>();
        }

        /// <summary>
        /// Gets all initial arguments for a given search
        /// </summary>
        /// <param name="gdprSearchId"></param>
        /// <returns></returns>
        public List<GDPRInitialSearchArgument> GetInitialArguments(int gdprSearchId)
        {
            // The search id is passed as a parameter, never spliced into the SQL text. An unknown
            // id gives an empty list.
            return Handler.Read("GDPRSearchId = @param1", gdprSearchId);
        }

        /// <summary>
        /// Save argument
        /// </summary>
        /// <param name="searchArg"></param>
        public void SaveInitialArgument(GDPRInitialSearchArgument searchArg)
        {
            // Always inserts a new row; saving the same argument twice stores two rows.
            Handler.Create(searchArg);
        }

        /// <summary>
        /// Delete initial arguments
        /// </summary>
        /// <param name="searchId"></param>
        public void DeleteArguments(int searchId)
        {
            // Removes every initial argument of the search in one statement. A search with no
            // arguments is not an error.
            Handler.Delete("GDPRSearchId = @param1", searchId);
        }
    }
}
