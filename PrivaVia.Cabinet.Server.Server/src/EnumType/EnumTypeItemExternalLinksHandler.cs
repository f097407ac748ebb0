/*
 * Reads, creates and deletes the external links attached to an enum type item through a generic
 * database handler, selecting them by enumTypeItemId.
 */
using System.Collections.Generic;
using PrivaVia.Database;
using PrivaVia.Product.F2.Common.EnumType;
using PrivaVia.Database.Generic;
using PrivaVia.Utility.StringExtensions;
using log4net;

namespace PrivaVia.Cabinet.Server.Server.EnumType
{
    public class EnumTypeItemExternalLinksHandler
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(EnumTypeItemExternalLinksHandler));

        GenericHandler<EnumTypeItemExternalLink> Handler;

        public EnumTypeItemExternalLinksHandler()
        {
            Handler = new GenericHandler<EnumTypeItemExternalLink>(null, null, null);
        }

        public List<EnumTypeItemExternalLink> Get(int enumTypeItemId)
        {
            return Handler.Read("enumTypeItemId = @param1", enumTypeItemId);
        }

        public void Create(EnumTypeItemExternalLink link)
        {
            // Title and URL are cut to 1000 characters before saving; null values stay null.
            link.LinkTitle = link.LinkTitle?.Truncate(1000);
            link.Url = link.Url?.Truncate(1000);
            Handler.Create(link);
        }

        public void Delete(EnumTypeItemExternalLink link)
        {
            // A null link is ignored rather than passed to the handler.
            if (link != null)
                Handler.Delete(link);
        }

        public List<EnumTypeItemExternalLink> GetLinks(int enumTypeItemId)
        {
            return Handler.Read("enumTypeItemId = @param1", enumTypeItemId);
        }
    }
}
