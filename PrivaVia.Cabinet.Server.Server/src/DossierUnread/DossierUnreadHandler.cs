using System.Collections.Generic;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Utility;
using static PrivaVia.Castle.ObjectContainer;
using static PrivaVia.Product.F2.Common.DossierLocation;

namespace PrivaVia.Cabinet.Server.Server.DossierUnread
{
    /// <summary>
    /// The read and unread state of a dossier per user or unit (F2DossierUnread rows). Marking a
    /// dossier raises DossierMarkedAsRead/UnreadDomainEvent and can also mark its inbox, desktop
    /// and archive locations as modified.
    /// </summary>
    public class DossierUnreadHandler : NotificationReceiver
    {
        private static readonly Locations[] ListLocations = { Locations.Inbox, Locations.Desktop, Locations.Archive };

        private readonly GenericHandler<Product.F2.Common.DossierUnread> handler;

        private ICurrentUserInformation CurrentUserInformation => PrivaViaInstance.Resolve<ICurrentUserService>().Context;

        public DossierUnreadHandler()
        {
            handler = new GenericHandler<Product.F2.Common.DossierUnread>(this);
        }

        /// <summary> Returns true when the row was created or its unread flag changed. </summary>
        private bool Mark(long dossierNodeId, int docId, UnreadStatus status)
        {
            var row = handler.ReadSingleNullable("DossierId = @dossierId and DocId = @docId", new { dossierId = dossierNodeId, docId });
            bool changed;
            if (row == null)
            {
                row = new Product.F2.Common.DossierUnread { DossierId = dossierNodeId, DocId = docId };
                row.SetUnread(status);
                handler.Create(row);
                changed = true;
            }
            else
            {
                bool wasUnread = row.Unread;
                row.SetUnread(status);
                handler.Update(row);
                changed = wasUnread != row.Unread;
            }
            var user = CurrentUserInformation.CurrentUserInfo;
            if (status == UnreadStatus.Read)
                PrivaVia.Utility.DomainEvents.Raise(new DossierMarkedAsReadDomainEvent(user, dossierNodeId));
            else
                PrivaVia.Utility.DomainEvents.Raise(new DossierMarkedAsUnreadDomainEvent(user, dossierNodeId));
            return changed;
        }

        /// <summary> Marks the dossier unread for each user or unit, leaving the modified state of their locations as it is. </summary>
        public void MarkDossierAsUnreadLeaveLocationsModifiedAlone(long dossierNodeId, IEnumerable<int> docIds)
        {
            foreach (var docId in docIds.Distinct())
                Mark(dossierNodeId, docId, UnreadStatus.Unread);
        }

        public bool MarkDossierAsReadOrUnreadForCurrentUser(long dossierNodeId, UnreadStatus status, bool markLocationsAsModified)
        {
            var docId = CurrentUserInformation.CurrentUserId;
            bool changed = Mark(dossierNodeId, docId, status);
            if (markLocationsAsModified)
                new DossierLocationHandler().MarkLocationsAsModified(dossierNodeId, docId, ListLocations);
            return changed;
        }

        public bool MarkDossierAsReadOrUnreadForOrganization(long dossierNodeId, int organizationId, UnreadStatus status)
        {
            bool changed = Mark(dossierNodeId, organizationId, status);
            new DossierLocationHandler().MarkLocationsAsModified(dossierNodeId, organizationId, ListLocations);
            return changed;
        }
    }
}
