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

        private void Mark(long dossierNodeId, int docId, UnreadStatus status)
        {
            var row = handler.ReadSingleNullable("DossierId = @dossierId and DocId = @docId", new { dossierId = dossierNodeId, docId });
            if (row == null)
            {
                row = new Product.F2.Common.DossierUnread { DossierId = dossierNodeId, DocId = docId };
                row.SetUnread(status);
                handler.Create(row);
            }
            else
            {
                row.SetUnread(status);
                handler.Update(row);
            }
            var user = CurrentUserInformation.CurrentUserInfo;
            if (status == UnreadStatus.Read)
                PrivaVia.Utility.DomainEvents.Raise(new DossierMarkedAsReadDomainEvent(user, dossierNodeId));
            else
                PrivaVia.Utility.DomainEvents.Raise(new DossierMarkedAsUnreadDomainEvent(user, dossierNodeId));
        }

        /// <summary> Marks the dossier unread for each user or unit, leaving the modified state of their locations as it is. </summary>
        public void MarkDossierAsUnreadLeaveLocationsModifiedAlone(long dossierNodeId, IEnumerable<int> docIds)
        {
            foreach (var docId in docIds.Distinct())
                Mark(dossierNodeId, docId, UnreadStatus.Unread);
        }

        public void MarkDossierAsReadOrUnreadForCurrentUser(long dossierNodeId, UnreadStatus status, bool markLocationsAsModified)
        {
            var docId = CurrentUserInformation.CurrentUserId;
            Mark(dossierNodeId, docId, status);
            if (markLocationsAsModified)
                new DossierLocationHandler().MarkLocationsAsModified(dossierNodeId, docId, ListLocations);
        }

        public void MarkDossierAsReadOrUnreadForOrganization(long dossierNodeId, int organizationId, UnreadStatus status)
        {
            Mark(dossierNodeId, organizationId, status);
            new DossierLocationHandler().MarkLocationsAsModified(dossierNodeId, organizationId, ListLocations);
        }
    }
}
