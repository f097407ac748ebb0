/*
 * Stores and reads document-sharing publications through a generic table handler. The sharing user
 * comes from the current-user context, which is resolved from the container on each access. Create
 * stamps the publication with the current staff id and the database time before inserting it.
 * Reading by id hides publications whose dossier node is binned or deleted, but the lookup by
 * dossier does not filter these out. A further query finds time-limited publications whose active
 * period has passed and whose expiry notification has not yet been sent.
 */
using PrivaVia.Castle;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.DocumentSharing;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Utility;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.CShare;

public class CSharePublicationHandler
{
  private GenericHandler<CSharePublication> Handler { get; } = new GenericHandler<CSharePublication>();

  private static LocalizeFormatDelegate _ = new LocalizeFormatDelegate(FileLocalizer.Default.Localize);


  public ICurrentUserService CurrentUserService => ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();

  protected ICurrentUserInformation CurrentUserInformation => CurrentUserService.Context;

  protected EsdhUserInfo CurrentUserInfo => CurrentUserInformation.CurrentUserInfo;

  public long Create(CSharePublication publication)
  {
    publication.SetSharedBy(CurrentUserInfo.StaffId, new DBHandler().GetDatabaseTime());
    return (long) Handler.Create(publication);
  }

  public CSharePublication Get(long id)
  {
    var whereClause = $@"
CSharePublication.id = @param1
and exists (
  select 1 from Node 
  where
    Node.id = CSharePublication.dossierNodeId
    and Node.binnedDate is null
    and Node.deleted is null
)";

    // Returns null when no row matches or when the dossier node no longer qualifies.
    return Handler.Read(whereClause, id).FirstOrDefault();
  }

  public void Update(CSharePublication publication) =>
      Handler.Update(publication);

  public List<CSharePublication> GetByDossierNodeId(long dossierNodeId) =>
    Handler.Read("dossierNodeId = @param1", dossierNodeId);

  public List<CSharePublication> GetExpiredAndUnnotified() => Handler.Read(
   $"(NotifyType = {(byte)SendDownloadLinkNotifyType.WhenTimeIsUp} OR NotifyType = {(byte)SendDownloadLinkNotifyType.WhenDocumentIsDownloadedOrTimeIsUp}) AND ExpirationNotificationSent = 0 AND activeTo < GETDATE()",
    new Dictionary<string, object>(), -1, null, null, null, true);
}
