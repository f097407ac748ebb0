using System.Collections.Generic;
using System.Data;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.Impersonation;
using PrivaVia.Database;
using PrivaVia.Product.F2.Common.ApprovalProcess.Secretariat;
using PrivaVia.Product.F2.Common.Impersonation;

namespace PrivaVia.Cabinet.Server.Server.ApprovalProcess.Secretariat
{
    public class SecretariatService
    {
        /// <summary>
        /// The managers whose approvals the logged-on user handles as secretariat: the users he may
        /// handle approvals on behalf of who hold a trust code with an approval secretariat. One list
        /// per manager, ordered by name.
        /// </summary>
        public SecretariatListsDTO GetSecretariatLists()
        {
            var secretariatTrustCodes = ApprovalProcessAppSettings.TrustCodesWithApprovalProcessSecretariat;
            var lists = new ImpersonationHandler().GetImpersonationsForLogonUser(ImpersonationScope.Approvals)
                .GroupBy(i => i.OnBehalfOfUserId)
                .Select(g => g.First())
                .Where(i => GetCurrentTrustCodes(i.OnBehalfOfStaffId).Intersect(secretariatTrustCodes).Any())
                .Select(i => new SecretariatList { DocId = i.OnBehalfOfUserId, Name = i.OnBehalfOfUsername })
                .OrderBy(l => l.Name)
                .ToList();
            return new SecretariatListsDTO { Lists = lists };
        }

        private static IEnumerable<int> GetCurrentTrustCodes(int staffId)
        {
            var ds = new DBHandler().SqlQuery("SELECT [trustcode] FROM [membership] WHERE [endDate] > GetDate() AND [staffid] = @param1", staffId);
            return ds.Tables[0].Rows.Cast<DataRow>().Select(r => r.Get<int>("trustcode")).ToList();
        }
    }
}
