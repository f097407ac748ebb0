/*
 * Extension methods that let requisition code check access rights and read dossiers and parties
 * straight from ids, each forwarding to an existing handler, plus small null helpers. The id is
 * the receiver: an int docId for user-based lookups and a long dossier node id for dossier reads.
 */
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Product.F2.Common;
using static PrivaVia.Product.F2.Common.NodeAccess;
using PrivaVia.Rebus;
using PrivaVia.Utility;
using PrivaVia.Utility.StringExtensions;

namespace PrivaVia.Cabinet.Server.Server.Requisition
{
    public static class RequisitionServiceExtensions
    {
        /// <summary>
        /// Maps docId to a staff id through UserHandler, then asks AccessHandler whether that staff
        /// member has read rights on the dossier node.
        /// </summary>
        public static bool HasReadAccessTo(this int docId, long dossierNodeId)
        {
            return AccessHandler.AccessRightRead(dossierNodeId, UserHandler.GetStaffId(docId));
        }

        /// <summary>
        /// True exactly when membershipId is null, by way of IsVoid.
        /// </summary>
        public static bool IsUnit(this int? membershipId) => membershipId.IsVoid();

        /// <summary>
        /// True when no id is given.
        /// </summary>
        public static bool IsVoid(this int? id) => !id.HasValue;

        public static F2Dossier ToDossier(this long dossierNodeId)
        {
            return new F2DossierHandler().Read(dossierNodeId, false);
        }

        public static F2Dossier ToDossierWithDBReadLock(this long dossierNodeId)
        {
            return new F2DossierHandler().Read(dossierNodeId, true);
        }

        public static EsdhParty GetPartyFromPartyRegistry(this int docId, EsdhUserInfo userInfo) => EsdhPartyHandler.GetPartyFromPartyRegistry(docId, userInfo);

        public static EsdhParty GetPartyFromPartyRegistry(this int docId, int? membershipId, EsdhUserInfo userInfo) => EsdhPartyHandler.GetPartyFromPartyRegistry(docId, membershipId, userInfo);

        public static EsdhParty GetNullablePartyFromSearchId(this int searchId, EsdhUserInfo userInfo) => EsdhPartyHandler.GetNullablePartyFromSearchId(searchId, userInfo);

        /// <summary>
        /// The value itself when the predicate holds for it, else null.
        /// </summary>
        public static T WhereOrNull<T>(this T value, System.Func<T, bool> predicate) where T : class => predicate(value) ? value : null;
    }
}
