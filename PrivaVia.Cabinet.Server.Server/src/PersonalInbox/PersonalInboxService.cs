using System.Collections.Generic;
using System.Data;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.Impersonation;
using PrivaVia.Cabinet.Server.Server.Members;
using PrivaVia.Database;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Impersonation;
using PrivaVia.Product.F2.Common.PersonalInbox;

namespace PrivaVia.Cabinet.Server.Server.PersonalInbox
{
    public class PersonalInboxService
    {
        /// <summary>
        /// The personal inboxes of the users the logged-on user may act on behalf of, one per user,
        /// ordered by name, each with its count of unread dossiers (counted up to the unread limit)
        /// and the user's organisation folders.
        /// </summary>
        public List<PersonalInboxDTO> GetInboxes()
        {
            var limit = F2GeneralServerAppSettings.DossierLocationStatusUnreadLimit.Value;
            return new ImpersonationHandler().GetImpersonationsForLogonUser(ImpersonationScope.SwitchToUser)
                .GroupBy(i => i.OnBehalfOfStaffId)
                .Select(g => g.First())
                .Select(i =>
                {
                    var unread = CountUnreadInInbox(i.OnBehalfOfUserId, limit);
                    return new PersonalInboxDTO
                    {
                        StaffId = i.OnBehalfOfStaffId,
                        Username = i.OnBehalfOfUsername,
                        NumberOfUnread = System.Math.Min(unread, limit),
                        NumberOfUnreadLimitExceded = unread > limit,
                        TrustFolders = FolderInfo.GetUserOrganizationFolders(i.OnBehalfOfStaffId)
                    };
                })
                .OrderBy(d => d.Username)
                .ToList();
        }

        /// <summary>
        /// Counts the unread dossiers in the user's inbox, stopping one past the limit.
        /// </summary>
        private static int CountUnreadInInbox(int userDocId, int limit)
        {
            var ds = new DBHandler().SqlQuery(
                "SELECT COUNT(*) AS [unread] FROM (SELECT TOP (@param1) l.[nodeId] FROM [DossierLocation] l " +
                "WHERE l.[docId] = @param2 AND l.[location] = @param3 " +
                "AND EXISTS (SELECT 1 FROM [F2DossierUnread] u WHERE u.[dossierId] = l.[nodeId] AND u.[docId] = @param2 AND u.[unread] = 1)) x",
                limit + 1, userDocId, (int)DossierLocation.Locations.Inbox);
            return ds.Tables[0].Rows.Cast<DataRow>().Select(r => r.Get<int>("unread")).FirstOrDefault();
        }
    }
}
