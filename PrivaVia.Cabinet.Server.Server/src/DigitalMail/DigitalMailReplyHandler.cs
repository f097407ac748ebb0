/*
 * Processes the digital mail service's reply to a send request, received over Rebus. Running as
 * the System user, a failed reply adds a localized error node for the dossier to the inbox and
 * stores the raw reply text on its dispatch item. A successful reply only removes the dossier from
 * the outbox. Handle logs and swallows every exception.
 */
using System.Threading.Tasks;
using System;
using PrivaVia.Cabinet.Server.Server.CurrentUser;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.NodeInfo;
using PrivaVia.Localization;
using DigitalMail.Messages;
using DigitalMail.Server;
using log4net;
using Rebus.Handlers;
using PrivaVia.Cabinet.Server.Server.F2.Services;
using PushService.Messages;
using PrivaVia.Utility;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.DigitalMail
{
  public class DigitalMailReplyHandler :
    IHandleMessages<SendToDigitalMailReply>
  {
    protected static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
    protected static LazyLocalizeFormatDelegate __ = LazyLocalizedString.New;

    protected static readonly ILog Logger = LogManager.GetLogger(
      typeof(DigitalMailReplyHandler));

    public Task Handle(SendToDigitalMailReply reply)
    {
      Logger.InfoFormat(
        "Handling '{0}' with DossierNodeId = {1} and DispatchId = {2}",
        typeof(SendToDigitalMailReply).Name,
        reply.DossierNodeId,
        reply.DispatchId);

      Logger.DebugFormat(
        "e-Boks replied: {0}",
        reply.Message);

      // Any failure, such as the missing-sender exception below, is logged instead of rethrown, so
      // the completed task is returned either way.
      try
      {
        HandleReply(reply);
      }
      catch (Exception ex)
      {
        Logger.Error(
          "Caught exception while processing reply from digital mail service.",
          ex);
      }

      return Task.FromResult(true);
    }

    private void HandleReply(SendToDigitalMailReply reply)
    {
      // The dossier, party and node info services below run as this fixed System login, whose full
      // user info is loaded and impersonated for the block.
      var userName = "System";

      using (var impersonator =
        new CurrentUserImpersonator(
          otherUser: EmployeeHandler.GetCompleteUserInfo(
            login: userName,
            lg: null,
            organizationId: null)))
      {
        var userInfo = impersonator.ImpersonatingUserInformation.CurrentUserInfo;

        if (!reply.Success)
        {
          var dossierHandler = new F2DossierHandler();
          var dossier = dossierHandler.Read(reply.DossierNodeId, false);
          var sender = EsdhPartyHandler.GetSender(dossier.NodeId, userInfo);

          // Checked before anything is written, so a reply without a sender leaves the dossier,
          // inbox and dispatch item unchanged.
          if (sender.DocId == null)
            throw new ArgumentException("No sender");

          // Example: the reply text 'End user not registered' becomes the fixed not-registered
          // message, and any other text goes to ExtractBetterMessage.
          var errorMessage = reply.Message == "End user not registered"
            ? __("Recipient not registered for e-Boks")
            : ExtractBetterMessage(reply.Message);

          MarkDossierAsFailedAndAddToInbox(
            dossier: dossier,
            senderDocId: sender.DocId.Value,
            errorMessage: errorMessage);

          // Stores the raw reply text, not the localized message, on the dispatch item. It runs
          // after the inbox entry is created.
          UpdateDispatchItem(reply.DispatchId, reply.Message);
        }
        else
        {
          new DossierLocationService().RemoveDossierFromOutbox(reply.DossierNodeId);
        }
      }
    }

    /// <summary>
    /// Falls back to the generic retry message when the service's error code extraction yields
    /// null.
    /// </summary>
    private LazyLocalizedString ExtractBetterMessage(string reply) =>
      new DigitalMailService(null).ExtractErrorCodeText(reply)
        ?? __("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.");

    private void MarkDossierAsFailedAndAddToInbox(F2Dossier dossier, int senderDocId, LazyLocalizedString errorMessage)
    {
      new F2NodeInfoService().CreateNodeInfoAndAddToInbox(
        dossier: dossier,
        blamedPartyDocId: senderDocId,
        errorMessage: errorMessage,
        blamedPartyRoleName: "e-Boks",
        nodeInfoType: NodeInfoTypes.DigitalMail,
        postListInclusionType: F2NodeInfoService.PostListInclusionType.IgnorePostList,
        pushNotificationOrigin: PushNotificationOrigin.Unknown);
    }

    private void UpdateDispatchItem(string dispatchId, string errorMessage)
    {
      var digitalMailHandler = new DigitalMailDispatchItemHandler();
      var dispatchItem = digitalMailHandler.GetFromDispatchIdNullable(dispatchId);
      dispatchItem.ErrorMessage = errorMessage;

      digitalMailHandler.Update(dispatchItem);
    }
  }
}
