using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.F2.Services;
using PrivaVia.Cabinet.Server.Server.PushNotifications;
using PrivaVia.Localization;
using PrivaVia.Product.F2.Common;
using PushService.Messages;

namespace PrivaVia.Cabinet.Server.Server.NodeInfo
{
  /// <summary>
  /// Tells a party about a failure on a dossier: the message is noted on the dossier for that
  /// party, and the dossier is put in the party's inbox with a push message.
  /// </summary>
  public class F2NodeInfoService
  {
    public enum PostListInclusionType
    {
      /// <summary>
      /// The dossier goes straight to the party's own inbox.
      /// </summary>
      IgnorePostList
    }

    public void CreateNodeInfoAndAddToInbox(long dossierNodeId, int blamedPartyDocId, LazyLocalizedString errorMessage, string blamedPartyRoleName,
      NodeInfoTypes nodeInfoType = NodeInfoTypes.Warning, PostListInclusionType postListInclusionType = PostListInclusionType.IgnorePostList,
      PushNotificationOrigin pushNotificationOrigin = PushNotificationOrigin.Unknown) =>
      CreateNodeInfoAndAddToInbox(new F2DossierHandler().Read(dossierNodeId), blamedPartyDocId, errorMessage, blamedPartyRoleName, nodeInfoType,
        postListInclusionType, pushNotificationOrigin);

    /// <summary>
    /// The role name is stored as the note's sender and names the origin of the push message.
    /// </summary>
    public void CreateNodeInfoAndAddToInbox(F2Dossier dossier, int blamedPartyDocId, LazyLocalizedString errorMessage, string blamedPartyRoleName,
      NodeInfoTypes nodeInfoType = NodeInfoTypes.Warning, PostListInclusionType postListInclusionType = PostListInclusionType.IgnorePostList,
      PushNotificationOrigin pushNotificationOrigin = PushNotificationOrigin.Unknown)
    {
      new F2NodeInfoHandler().CreateNewNodeInfo(dossier.NodeId, blamedPartyDocId, nodeInfoType, blamedPartyRoleName, errorMessage);

      var pushMessage = PushNotificationsHandler.CreateDossierPushMessage(dossier, null, blamedPartyRoleName, pushNotificationOrigin);
      new DossierLocationService().AddDossierToInbox(dossier.NodeId, blamedPartyDocId, pushMessage);
    }
  }
}
