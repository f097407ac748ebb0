/*
 * Static requisition helpers: one builds a party from an external e-mail address, the others check
 * the current user or unit, resolving ICurrentUserService from the container on each call.
 */
using CuttingEdge.Conditions;
using IDependencyResolver = PrivaVia.Utility.IDependencyResolver;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Castle;
using PrivaVia.StringUtility;

namespace PrivaVia.Product.F2.Common.Requisitions
{
    public static class RequisitionSharedHelper
    {
        public static EsdhParty CreateReceiverWithExternalEmail(string receiverExtenalEmail)
        {
            // Throws when the address is null, empty or fails IsValidEMail; the address then
            // serves as both name and e-mail.
            Condition.Requires( receiverExtenalEmail, "receiverExtenalEmail" ).IsNotNullOrEmpty().Evaluate(s => s.IsValidEMail());
            return new EsdhParty()
            {
                Name = receiverExtenalEmail,
                EMail = receiverExtenalEmail
            };
        }

        public static bool IsInUnit(int? unitDocId)
        {
            // A null unit returns false without touching the container.
            return unitDocId.HasValue && ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo.IsInUnit(unitDocId);
        }

        public static bool IsCurrentUser(int docId)
        {
            return ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserId == docId;
        }
    }
}
