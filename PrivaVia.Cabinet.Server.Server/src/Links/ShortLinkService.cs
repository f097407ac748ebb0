/*
 * Exposes short-link operations for the current user on top of ShortLinkHandler. It lists all
 * links or only the user's own links, creates a link under a key that does not yet exist, and
 * fetches a link by key while writing an event-log entry. Deletion is allowed only for links the
 * user created. The current user is read from the resolved ICurrentUserService on each call.
 */
using System.Collections.Generic;
using PrivaVia.ErrorHandling;
using PrivaVia.Log;
using PrivaVia.Utility;
using PrivaVia.Castle;
using System.Linq;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.EventLog;
using PrivaVia.Product.F2.Common.Links;

namespace PrivaVia.Cabinet.Server.Server.Links
{
    public class ShortLinkService : IShortLinkService
    {

        public ShortLinkService()
        {
            shortLinkHandler = new ShortLinkHandler();
        }
        
        private static readonly LocalizeFormatDelegate _ =
            FileLocalizer.Default.Localize; //Used by translations

        private static readonly ILog Logger = LogManager.GetLogger(typeof(ShortLinkService));

        private ShortLinkHandler shortLinkHandler;

        private ICurrentUserInformation CurrentUserInformation => CurrentUserService.Context;
        private EsdhUserInfo CurrentUserInfo => CurrentUserInformation.CurrentUserInfo;
        /// <summary>
        /// Both properties above read through this service on every access instead of caching the
        /// user.
        /// </summary>
        public ICurrentUserService CurrentUserService = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();

        public List<ShortLinkDTO> GetAllShortLinks()
        {
            return shortLinkHandler.GetAllShortLinks().Select(l => l.ToDTO()).ToList();
        }
        
        public List<ShortLinkDTO> GetShortLinksForCurrentUser()
        {
            return shortLinkHandler.GetShortLinksForUser(CurrentUserInfo.StaffId).Select(l => l.ToDTO()).ToList();
        }

        public ShortLinkDTO CreateShortLink(CreateShortLinkArgs args)
        {
            ShortLink dbLink = null;
            //make sure shortlink is unique
            var suffix = "";
            var postfixNum = 1; //numeric suffix
            // Probes keys until one is unused: first the requested key, then key_1, key_2 and so
            // on. For example, if "doc" and "doc_1" exist, the link is stored as "doc_2".
            while (dbLink == null)
            {
                var link = shortLinkHandler.FromShortKey(args.Key + suffix);

                if (link == null)
                {
                    dbLink = new ShortLink(args.Key + suffix, args.TargetLink, CurrentUserInfo.StaffId);
                }
                else
                {
                    suffix = $"_{postfixNum++}";
                }
            }

            // The new link has Id 0, so Upsert creates the row and returns it with its database id
            // and creator name.
            return shortLinkHandler.Upsert(dbLink).ToDTO();
        }

        public ShortLinkDTO GetShortLink(GetShortLinkArgs args)
        {
            // Null when no link has this key; the null goes back to the caller after the event is
            // logged.
            var linkFromDb = shortLinkHandler.FromShortKey(args.Key)?.ToDTO();

            // Every fetch is logged, whether it succeeds or fails, and a success includes the
            // target link in the description.
            new EventLogBaseService().LogEvent(new EventLogDTO
            {
                Description =
                    $"'{args.Key}' short link fetching {(linkFromDb == null ? "failed" : "succeeded - target link: '" + linkFromDb.TargetLink + "'")}",
                EventLogType = EventLogDTO.EventLogTypes.ShortLinkFetched
            });

            return linkFromDb;
        }

        public void DeleteShortLink(DeleteShortLinkArgs args)
        {
            var link = shortLinkHandler.FromShortLinkId(args.Id);

            if (link == null)
            {
                // A missing id is reported as an error to the caller rather than ignored.
                throw new UIApplicationException("Attempting to delete a non-existing record");
            }

            // Only the creator may delete a link, even though GetAllShortLinks lists every user's
            // links.
            if (link.CreatedByStaffId != CurrentUserInfo.StaffId)
            {
                throw new UIApplicationException(_("You can only delete short links created by yourself"));
            }

            shortLinkHandler.Delete(args.Id);
        }

    }
}
