/*
 * Resolves user details from identifiers. GetNameFromStaffId maps a staff id to a user id and then
 * to the name in the party registry. GetCompleteUserInfo maps a user doc id to its staff id and
 * then loads full user info for an organization. Each returns null when the person cannot be
 * resolved.
 */
using PrivaVia.Cabinet.Server.Server.Members;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using log4net;

namespace PrivaVia.Cabinet.Server.Server.Members
{
    public class UserHelper
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(UserHelper));
        public static string GetNameFromStaffId(int? staffId, EsdhUserInfo userInfo)
        {
            if (staffId.HasValue)
            {
                int? userId = null;

                // A MissingResourceException from this lookup is logged as a warning and treated
                // like an unknown staff id, so the method returns null.
                try
                {
                    userId = UserHandler.GetUserId(staffId.Value);

                }
                catch (MissingResourceException e)
                {
                    Logger.Warn(e);
                }

                if (userId.HasValue)
                {
                    var partyReg = SimplePartyHandler.GetPartyFromPartyRegistry(userId.Value, userInfo);

                    if (partyReg != null)
                        return partyReg.Name;
                }
            }
            return null;
        }

        public static EsdhUserInfo GetCompleteUserInfo(int docId, int? organizationId)
        {
            var userId = new UserIdEvaluator(UserIdentification.FromUserId(docId));
            var staffId = userId.StaffId;
            var userInfo = EmployeeHandler.GetCompleteUserInfo(staffId, null, organizationId);
            if (userInfo == null)
            {
                Logger.Error($"Could not find a user for staffid '{staffId}' and organizationId '{organizationId}'");
                return null;
            }
            return userInfo;
        }
    }
}
