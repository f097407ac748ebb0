/*
 * Works out whether a sender may send digital mail as mandatory, and whether that is forced. Every
 * overload reduces its input to a sending unit doc id and ends in GetSendAsMandatory(int?). That
 * method checks the global SendDigitalMailAsMandatory setting before it asks for the per-unit
 * defaults. The static GetSendingUnitDocId supplies the unit id: an organizational unit's own
 * DocId, otherwise the party's membership organization.
 */
using PrivaVia.Cabinet.Server.Server.NgDP.Interfaces;
using PrivaVia.Castle;
using PrivaVia.F2.NgDP.Sending;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.NgDP;
using PrivaVia.Collections.Dictionary;
using CuttingEdge.Conditions;
using PrivaVia.ErrorHandling;

namespace PrivaVia.Cabinet.Server.Server.NgDP
{
    public class NgDPService
    {
        private ICurrentUserService CurrentUserService => ObjectContainer.Resolve<ICurrentUserService>();
        private ICurrentUserInformation CurrentUserInformation => CurrentUserService.Context;
        private EsdhUserInfo CurrentUser => CurrentUserInformation.CurrentUserInfo;

        public (bool canSendAs, bool forceSendAs) GetSendAsMandatory(EsdhParty sender)
        {
            // No sender means send-as-mandatory is neither allowed nor forced.
            if (sender == null) return (false, false);
            var sendingUnitDocId = GetSendingUnitDocId(sender);
            return GetSendAsMandatory(sendingUnitDocId);
        }
        public (bool canSendAs, bool forceSendAs) GetSendAsMandatory(int? senderDocId, int? membershipId)
        {
            if (senderDocId == null) return (false, false);
            var sendingUnitDocId = GetSendingUnitDocId(senderDocId.Value, membershipId);
            return GetSendAsMandatory(sendingUnitDocId);
        }
        public (bool canSendAs, bool forceSendAs) GetSendAsMandatory(int? sendingUnitDocId)
        {
            var sendDigitalMailAsMandatoryAppSetting = NgDPAppSettings.SendDigitalMailAsMandatory;
            // When the setting's value has the same content as its default, the feature is off for
            // everyone and the per-unit lookup is skipped.
            if (sendDigitalMailAsMandatoryAppSetting.Value.ContentEquals(sendDigitalMailAsMandatoryAppSetting.DefaultValue))
            {
                return (false, false);
            }
            return NgDPAppSettings.DefaultSendAsMandatory(sendingUnitDocId);
        }

        public GetSendAsMandatoryAllowedResult GetSendAsMandatoryAllowed(GetSendAsMandatoryAllowedArgs args)
        {
            Condition.Requires(args, nameof(args)).IsNotNull();

            var sendAsMandatoryAllowed = GetSendAsMandatory(args.SenderDocId, args.SenderMembershipId).canSendAs;
            var result = new GetSendAsMandatoryAllowedResult(sendAsMandatoryAllowed);
            return result;
        }

        public int? GetSendingUnitDocId(int senderDocId, int? membershipId)
        {
            // The party is read from the party registry in the context of the current user, then
            // reduced to its unit.
            var party = EsdhPartyHandler.GetPartyFromPartyRegistry(senderDocId, membershipId, CurrentUser, true, false, false, false);
            return GetSendingUnitDocId(party);
        }

        /// <param name="sender">Can be null if there is no current user.</param>
        public static int? GetSendingUnitDocId(EsdhParty sender)
        {
            if (sender == null) return null;
            // Example: a person with MembershipOrganizationId 17 gives 17; an organizational unit
            // with DocId 5 gives 5.
            return sender.IsOrganizationalUnit ? sender.DocId : sender.MembershipOrganizationId;
        }
    }
}
