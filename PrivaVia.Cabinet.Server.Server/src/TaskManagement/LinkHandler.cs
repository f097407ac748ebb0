/*
 * Writes and reads Link rows through a generic handler built with a null notifications argument.
 * Save only inserts, and GetLinksForTaskGuide returns each link whose TaskGuide_Id matches.
 */
using PrivaVia.Database.Generic;
using System.Collections.Generic;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    public class LinkHandler
    {
        protected GenericHandler<Link> Handler { get; set; }

        public LinkHandler()
        {
            Handler = new GenericHandler<Link>(null /* notifications not needed */);
        }

        public void Save(Link link)
        {
            Handler.Create(link);
        }

        public List<Link> GetLinksForTaskGuide(long guideId)
        {
            var links = Handler.Read("TaskGuide_Id = @guideId", new { guideId });

            return links;
        }

        protected static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(LinkHandler));
    }
}
