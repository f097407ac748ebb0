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
    /// GDPR search argument
    /// </summary>
    [Relation("GDPRSearchArgument")]
    public class GDPRSearchArgument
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
            // Same projection as GDPRInitialSearchArgument.ToItem; the two kinds of argument are
            // only told apart by the table they were read from.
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
    public class GDPRSearchArgumentHandler
    {
        /// <summary>
        /// Logger
        /// </summary>
        private readonly log4net.ILog Logger;

        /// <summary>
        /// Generic Handler
        /// </summary>
        private GenericHandler<GDPRSearchArgument> Handler;

        /// <summary>
        /// Constructor
        /// </summary>
        public GDPRSearchArgumentHandler()
        {
            Logger = LogManager.GetLogger(GetType());
            Handler = new GenericHandler<GDPRSearchArgument>();
        }

        /// <summary>
        /// Get arguments
        /// </summary>
        /// <param name="gdprSearchId"></param>
        /// <returns></returns>
        public List<GDPRSearchArgument> GetArguments(int gdprSearchId)
        {
            return Handler.Read("GDPRSearchId = @param1", gdprSearchId);
        }

        /// <summary>
        /// Save argument
        /// </summary>
        /// <param name="searchArg"></param>
        public void SaveArgument(GDPRSearchArgument searchArg)
        {
            // Always inserts. Callers replacing a search's arguments need DeleteArguments first or
            // the old rows remain.
            Handler.Create(searchArg);
        }

        /// <summary>
        /// Delete arguments
        /// </summary>
        /// <param name="searchId"></param>
        public void DeleteArguments(int searchId)
        {
            // Deletes all arguments of the search. A search with none is not an error.
            Handler.Delete("GDPRSearchId = @param1", searchId);
        }
    }
}
