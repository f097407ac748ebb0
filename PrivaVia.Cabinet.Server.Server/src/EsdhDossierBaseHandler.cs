/*
 * Extends the node handler for dossier records. It widens the shared read query with joins to
 * related dossiers, the parent case and an approval process, and it stamps creation and update
 * audit fields. Both write hooks call the base hook first, then cast the objects to DossierBase.
 * An update is rejected when its LastUpdated, cut to whole seconds, is older than the stored one,
 * which acts as an optimistic concurrency check.
 */
using PrivaVia.Product.F2.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.Templates;
using PrivaVia.Cabinet.Server.Server.Users;
using PrivaVia.Database;
using PrivaVia.ErrorHandling;
using PrivaVia.F2;
using System.Data.SqlClient;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server
{
  public class EsdhDossierBaseHandler : NodeBaseHandler
  {
    private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

    #region NodeBaseHandler Members

    public override void GetCustomReadSql(ref string joinSql, ref string whereClause, ref Dictionary<string, object> cmdParams, ref string preSelect)
    {
      base.GetCustomReadSql(ref joinSql, ref whereClause, ref cmdParams, ref preSelect);
      // Each OUTER APPLY with TOP 1 adds at most one row per dossier and keeps dossiers with no
      // match, whose joined columns are then null, so these joins cannot multiply result rows.
      // They are appended after the base joins.
      joinSql += @"
OUTER APPLY (select TOP 1 * from esdhdossierbase e1 WHERE nodeid=esdhdossierbase.replytodossier) replytodossierBase
OUTER APPLY (select TOP 1 * from esdhdossierbase e1 WHERE nodeid=esdhdossierbase.forwardofdossier) forwardofdossierBase
OUTER APPLY (SELECT TOP 1 * FROM EsdhCaseBase WHERE EsdhCaseBase.nodeid=node.parentid) EsdhCaseBase
OUTER APPLY (SELECT TOP 1 * FROM ApprovalProcess WHERE DossierNodeId=esdhdossierbase.nodeid) ApprovalProcess
";
    }

    public override void BeforeCreate(object obj)
    {
      base.BeforeCreate(obj);

      DossierBase dossier = (DossierBase)obj;
      // Building the date from its components drops the sub-second part, so CreatedDate holds
      // whole seconds.
      dossier.CreatedDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second, 0);
      dossier.CreatedByUserId = CurrentUserInformation.CurrentUserId;
      dossier.CreatedByUserName = UserHandler.GetUserName(CurrentUserInfo);
      
      // -1 is the signal for the database to set the dossierNumber and docnumber separately
      dossier.DossierNumber = -1; 
      dossier.DisplayIndex = null;
      
      // We set time only with seconds precision because we validate session data in EsdhDossierHandler.Update when dossier is locked
      dossier.LastUpdated = DateTime.Now;
      // Rebuilding from components drops milliseconds, e.g. 10:15:42.873 becomes 10:15:42, so the
      // stored value matches exactly when ValidateLastUpdated later truncates and compares it.
      dossier.LastUpdated = new DateTime(dossier.LastUpdated.Year, dossier.LastUpdated.Month, dossier.LastUpdated.Day, dossier.LastUpdated.Hour, dossier.LastUpdated.Minute, dossier.LastUpdated.Second);
      // On create, the last updater is the creator.
      dossier.LastUpdatedByUserId = dossier.CreatedByUserId;
      dossier.LastUpdatedByUserName = dossier.CreatedByUserName;
    }

    public void ValidateLastUpdated (DossierBase dossier, DossierBase orig)
    {
      // We set time only with seconds precision because we validate session data in EsdhDossierHandler.Update when dossier is locked
      var localLastUpdated = new DateTime(dossier.LastUpdated.Year, dossier.LastUpdated.Month, dossier.LastUpdated.Day, dossier.LastUpdated.Hour, dossier.LastUpdated.Minute, dossier.LastUpdated.Second);
      var origLastUpdated = new DateTime(orig.LastUpdated.Year, orig.LastUpdated.Month, orig.LastUpdated.Day, orig.LastUpdated.Hour, orig.LastUpdated.Minute, orig.LastUpdated.Second);

      // Only an older timestamp fails. An equal or newer one passes, e.g. an incoming 10:15:42.900
      // and a stored 10:15:42 both truncate to 10:15:42.
      if (localLastUpdated < origLastUpdated)
        throw new NonCriticalServerException(_("{0} has updated this dossier before you. You are not allowed to update this dossier before getting the latest version.",
          orig.LastUpdatedByUserName));
    }
    public override void BeforeUpdate(object obj, object original)
    {
      base.BeforeUpdate(obj, original);

      DossierBase dossier = (DossierBase)obj;
      DossierBase origDossier = (DossierBase)original;

      // The check must run before LastUpdated is overwritten below. Otherwise it would compare the
      // fresh current time, which is never older than the stored value, so it would never fail.
      ValidateLastUpdated(dossier, origDossier);

      // Blocks unlocking documents when the permanent lock is set on either version. Clearing both
      // flags in one update still throws, because the stored permanent flag counts.
      if (origDossier?.DocumentsLocked == true && dossier?.DocumentsLocked != true &&
         (origDossier?.DocumentsPermanentlyLocked == true || dossier?.DocumentsPermanentlyLocked == true)
         )
        throw new ValidationException(_("You cannot remove the document lock when the permanent document lock is set"));

      dossier.LastUpdated = DateTime.Now;
      dossier.LastUpdated = new DateTime(dossier.LastUpdated.Year, dossier.LastUpdated.Month, dossier.LastUpdated.Day, dossier.LastUpdated.Hour, dossier.LastUpdated.Minute, dossier.LastUpdated.Second);
      dossier.LastUpdatedByUserId = CurrentUserInformation.CurrentUserId;
      dossier.LastUpdatedByUserName = UserHandler.GetUserName(CurrentUserInfo);
    }
    #endregion
  }
}
